/*
 * Lazily created singleton that reads one display-order file, POS_SearchConditionLineup.xml in the
 * aplxml folder, into a SortedList keyed by display order with the main item value as the entry.
 * GetLineupInfo filters the entries and replaces the static list. LineupList returns whatever the
 * last call stored, and is null before any call. The culture argument is not used. Every exception
 * is caught and logged, and the method then returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;

using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.POSTransaction
{
    public class SearchConditionLineupManager
    {
        private XmlDocument _reader;
        private static object _syncRoot = new object();

        private static SearchConditionLineupManager _instance;
        private static SortedList<int, int> _lineupList;

        private static string _fileName = GetApplicationXmlPath() + "\\POS_SearchConditionLineup.xml";

        // 表示順序情報取得
        public SortedList<int, int> LineupList
        {
            //Key:表示順 Value:メイン項目Enum
            get
            {
                // Null until GetLineupInfo has run; afterwards it is the list that call returned.
                return _lineupList;
            }
        }
        // インスタンスプロパティ
        public static SearchConditionLineupManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new SearchConditionLineupManager();
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// レイアウト情報をxmlより取得
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        public SortedList<int, int> GetLineupInfo(string culture)
        {
            _reader = new XmlDocument();
            //Key:表示順 Value:メイン項目Enum
            _lineupList = new SortedList<int, int>();
            string fileName = _fileName;

            try 
            {
                _reader.Load(fileName);
                XmlDocument doc = (XmlDocument)_reader.Clone();

                // SearchCondition取得
                XmlNodeList xmlSearchConditions = doc.GetElementsByTagName("SearchCondition");

                // Results are built in a local list and published only after the loop. A failure
                // partway through therefore leaves _lineupList as the empty list set above, never
                // a partial one.
                SortedList<int, int> retParam = new SortedList<int, int>();
                for (int i = 0; (i < xmlSearchConditions.Count); i++)
                {
                    XmlElement xmlNode = (XmlElement)xmlSearchConditions.Item(i);

                    // Filters are applied in order: MainItem and ListOfOrder must parse as
                    // integers, Enable must be exactly 1, the order number must be unused, and it
                    // must lie in 1 to 1024. For example, an entry with Enable "0", a missing
                    // Enable, ListOfOrder 0 or ListOfOrder 2000 is dropped.
                    int MainItemVal;
                    int ListOfOrderVal;
                    int EnableVal;
                    //メイン項目がEnum値、ListOfOrderの数値が取れない場合はスキップする
                    if (!int.TryParse(xmlNode.GetAttribute("MainItem"), out MainItemVal))
                    {
                        continue;
                    }
                    if (!int.TryParse(xmlNode.GetAttribute("ListOfOrder"), out ListOfOrderVal))
                    {
                        continue;
                    }
                    //表示/非表示が1以外はスキップ
                    if (!int.TryParse(xmlNode.GetAttribute("Enable"), out EnableVal) || EnableVal != 1)
                    {
                        continue;
                    }
                    // Key重複はスキップ
                    if (retParam.ContainsKey(ListOfOrderVal))
                    {
                        // The first entry in document order wins for a given order number. A later
                        // duplicate is dropped instead of making SortedList.Add throw.
                        continue;
                    }
                    //数値が1～1024以外はスキップ
                    if (ListOfOrderVal >= 1 && ListOfOrderVal <= 1024)
                    {
                        // レイアウト情報を表示順情報に設定
                        retParam.Add(ListOfOrderVal, MainItemVal);
                    }
                }

                // メンバ変数に格納
                _lineupList = retParam;
            }
            catch (Exception ex)
            {
                // Applog
                APLog.Print("Fw", APLog.LogLevel.Debug,
                    "SearchConditionLineupManager.GetLineupInfo() Main = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }

            //Key:表示順 Value:メイン項目Enum
            return _lineupList;
        }

        /// <summary>
        /// Assemblyのあるフォルダを取得する
        /// </summary>
        /// <returns>Assemblyのあるフォルダ名</returns>
        public static string GetAssemblyPath()
        {
            // このAssemblyを含んでいるAssemblyを取得する
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            // Same path logic as in DefaultSearchConditionManager: the folder part of the assembly
            // location, without a trailing separator.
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
        private SearchConditionLineupManager()
        {
        }

    }
}
