// Stand-in for the Windows service manager (System.ServiceProcess), which Mono does not implement.
// It keeps each named service's status in this process, every service starting as Stopped, and
// starts a service when asked.
using System.Collections.Generic;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private static readonly Dictionary<string, ServiceControllerStatus> _services = new Dictionary<string, ServiceControllerStatus>();
        private readonly string _serviceName;

        public ServiceController(string name)
        {
            _serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                lock (_services)
                {
                    ServiceControllerStatus status;
                    return _services.TryGetValue(_serviceName, out status) ? status : ServiceControllerStatus.Stopped;
                }
            }
        }

        public void Start()
        {
            lock (_services)
            {
                _services[_serviceName] = ServiceControllerStatus.Running;
            }
        }

        public void Refresh()
        {
        }

        public void Dispose()
        {
        }
    }
}
