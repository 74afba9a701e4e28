/*
 * Names registry keys under HKLM\SOFTWARE\Lorvolin and reads string values from them, opening the
 * key again on every read.
 */
using Microsoft.Win32;

namespace Lorvolin.Bus.Asx.FW.RegistryLib
{
    /// <summary>
    /// 製品のレジストリフォルダ（HKLM\SOFTWARE\Lorvolin 配下）
    /// </summary>
    public class RegistryFolder
    {
        private static readonly RegistryFolder _instance = new RegistryFolder(@"SOFTWARE\Lorvolin");

        /// <summary>レジストリキーのパス</summary>
        private readonly string _path;

        private RegistryFolder(string path)
        {
            _path = path;
        }

        /// <summary>製品のルートフォルダ</summary>
        public static RegistryFolder Instance
        {
            get { return _instance; }
        }

        /// <summary>配下のキーを取得する</summary>
        public RegistryFolder GetKey(string name)
        {
            // Only extends the path: Instance.GetKey("A").GetKey("B") names SOFTWARE\Lorvolin\A\B.
            // Nothing is opened or checked until a value is read.
            return new RegistryFolder(_path + "\\" + name);
        }

        /// <summary>文字列値を取得する（キー・値がない場合は空文字）</summary>
        public string GetStringValue(string valueName)
        {
            // With one argument, OpenSubKey opens the key read-only and returns null when it does
            // not exist.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_path))
            {
                object value = key == null ? null : key.GetValue(valueName);
                // A missing key, a missing value and an empty value all give an empty string, so
                // callers cannot tell them apart. A non-string value comes back through ToString,
                // e.g. a DWORD 5 as "5".
                return value == null ? string.Empty : value.ToString();
            }
        }
    }
}
