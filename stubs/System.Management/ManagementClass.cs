// Stand-in for WMI (System.Management), which Mono does not implement. It answers the one class and
// property that the library asks for, Win32_OperatingSystem.Version, from this machine's own OS version.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>A WMI class; its instances are read from this machine.</summary>
    public class ManagementClass : IDisposable
    {
        private readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            if (_path == "Win32_OperatingSystem")
            {
                Version v = Environment.OSVersion.Version;
                var os = new ManagementObject();
                os.Properties["Version"] = v.Major + "." + v.Minor + "." + Math.Max(v.Build, 0);
                instances.Add(os);
            }
            return new ManagementObjectCollection(instances);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>One WMI instance: its properties by name.</summary>
    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                object value;
                Properties.TryGetValue(propertyName, out value);
                return value;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            _items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
