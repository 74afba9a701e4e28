/*
 * Lazily created singleton that loads per-language default search conditions from XML files in an
 * "aplxml" folder beside the assembly. GetDefaultInfo maps a culture code to one of nine fixed
 * file paths. It parses each SearchCondition element and its SearchConditionItem descendants into
 * DefaultSearchCondition objects and stores them in a static list. DefaultSearchConditionList
 * returns that same list: it is null until GetDefaultInfo has run, and afterwards it holds only
 * the most recently loaded language. File paths are computed once, when the type initializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace Lorvolin.Bus.Asx.FW.POSTransaction
{
    public class DefaultSearchConditionManager
    {
        private XmlDocument _reader;
        /// <summary>
        /// Guards only the creation of the instance. GetDefaultInfo itself is not locked, and two
        /// concurrent calls both overwrite the shared static fields.
        /// </summary>
        private static object _syncRoot = new object();

        private static DefaultSearchConditionManager _instance;
        /// <summary>
        /// Static and shared by every caller; each GetDefaultInfo call replaces it.
        /// </summary>
        private static List<DefaultSearchCondition> _defSCList;
        /// <summary>
        /// Built in the static initializer. With the assembly at C:\App\Lib.dll this becomes
        /// C:\App\aplxml\POS_DefaultSearchCondition_JP.xml.
        /// </summary>
        private static string _fileName_JP = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_JP.xml";
        private static string _fileName_EN = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_EN.xml";
        private static string _fileName_ES = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_ES.xml";
        private static string _fileName_DE = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_DE.xml";
        private static string _fileName_IT = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_IT.xml";
        private static string _fileName_RU = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_RU.xml";
        private static string _fileName_CH = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_CH.xml";
        private static string _fileName_FR = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_FR.xml";
        private static string _fileName_TH = GetApplicationXmlPath() + "\\POS_DefaultSearchCondition_TH.xml";
        
        // インスタンスプロパティ
        public static DefaultSearchConditionManager Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops a second thread that waited on the lock from creating
                // another.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new DefaultSearchConditionManager();
                    }
                }
                return _instance;
            }
        }
        // 言語別のデフォルト情報
        public List<DefaultSearchCondition> DefaultSearchConditionList
        {
            get
            {
                return _defSCList;
            }
        }
        // 言語別のデフォルト情報をxmlより取得
        public List<DefaultSearchCondition> GetDefaultInfo(string culture)
        {
            _reader = new XmlDocument();
            // The list is replaced before the file is loaded. If Load throws, the property
            // afterwards returns this empty list and the exception propagates to the caller.
            _defSCList = new List<DefaultSearchCondition>();

            // English is the fallback, and matching is exact and case-sensitive. For example,
            // "ja-JP", "EN" and plain "zh" all load the English file; only "zh-CN" selects the
            // Chinese one.
            string fileName = _fileName_EN;
            switch (culture)
            {
                case "ja":
                    fileName = _fileName_JP;
                    break;
                case "en":
                    fileName = _fileName_EN;
                    break;
                case "es":
                    fileName = _fileName_ES;
                    break;
                case "fr":
                    fileName = _fileName_FR;
                    break;
                case "de":
                    fileName = _fileName_DE;
                    break;
                case "it":
                    fileName = _fileName_IT;
                    break;
                case "ru":
                    fileName = _fileName_RU;
                    break;
                case "zh-CN":
                    fileName = _fileName_CH;
                    break;
                case "th":
                    fileName = _fileName_TH;
                    break;

                default:
                    // 対応していない場合は英語
                    break;
            }

            _reader.Load(fileName);
            XmlDocument doc = (XmlDocument)_reader.Clone();

            // SearchCondition取得
            XmlNodeList xmlSearchConditions = doc.GetElementsByTagName("SearchCondition");
            for (int i = 0; (i < xmlSearchConditions.Count); i++)
            {
                XmlElement xmlNode = (XmlElement)xmlSearchConditions.Item(i);

                // A missing or non-numeric ListOfOrder, or one above 255, makes byte.Parse throw
                // out of this method. _defSCList then keeps the conditions added before the bad
                // element.
                byte ListOfOrder = byte.Parse(xmlNode.GetAttribute("ListOfOrder"));
                string Title = xmlNode.GetAttribute("Title");

                DefaultSearchCondition retCondition = new DefaultSearchCondition(ListOfOrder, Title);

                // SearchConditionItem取得
                XmlNodeList xmlSearchConditionItems = xmlNode.GetElementsByTagName("SearchConditionItem");
                // GetElementsByTagName on an element returns every descendant with that name, not
                // just direct children, in document order.
                for (int k = 0; (k < xmlSearchConditionItems.Count); k++)
                {
                    XmlElement xmlNodeDetail = (XmlElement)xmlSearchConditionItems.Item(k);

                    // Same rule as for the outer element: a missing or non-numeric attribute
                    // throws, and the current condition is not added to _defSCList.
                    int ListOfOrderDetail = int.Parse(xmlNodeDetail.GetAttribute("ListOfOrder"));
                    int MainItem = int.Parse(xmlNodeDetail.GetAttribute("MainItem"));
                    int SubItem = int.Parse(xmlNodeDetail.GetAttribute("SubItem"));
                    string Value = xmlNodeDetail.GetAttribute("Value");

                    DefaultSearchConditionItem item = new DefaultSearchConditionItem(ListOfOrderDetail, MainItem, SubItem, Value);
                    retCondition.Items.Add(item);
                }

                // 言語別のリストに入れる
                _defSCList.Add(retCondition);
            }

            // This is the same list object the DefaultSearchConditionList property returns, not a
            // copy.
            return _defSCList;
        }

        /// <summary>
        /// Assemblyのあるフォルダを取得する
        /// </summary>
        /// <returns>Assemblyのあるフォルダ名</returns>
        public static string GetAssemblyPath()
        {
            // このAssemblyを含んでいるAssemblyを取得する
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            // For example, "C:\App\Lib.dll" gives the separator position before "Lib.dll", and the
            // Substring returns "C:\App" without a trailing separator.
            string strPath = myAssembly.Location;

            // Pathの区切り文字(Windowsは"\")
            int nPos = strPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);

            // Assemblyのあるフォルダを取得できる
            return strPath.Substring(0, nPos);
        }
        /// <summary>
        /// アプリケーションXMLのフォルダを取得する
        /// </summary>
        /// <returns>アプリケーションXMLのフォルダ名</returns>
        public static string GetApplicationXmlPath()
        {
            // 実行フォルダにリソースフォルダがある前提
            return GetAssemblyPath() + "\\aplxml";
        }

        // プライベート
        private DefaultSearchConditionManager()
        {
        }
    }
}
