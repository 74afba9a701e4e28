/*
 * Reads fisheye camera settings from FishEyeCamera.xml in the aplxml folder beside the executing
 * assembly and answers questions about camera catalog names. The private constructor runs once
 * through the double-checked Instance property and calls Load. Load rebuilds four things: the
 * correction-type list, the default mic-linkage type, the per-catalog mic-linkage list and a
 * name-to-value constant table. The camera lists and the default are static fields, while the
 * constants belong to the instance, so a later public Load call on the single instance replaces
 * all of them. IsMicLinkableCamera combines the default with the per-catalog list, the two size
 * checks match fixed catalog fragments, and the GetAs methods convert constants when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// Holds one FishEyeCameraInfo entry: a catalog name and its correction type, exactly as read
    /// from the XML attributes.
    /// </summary>
    public class FishEyeCameraInfomation
    {
        /// <summary>カタログ名</summary>
        private string _dispCatalog;
        /// <summary>魚眼補正タイプ</summary>
        private int _type;

        /// <summary>
        /// カタログ名
        /// </summary>
        public string DispCatalog
        {
            get
            {
                return _dispCatalog;                
            }
            set
            {
                _dispCatalog = value;
            }
        }



        /// <summary>
        /// 魚眼補正タイプ
        /// </summary>
        public int Type
        {
            get
            {
                return _type;                
            }
            set
            {
                _type = value;
            }
        }

        public FishEyeCameraInfomation(string dispCatalogName, int type)
        {
            _dispCatalog = dispCatalogName;            
            _type = type;
        }
    }

    /// <summary>
    /// Holds one MicLinkageInfo entry; IsMicLinkableCamera treats DispCatalog as a fragment to find
    /// inside a full catalog name.
    /// </summary>
    public class FishEyeCameraMicLinkageInformation
    {
        /// <summary>カタログ名</summary>
        private string _dispCatalog;
        /// <summary>マイク連動タイプ</summary>
        private int _type;

        /// <summary>
        /// カタログ名
        /// </summary>
        public string DispCatalog
        {
            get
            {
                return _dispCatalog;                
            }
            set
            {
                _dispCatalog = value;
            }
        }



        /// <summary>
        /// マイク連動タイプ
        /// </summary>
        public int Type
        {
            get
            {
                return _type;                
            }
            set
            {
                _type = value;
            }
        }

        public FishEyeCameraMicLinkageInformation(string dispCatalogName, int type)
        {
            _dispCatalog = dispCatalogName;            
            _type = type;
        }
    }


    public class FishEyeCameraManager
    {

        /// <summary>排他用オブジェクト</summary>
        static object _syncRoot = new object();
        static private FishEyeCameraManager _instance = null;
        
        /// <summary>フィッシュアイ定義XMLパス</summary>
        static string _fileName = GetApplicationXmlPath() + @"\FishEyeCamera.xml";            

        // 設定項目を保持するXmlDocument
        private XmlDocument _reader = null;

        /// <summary>フィッシュアイ定義List</summary>
        static private List<FishEyeCameraInfomation> _fCamList = null;
        /// <summary>デフォルトのマイク連動動作タイプ</summary>
        static private int _defMicLink = 1;
        /// <summary>マイク連動動作タイプList</summary>
        static private List<FishEyeCameraMicLinkageInformation> _fCamMicLinkList = null;
        /// <summary>定数値</summary>
        private Dictionary<string, string> _constants;
        
        /// <summary>
        /// シングルトン インスタンス
        /// </summary>
        static public FishEyeCameraManager Instance
        { 
            get
            {
                if (_instance == null)
                {
                    // Double-checked locking: the inner test stops a waiting thread from building
                    // a second instance. An exception from Load leaves _instance null, so the next
                    // access retries.
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new FishEyeCameraManager();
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
            // Affects only reads made by a later Load. Set before the first Instance access, it
            // makes the constructor read the new path; after that, Load must be called again.
            set
            {
                _fileName = value;
            }
        }

        public List<FishEyeCameraInfomation> FishEyeInfoList
        {
            get
            {
                return _fCamList;
            }
        }

        /// <summary>
        /// Stays 1 unless the file has a DefaultMicLinkage element; 0 makes cameras not
        /// mic-linkable unless an entry says otherwise.
        /// </summary>
        public int DefaultMicLinkage
        {
            get
            {
                return _defMicLink;
            }
        }

        public List<FishEyeCameraMicLinkageInformation> MicLinkageInfoList
        {
            get
            {
                return _fCamMicLinkList;
            }
        }


        /// <summary>
        /// Starts from the default, where any nonzero type means linkable. The first MicLinkageInfo
        /// entry, in file order, whose DispCatalog occurs inside the given name then decides the
        /// result. E.g. with default 1 and entries S4550 type 0 then S4550L type 2, the name S4550L
        /// matches S4550 first and returns false. An entry with an empty DispCatalog matches every
        /// name. A null name throws once the list has entries.
        /// </summary>
        public bool IsMicLinkableCamera(string dispCatalogName)
        {
            bool result = false;
            if (Instance.DefaultMicLinkage != 0)
            {
                result = true;
            }
            foreach (FishEyeCameraMicLinkageInformation info in Instance.MicLinkageInfoList)
            {
                if (dispCatalogName.Contains(info.DispCatalog) == true)
                {
                    if (info.Type != 0)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 5m仕様の魚眼カメラか調べる
        /// </summary>
        /// <param name="dispCatalogName"></param>
        /// <returns></returns>
        public bool Is5mFisheyeCamera(string dispCatalogName)
        {
            // A name counts if it contains any fragment, so S4550LM also matches through S4550. A
            // null name throws.
            List<string> filteredList = new List<string>
            {
                "S4150",
                "S4550",
                "S4550L",
                "S4550LM",
            };
            int ct = (from data in filteredList
                      where dispCatalogName.Contains(data)
                      select data).Count();
            return ct > 0;
        }

        /// <summary>
        /// 9m仕様の魚眼カメラか調べる
        /// </summary>
        /// <param name="dispCatalogName"></param>
        /// <returns></returns>
        public bool Is9mXSeriesFisheyeCamera(string dispCatalogName)
        {
            // Same substring rule as Is5mFisheyeCamera with the 9m fragments; e.g. X4571L matches
            // through X4571.
            List<string> filteredList = new List<string>
            {
                "X4171",
                "X4170",
                "X4571",
                "X4571L",
                "X4571LM",
            };
            int ct = (from data in filteredList
                      where dispCatalogName.Contains(data)
                      select data).Count();
            return ct > 0;
        }

        /// <summary>
        /// フィッシュアイ定義情報読み込み
        /// </summary>
        public  void Load()
        {
            // Every collection and the default are reset first, so elements absent from the file
            // give empty lists and a default of 1 rather than values left from an earlier load.
            _reader = new XmlDocument();
            _fCamList = new List<FishEyeCameraInfomation>();
            _defMicLink = 1;
            _fCamMicLinkList = new List<FishEyeCameraMicLinkageInformation>();
            _constants = new Dictionary<string, string>();
            

            // A missing or malformed file throws here; the collections were already replaced, so a
            // failed reload leaves them empty.
            _reader.Load(_fileName);
            
            XmlDocument reader = (XmlDocument)_reader.Clone();

            // Elements are found by tag name at any depth and kept in document order, and
            // IsMicLinkableCamera depends on that order for precedence.
            XmlNodeList elemList = reader.GetElementsByTagName("FishEyeCameraInfo");
            for(int i=0;i < elemList.Count;i++)
            {
                XmlElement element = (XmlElement)(elemList.Item(i));
                
                //パラメータを読み込む
                FishEyeCameraInfomation fEyeInfo;
                // int.Parse throws on a missing or non-numeric Type attribute, which stops the
                // load with the lists only partly filled.
                fEyeInfo = new FishEyeCameraInfomation(
                    element.GetAttribute("DispCatalogName"),
                    int.Parse(element.GetAttribute("Type"))
                );
                
                _fCamList.Add(fEyeInfo);
            }

            // デフォルトのマイク連動動作タイプ
            elemList = reader.GetElementsByTagName("DefaultMicLinkage");
            // With several DefaultMicLinkage elements, each overwrites the one before, so the last
            // one wins.
            for (int i = 0; i < elemList.Count; i++)
            {
                XmlElement element = (XmlElement)(elemList.Item(i));

                //パラメータを読み込む
                _defMicLink = int.Parse(element.GetAttribute("Type"));
            }

            // マイク連動動作タイプの各情報
            elemList = reader.GetElementsByTagName("MicLinkageInfo");
            for (int i = 0; i < elemList.Count; i++)
            {
                XmlElement element = (XmlElement)(elemList.Item(i));

                //パラメータを読み込む
                FishEyeCameraMicLinkageInformation fCamMicLinkInfo;
                fCamMicLinkInfo = new FishEyeCameraMicLinkageInformation(
                    element.GetAttribute("DispCatalogName"),
                    int.Parse(element.GetAttribute("Type"))
                );

                _fCamMicLinkList.Add(fCamMicLinkInfo);
            }

            // 定数値読込
            elemList = reader.GetElementsByTagName("constant");
            for (int i = 0; i < elemList.Count; i++)
            {
                XmlElement element = (XmlElement)(elemList.Item(i));

                string key = element.GetAttribute("name");
                string val = element.GetAttribute("value");

                // Add throws ArgumentException on a duplicate constant name.
                _constants.Add(key, val);
            }

        }

        /// <summary>
        /// 定数定義のキー存在チェックを行う
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>true=キー存在する/false=キー存在しない</returns>
        public bool CheckKey(string key)
        {
            // Lets callers test a key before using the GetAs methods, which throw on absent keys.
            return _constants.ContainsKey(key);
        }

        /// <summary>
        /// 定数値を取得する
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>定数値（string型）</returns>
        public string GetAsString(string key)
        {
            // An absent key throws ArgumentException naming the key instead of returning null.
            if (_constants.ContainsKey(key))
            {
                return _constants[key];
            }
            throw new ArgumentException("キー名:" + key + "は定数定義xmlに存在しない");
        }

        /// <summary>
        /// 定数値を取得する
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>定数値（int型）</returns>
        public int GetAsInt(string key)
        {
            string val = GetAsString(key);
            int ret;

            // int.TryParse accepts surrounding whitespace and a leading sign, so " -12 " gives
            // -12, but "12.0" fails and throws below.
            if (int.TryParse(val, out ret))
            {
                return ret;
            }
            throw new ArgumentException("キー名:" + key + " 値:" + val + "はint型へ変換できない");
        }

        /// <summary>
        /// 定数値を取得する
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>定数値（float型）</returns>
        public float GetAsFloat(string key)
        {
            string val = GetAsString(key);
            float ret;

            // float.TryParse uses the current culture's decimal separator, so "0.5" can fail under
            // a culture that writes a comma.
            if (float.TryParse(val, out ret))
            {
                return ret;
            }
            throw new ArgumentException("キー名:" + key + " 値:" + val + "はfloat型へ変換できない");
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
            // Gives e.g. C:\app\aplxml; the static path field then appends \FishEyeCamera.xml.
            return GetAssemblyPath() + @"\aplxml";
        }
        
        /// <summary>
        /// フィッシュアイ定義情報を読み込む
        /// </summary>
        private FishEyeCameraManager()
        {
            Load();
        }
    }
}
