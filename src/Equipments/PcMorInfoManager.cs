/*
 * Loads name/value pairs from the MorInfo elements of PC-MOR.xml and serves them as strings or
 * integers through a lazily created single instance. The private constructor runs Load, which
 * rebuilds the static table. If reading or parsing throws, the exception is only logged and the
 * table stays empty. The two static path helpers derive a directory from the executing assembly's
 * location.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Lorvolin.Bus.Asx.FW.Common;
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.APLogLib;


namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    ///PC-MOR情報管理クラスです。
    /// </summary>
    public class PcMorInfoManager
    {
        /// <summary>エレメント名</summary>
        private XmlDocument _reader;

        /// <summary>
        /// インスタンス
        /// </summary>
        private static PcMorInfoManager _instance;

        /// <summary>
        /// オブジェクトテーブル
        /// </summary>
        private static Dictionary<string, string> _lineupList;

        /// <summary>
        /// ファイル名
        /// </summary>
        private static string _fileName = ConstantManager.GetApplicationXmlPath() + @"\PC-MOR.xml";

        /// <summary>
        /// 同期用オブジェクト
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// インスタンス
        /// </summary>
        public static PcMorInfoManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new PcMorInfoManager();
                        }
                    }
                }
                return _instance;
            }
        }

        ///<summary>機種名とMOR情報のテーブルを取得</summary>
        public Dictionary<string, string> LineupList
        {
            get
            {
                return _lineupList;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private PcMorInfoManager()
        {
            Load();
        }

        /// <summary>
        /// ロード処理
        /// </summary>
        public void Load()
        {
            // Both fields are replaced before reading, so a failed load leaves an empty table
            // rather than the previous contents.
            _reader = new XmlDocument();
            _lineupList = new Dictionary<string, string>();

            string fileName = _fileName;
            try
            {
                _reader.Load(fileName);

                // Elements are read from a clone of the loaded document. The table is built in a
                // local dictionary that replaces _lineupList only after every entry has been read.
                XmlNodeList node = ((XmlDocument)_reader.Clone()).GetElementsByTagName("MorInfo");
                Dictionary<string, string> pcMorInfo = new Dictionary<string, string>();

                for (int i = 0; i < node.Count; i++)
                {
                    XmlElement element = (XmlElement)node.Item(i);
                    string name = element.GetAttribute("name");
                    string value = element.GetAttribute("value");

                    // When a name repeats, the first value in document order is kept and later
                    // ones are skipped without error.
                    if (!pcMorInfo.ContainsKey(name))
                    {
                        pcMorInfo.Add(name, value);
                    }
                }

                _lineupList = pcMorInfo;
            }
            catch (Exception ex)
            {
                APLog.Print("Fw", APLog.LogLevel.Debug, "PcMorInfoManager.Load() Main = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        public string GetValueToString(string keyName)
        {
            // The indexer throws KeyNotFoundException for a name that was not loaded, which after
            // a failed load means every name.
            return _lineupList[keyName];
        }

        public int GetValueToInt(string keyName)
        {
            // int.Parse also throws FormatException when the stored text is not an integer.
            return int.Parse(_lineupList[keyName]);
        }

        /// <summary>
        /// AssemblyPathファイルのパスを返す
        /// </summary>
        /// <returns>ファイルパス</returns>
        public static string GetAssemblyPath()
        {
            string filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            int filePos = filePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            // Cuts the assembly location at its last separator, so a file at C:\App\bin\Fw.dll
            // yields C:\App\bin.
            return filePath.Substring(0, filePos);
        }

        /// <summary>
        /// apricotXMLファイルのパスを返す
        /// </summary>
        /// <returns>ファイルパス</returns>
        public static string GetApplicationXmlPath()
        {
            return GetAssemblyPath() + @"\aplxml";
        }
    }
}
