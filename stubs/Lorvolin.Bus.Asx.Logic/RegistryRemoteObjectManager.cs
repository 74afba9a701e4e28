// Stand-in for the product's registry remote object, which can't be had here. It reads the same
// registry value as Lorvolin.Bus.Asx.FW.RegistryLib.RegistryFolder: HKLM\SOFTWARE\Lorvolin\<key>, <value>.
using Microsoft.Win32;

namespace Lorvolin.Bus.Asx.Logic.RegistryRemoteObject
{
    public class RegistryRemoteObjectManager
    {
        private static readonly RegistryRemoteObjectManager _instance = new RegistryRemoteObjectManager();

        public static RegistryRemoteObjectManager Instance
        {
            get { return _instance; }
        }

        public RegistryRemoteObjectManager ASDB
        {
            get { return this; }
        }

        public string GetStringRegistry(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Lorvolin\" + keyName))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? string.Empty : value.ToString();
            }
        }
    }
}
