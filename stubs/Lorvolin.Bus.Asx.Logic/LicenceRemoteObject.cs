// Stand-in for the licence server, which can't be had here. Its remote object refuses every request:
// nothing is read, written or deleted, and each call answers false. LicenceServerHost serves it over
// .NET Remoting IPC at ipc://licenceReg/message, the address that LicenceKeyManage connects to.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Lorvolin.Bus.Asx.Logic.LicenceRemoteObject
{
    /// <summary>The licence server's remote object: it refuses every call.</summary>
    public class LicenceRemoteObject : MarshalByRefObject
    {
        public bool ReadKey(string pass, string name, string key, ref string resultString, bool selectKey)
        {
            return false;
        }

        public bool Call(string pass, string name, string value, string key, bool selectKey)
        {
            return false;
        }

        public bool DeleteKey(string pass, string name, string key, ref string resultString, bool selectKey)
        {
            return false;
        }
    }

    /// <summary>Serves LicenceRemoteObject at ipc://licenceReg/message in this process.</summary>
    public static class LicenceServerHost
    {
        private static IpcServerChannel _channel;

        public static void Start()
        {
            lock (typeof(LicenceServerHost))
            {
                if (_channel != null)
                    return;
                _channel = new IpcServerChannel("licence server", "licenceReg");
                ChannelServices.RegisterChannel(_channel, Environment.OSVersion.Platform == PlatformID.Win32NT);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(LicenceRemoteObject), "message", WellKnownObjectMode.Singleton);
            }
        }
    }
}
