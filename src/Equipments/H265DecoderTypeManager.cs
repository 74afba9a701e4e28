/*
 * Keeps the set of camera names given by the name attribute of each
 * NotSuppportedH265HardwareDecodeCamera element in Camera_H265HardwareDecodeException.xml. The
 * file is loaded when the singleton is first created, and ContainsNotSuppportedH265HardwareDecode
 * reports whether a camera name contains any of those names. The dictionary is used only for its
 * keys. Load can be called again to rebuild the set from the file. The two path helpers work from
 * this assembly's location and do not use the table.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Lorvolin.Bus.Asx.FW.Common;
using System.Windows.Forms;


namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    ///H.265DecoderTypeクラスです。
    /// </summary>
    public class H265DecoderTypeManager
    {
        /// <summary>エレメント名</summary>
        private XmlDocument _reader;

        /// <summary>
        /// インスタンス
        /// </summary>
        private static H265DecoderTypeManager _instance;

        /// <summary>
        /// オブジェクトテーブル
        /// </summary>
        private Dictionary<string, object> _h265DecodeTypeTable;

        /// <summary>
        /// ファイル名
        /// </summary>
        private static string _fileName = ConstantManager.GetApplicationXmlPath() + @"\Camera_H265HardwareDecodeException.xml";

        /// <summary>
        /// 同期用オブジェクト
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// インスタンス
        /// </summary>
        public static H265DecoderTypeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            // The constructor loads the file, so a missing or malformed file
                            // throws out of Instance and leaves _instance null for the next
                            // attempt.
                            _instance = new H265DecoderTypeManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private H265DecoderTypeManager()
        {
            Load();
        }

        /// <summary>
        /// ロード処理
        /// </summary>
        public void Load()
        {
            // A fresh dictionary on each Load drops names from any earlier load.
            _h265DecodeTypeTable = new Dictionary<string, object>();

            // H.265ハードウェアデコードとソフトウェアデコードを使い分けるカメラのリストを読み込む
            _reader = new XmlDocument();
            _reader.Load(_fileName);

            // カメラ名称でフィルタをかけ、キャストした自階層以下を取得します
            XmlNodeList node = ((XmlDocument)_reader.Clone()).GetElementsByTagName("NotSuppportedH265HardwareDecodeCamera");

            // GetElementsByTagName finds matching elements at any depth of the document.
            for (int i = 0; i < node.Count; i++)
            {
                string name = ((XmlElement)(node.Item(i))).GetAttribute("name");
                // The indexer overwrites instead of throwing, so a repeated name is kept once. An
                // element without a name attribute adds an empty key, which the lookup skips.
                _h265DecodeTypeTable[name] = null;
            }
        }

        /// <summary>
        /// パラメータ解析
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsNotSuppportedH265HardwareDecode(string key)
        {
            foreach (string findKey in _h265DecodeTypeTable.Keys)
            {
                // This is a case-sensitive substring test: a listed "S6131" matches both
                // "WV-S6131" and "WV-S6131L". The loop returns true at the first listed name
                // found.
                if ((String.IsNullOrEmpty(findKey) == false) && (key.IndexOf(findKey) >= 0))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// AssemblyPathファイルのパスを返す
        /// </summary>
        /// <returns>ファイルパス</returns>
        public static string GetAssemblyPath()
        {
            string filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Cuts the file name off the assembly's full path, e.g. "C:\app\Lib.dll" becomes
            // "C:\app".
            int filePos = filePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            return filePath.Substring(0, filePos);
        }

        /// <summary>
        /// apricotXMLファイルのパスを返す
        /// </summary>
        /// <returns>ファイルパス</returns>
        public static string GetApplicationXmlPath()
        {
            // Appends the aplxml subfolder to the assembly folder.
            return GetAssemblyPath() + @"\aplxml";
        }
    }
}
