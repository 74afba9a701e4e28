/*
 * Loads name/value pairs from Timeline.xml in the application XML folder into a dictionary and
 * returns them as strings, ints, bools, dates or time spans. A single instance is created lazily
 * with double-checked locking and loads the file in its constructor. Load can be called again to
 * rebuild the table. Each typed getter goes through GetAsString, so a missing name always surfaces
 * as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>定数定義ファイルを管理するマネージャー</summary>
    public class TimelineManager
    {
        /// <summary>定数定義xml</summary>
        private static string _fileName = ConstantManager.GetApplicationXmlPath() + "\\Timeline.xml";

        /// <summary>定数定義ファイルを読み込むReader</summary>
        private XmlDocument _reader = null;

        /// <summary>定数定義リスト KeyValue方式</summary>
        private Dictionary<string, string> _timelineTable = null;

        /// <summary>
        /// インスタンス発生操作を制御
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// クラスへの参照をグローバルアクセス可能とする変数(シングルトンパターンで実装)
        /// </summary>
        private static TimelineManager _timelineManager = null;

        private TimelineManager()
        {
            //Singleton化ためprivate
            Load();
        }

        /// <summary>定数定義をロードする</summary>
        public void Load()
        {
            // The table is replaced before the XML is read, so a file that fails to load leaves an
            // empty table and the exception reaches the caller. On first use that exception
            // escapes from Instance and no instance is stored, so the next call tries again.
            _timelineTable = new Dictionary<string, string>();

            _reader = new XmlDocument();
            _reader.Load(_fileName);

            // Every element named constant at any depth is read; a missing name or value attribute
            // reads as an empty string.
            XmlNodeList elemList = ((XmlDocument)_reader.Clone()).GetElementsByTagName("constant");
            for (int i = 0; i < elemList.Count; i++)
            {
                XmlElement elem = (XmlElement)elemList.Item(i);
                string name = elem.GetAttribute("name");
                string value = elem.GetAttribute("value");
                // Add throws on a repeated name, so a duplicate constant makes Load fail partway
                // through the list.
                _timelineTable.Add(name, value);
            }
        }

        /// <summary>文字列で定数値を取得</summary>
        /// <param name="key">定数名</param>
        /// <returns>定数値</returns>
        /// <exception cref="System.ArgumentException">キー名(定数名)がない場合</exception>
        public string GetAsString(string key)
        {
            if (_timelineTable.ContainsKey(key))
            {
                return _timelineTable[key];
            }
            throw new ArgumentException("キー名:" + key + "は定数定義xmlに存在しない");
        }

        /// <summary>int型で定数値を取得</summary>
        /// <param name="key">定数名</param>
        /// <returns>定数値</returns>
        /// <exception cref="System.ArgumentException">キー名(定数名)がない場合、またはint型へ変換できない場合</exception>
        public int GetAsInt(string key)
        {
            string s = GetAsString(key);
            int value;
            // TryParse with default styles accepts surrounding spaces and a sign, so " -5 " gives
            // -5, while "5.0" is rejected.
            if (Int32.TryParse(s, out value))
            {
                return value;
            }
            throw new ArgumentException("キー名:" + key + " 値:" + s + "はint型へ変換できない");
        }

        /// <summary>bool型で定数値を取得</summary>
        /// <param name="key">定数名</param>
        /// <returns>定数値</returns>
        /// <exception cref="System.ArgumentException">キー名(定数名)がない場合</exception>
        public bool GetAsBool(string key)
        {
            string s = GetAsString(key);
            // Only the exact text 1 is true; true, TRUE or 01 all return false, and a missing key
            // still throws.
            if (s == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>DateTime型で定数値を取得</summary>
        /// <param name="key">定数名</param>
        /// <returns>定数値</returns>
        /// <exception cref="System.ArgumentException">キー名(定数名)がない場合、またはDateTime型へ変換できない場合</exception>
        public DateTime GetAsDateTime(string key)
        {
            string s = GetAsString(key);
            DateTime value;
            // Parsing follows the current culture, so the same date text may be read differently
            // under different regional settings.
            if (DateTime.TryParse(s, out value))
            {
                return value;
            }
            throw new ArgumentException("キー名:" + key + " 値:" + s + "はDateTime型へ変換できない");
        }

        /// <summary>TimeSpan型で定数値を取得</summary>
        /// <param name="key">定数名</param>
        /// <returns>定数値</returns>
        /// <exception cref="System.ArgumentException">キー名(定数名)がない場合、またはTimeSpan型へ変換できない場合</exception>
        public TimeSpan GetAsTimeSpan(string key)
        {
            string s = GetAsString(key);
            TimeSpan value;
            // A bare number is read as days, so 5 means five days, while 01:30:00 means one hour
            // thirty minutes.
            if (TimeSpan.TryParse(s, out value))
            {
                return value;
            }
            throw new ArgumentException("キー名:" + key + " 値:" + s + "はTimeSpan型へ変換できない");
        }

        /// <summary>クラスの唯一のインスタンスを返す</summary>
        public static TimelineManager Instance
        {
            get
            {
                // Double-checked locking: once the instance exists, no lock is taken.
                if (_timelineManager == null)
                {
                    lock (_syncRoot)
                    {
                        if (_timelineManager == null)
                        {
                            _timelineManager = new TimelineManager();
                        }
                    }
                }
                return _timelineManager;
            }
        }

        /// <summary>アセンブリのあるパスを返す</summary>
        /// <returns>アセンブリのあるパス</returns>
        public static string GetAssemblyPath()
        {
            string exefullpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Cuts the assembly file path at its last directory separator, giving the folder
            // without a trailing separator.
            int i = exefullpath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            return exefullpath.Substring(0, i);
        }

        /// <summary>定数定義xmlのあるディレクトリを返す</summary>
        /// <returns>定数定義xmlのあるディレクトリ</returns>
        public static string GetApplicationXmlPath()
        {
            // Appends the aplxml folder name, joined with a backslash, to the assembly folder.
            return GetAssemblyPath() + "\\aplxml";
        }
    }
}
