/*
 * Loads external device definitions from ExternalDevice.xml in the aplxml folder beside the
 * executing assembly and serves them through one lazily created instance. The first read of
 * Instance runs the private constructor, which calls Load. Load turns every ExDevice element into
 * an ExDeviceInfo and stores it in a sorted list keyed by its DeviceType. Lookups then go by
 * device type through GetAsExDeviceInfo, or by catalog name through GetAsExDeviceType. Load is
 * private and runs only from the constructor, so the file is read on the first successful Instance
 * access.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    public class ExDeviceInfoManager
    {
        static object _syncRoot = new object();
        static private ExDeviceInfoManager _instance = null;

        /// <summary>外部機器定義XMLパス</summary>
        static string _fileName = GetApplicationXmlPath() + "\\ExternalDevice.xml";

        // 設定項目を保持するXmlDocument
        private XmlDocument _reader;

        /// <summary>外部機器定義List</summary>
        private System.Collections.Generic.SortedList<int,ExDeviceInfo> _exDeviceInfoList;

        /// <summary>
        /// シングルトン インスタンス
        /// </summary>
        static public ExDeviceInfoManager Instance
        { 
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // instance. If the constructor throws, for example because the file is missing or
                // an attribute is bad, _instance stays null and the next access tries again.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ExDeviceInfoManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Value type holding one ExDevice entry. The list's indexer returns a copy, so changing a
        /// returned value does not change the stored entry.
        /// </summary>
        public struct ExDeviceInfo
        {
            /// <summary>外部出力機器定義</summary>
            private int _exDeviceType;

            /// <summary>カタログ名</summary>
            private string _catalogName;

            /// <summary>レベル</summary>
            private ExDeviceLevel _level;


            public int ExDeviceType
            {
                get { return _exDeviceType; }
                set { _exDeviceType = value; }
            }

            public string CatalogName
            {
                get { return _catalogName; }
                set { _catalogName = value; }
            }

            public ExDeviceLevel Level
            {
                get { return _level; }
                set { _level = value; }
            }
        }

        /// <summary>
        /// Level attributes are cast to this enum without a range check, so a number outside 0 to 5
        /// is kept as an unnamed value.
        /// </summary>
        public enum ExDeviceLevel
        {
            Non = 0,
            One,
            Two,
            Three,
            Four,
            Five,
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, ordered by device type ascending; changes
        /// made through it affect later lookups.
        /// </summary>
        public System.Collections.Generic.SortedList<int, ExDeviceInfo> ExDeviceInfoList
        {
            get
            {
                return _exDeviceInfoList;
            }
        }

        /// <summary>
        ///コンストラクタ
        /// </summary>
        private ExDeviceInfoManager()
        {
            Load();
        }

        /// <summary>
        /// 外部機器情報を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ExDeviceInfo GetAsExDeviceInfo(int key)
        {
            // An unknown key throws nothing and yields a default ExDeviceInfo: type 0, null
            // CatalogName and Level Non.
            if (_exDeviceInfoList.ContainsKey(key))
            {
                return _exDeviceInfoList[key];
            }
            return new ExDeviceInfo();
        }

        /// <summary>
        /// カタログ名から外部機器タイプを取得する
        /// </summary>
        /// <param name="catalogName"></param>
        /// <returns></returns>
        public int GetAsExDeviceType(string catalogName)
        {
            // Scans in ascending device type order and returns the key of the first entry whose
            // catalog name equals the argument exactly, with case mattering; -1 means no entry
            // matched.
            foreach (KeyValuePair<int, ExDeviceInfo> param in _exDeviceInfoList)
            {
                if (param.Value.CatalogName == catalogName)
                {
                    return param.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// 外部機器定義情報読み込み
        /// </summary>
        private void Load()
        {
            APLog.Print("Fw", APLog.LogLevel.Debug, "ExDeviceInfoManager.Load()");
            _exDeviceInfoList = new System.Collections.Generic.SortedList<int, ExDeviceInfo>();
            _reader = new XmlDocument();

            // A missing or malformed file throws here, and the exception leaves the constructor
            // and therefore Instance.
            _reader.Load(_fileName);
            XmlDocument reader = (XmlDocument)_reader.Clone();

            XmlNodeList elemList = reader.GetElementsByTagName("ExDevice");
            for (int i = 0; i < elemList.Count; i++)
            {
                XmlElement element = (XmlElement)elemList.Item(i);

                //パラメータを読み込む
                int deviceType = Convert.ToInt32(element.GetAttribute("DeviceType"));
                string catalogName = element.GetAttribute("CatalogName");
                // A missing or non-numeric DeviceType or Level attribute reaches Convert.ToInt32
                // as an empty or bad string, which throws FormatException and aborts the load.
                ExDeviceLevel level = (ExDeviceLevel)Convert.ToInt32(element.GetAttribute("Level"));

                ExDeviceInfo exInfo = new ExDeviceInfo();
                exInfo.ExDeviceType = deviceType;
                exInfo.CatalogName = catalogName;
                exInfo.Level = level;

                // Add throws ArgumentException on a duplicate DeviceType, so two entries may not
                // share a type.
                _exDeviceInfoList.Add(deviceType, exInfo);
            }
        }

        /// <summary>
        /// アセンブリのあるパスを取得する
        /// </summary>
        /// <returns>アセンブリのいるパス</returns>
        public static string GetAssemblyPath()
        {
            // 実行アセンブリのロケーションを取得
            string FullPath = Assembly.GetExecutingAssembly().Location;
            // パスのみ取得
            int pos=FullPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            // Cuts the path at the last directory separator, e.g. C:\app\Fw.dll becomes C:\app.
            return FullPath.Substring(0, pos);
        }

        /// <summary>
        /// AspLIFEアプリケーションからXMLフォルダまでのパス
        /// </summary>
        /// <returns>フォルダパス</returns>
        public static string GetApplicationXmlPath()
        {
            // Appends a fixed backslash-separated folder, e.g. C:\app becomes C:\app\aplxml; the
            // static path field then adds \ExternalDevice.xml.
            return GetAssemblyPath() + @"\aplxml";
        }
    }
}
