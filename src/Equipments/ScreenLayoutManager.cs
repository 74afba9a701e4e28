/*
 * Loads screen layout name/value pairs from ScreenLayout.xml in the aplxml folder beside the
 * executing assembly and looks values up by name. The single instance is created on first Instance
 * access, and its private constructor calls Load. Load reads every constant element into a list
 * kept in a static field, and GetAsStringList scans that list in order. Load is public, so calling
 * it again rereads the file from the path currently in XmlPathName and replaces the list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// One constant entry. Name and value come straight from attributes, so an absent attribute
    /// gives an empty string, not null.
    /// </summary>
    public class ScreenInformation
    {
        /// <summary>名前</summary>
        private string _name;

        /// <summary>値</summary>
        private string _value;

        /// <summary>
        /// 名前
        /// </summary>
        public string Name
        {
            get 
            { 
                return _name; 
            }
            set 
            { 
                _name = value; 
            }
        }



        /// <summary>
        /// 値
        /// </summary>
        public string Value
        {
            get 
            { 
                return _value; 
            }
            set 
            { 
                _value = value; 
            }
        }

        public ScreenInformation(string name, string value)
        {
            _name = name;            
            _value = value;
        }
    }

    public class ScreenLayoutManager
    {

        /// <summary>排他用オブジェクト</summary>
        static object _syncRoot = new object();
        static private ScreenLayoutManager _instance = null;
        
        /// <summary>ScreenLayout定義XMLパス</summary>
        static string _fileName = GetApplicationXmlPath() + @"\ScreenLayout.xml";            

        // 設定項目を保持するXmlDocument
        private XmlDocument _reader = null;

        /// <summary>ScreenLayout定義List</summary>
        static private List<ScreenInformation> _screenList = null;
        
        /// <summary>
        /// シングルトン インスタンス
        /// </summary>
        static public ScreenLayoutManager Instance
        { 
            get
            {
                if (_instance == null)
                {
                    // Double-checked locking: the inner test stops a waiting thread from creating
                    // a second instance. An exception from Load leaves _instance null, so the next
                    // access retries.
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ScreenLayoutManager();
                        }
                    }
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// XMLファイル名
        /// </summary>
        static public string XmlPathName
        {
            get
            {
                return _fileName;
            }
            // Changes only which file a later Load reads; the list already loaded stays as it is.
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// ScreenLayout定義情報読み込み
        /// </summary>
        public  void Load()
        {
            _reader = new XmlDocument();
            // The list is replaced before the file is read, so a failed reload leaves it empty.
            _screenList = new List<ScreenInformation>();

            _reader.Load(_fileName);
            
            XmlDocument reader = (XmlDocument)_reader.Clone();

            // Takes constant elements at any depth in document order; entries with duplicate names
            // are all kept.
            XmlNodeList elemList = reader.GetElementsByTagName("constant");
            for(int i=0;i < elemList.Count;i++)
            {
                XmlElement element = (XmlElement)(elemList.Item(i));
                
                //パラメータを読み込む
                ScreenInformation screenInfo;
                screenInfo = new ScreenInformation(
                    element.GetAttribute("name"),
                    element.GetAttribute("value")
                );
                
                _screenList.Add(screenInfo);
            }
        }

        /// <summary>
        /// 定数値を取得する
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>定数値（string型）</returns>
        public string GetAsStringList(string key)
        {
            string value = null;
            // Returns the value of the first entry whose name equals the key exactly, e.g. two
            // entries named Top with 10 then 20 give "10"; null if nothing matches.
            foreach (ScreenInformation screenInfo in _screenList)
            {
                if (screenInfo.Name == key)
                {
                    value = screenInfo.Value;
                    break;
                }
            }
            return value;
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
            // Gives e.g. C:\app\aplxml; the static path field then appends \ScreenLayout.xml.
            return GetAssemblyPath() + @"\aplxml";
        }
        
        /// <summary>
        /// ScreenLayout定義情報を読み込む
        /// </summary>
        private ScreenLayoutManager()
        {
            Load();
        }
    }
}
