/*
 * Keeps a table of capability records in memory, keyed by catalog name plus a trimmed version
 * string. The table is loaded from two XML files and written back to the first one. The class also
 * packs that XML together with backup files into one file with a header, and splits such files
 * apart again. Callers get the single instance through Instance, call Load, and query through the
 * Search overloads. New records wait in a staging dictionary (filled by AddTemp or
 * ChangeCapabilityFile) until Update merges them into the main dictionary and the file. MakeKey
 * builds every key, SplitKey reads keys back, and CheckDuplication keeps one record per name after
 * each load or merge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Diagnostics;
using System.Data.SqlClient;

using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.DBConnectionLib;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// Capability情報管理クラス
    /// </summary>
    public class CapabilityInfoManager
    {
        #region シングルトンパターン
        /// <summary>
        /// Only Instance locks on this object, and only while it creates the object, so the
        /// dictionaries and the static version arrays are used with no lock at all.
        /// </summary>
        static object _syncRoot = new Object();                 //!< スレッド同期用オブジェクト
        /// <summary>
        /// Main capability file in the machine-wide application data folder. Load reads it before
        /// the base file, so its records win when both files hold the same key. Update rewrites
        /// this file, and JoinFile bundles it.
        /// </summary>
        static string _fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Lorvolin\ASM300\capabilityinfo.xml";     //!< Capability情報保存ファイルパス
        /// <summary>
        /// Base capability file in the application XML folder. Load reads it after _fileName, so
        /// its records only fill keys the main file lacks. This class never writes it.
        /// </summary>
        static string _fileNameB = ConstantManager.GetApplicationXmlPath() + @"\capabilityinfo.xml";     //!< Capability情報保存ファイルパス（ベース）
        #endregion

        #region バックアップファイル管理用定数
        /// <summary>
        /// Start keys written at the front of each backup header layout. SplitFile compares the
        /// first bytes of a backup against these keys in a fixed order, newest first, to decide
        /// which layout to parse.
        /// </summary>
        const string _startKeyASM300V100 = "ASM300V100BACKUP";          //!< ASM300用バックアップファイルの開始キー
        const string _startKeyASM300V170 = "ASM300V170BACKUP";          //!< ASM300用バックアップファイルの開始キー
        const string _startKeyASM200V140 = "ASM200V140BACKUP";          //!< ASM200用バックアップファイルの開始キー
        const string _startKeyASM200 = "ASM200BACKUP";                  //!< ASM200用バックアップファイルの開始キー
        const string _startKeyASM100 = "ASM100BACKUP";                  //!< ASM100用バックアップファイルの開始キー
        const string _startKeyASM200V110B = "ASM200REPORT";             //!< ASM200V110B用バックアップファイルの開始キー
        /// <summary>
        /// These digit strings matter only for their length. They set the width of header fields
        /// and the padding of format strings: a version is four 5-digit fields, so 20 characters.
        /// </summary>
        const string _versionDigit = "00000";                           //!< バージョンの桁数
        /// <summary>
        /// Width of the single size field in the older layouts. The V170 layout below uses a
        /// 15-digit field instead, and it has two of them.
        /// </summary>
        const string _sizeDigit = "0000000000";                         //!< パーティションサイズの桁数
        const string _sizeDigitV170 = "000000000000000";                //!< パーティションサイズの桁数
        /// <summary>
        /// How many dot-separated parts of a SQL Server version are kept. Each part is padded to
        /// the width of _sqlserverVersionDigit, so 4 parts of 5 digits take 20 characters.
        /// </summary>
        const int SQLSERVER_VERSION_NUM = 4;                            //!< SQLServerのバージョン数
        const string _sqlserverVersionDigit = "00000";                  //!< SQLServerのバージョンの桁数
        /// <summary>
        /// Byte length of each header layout, built from its key and field widths. A 12-character
        /// key plus 20 version characters plus a 10-digit size gives 42 bytes. StartSplit reads
        /// exactly this many bytes before parsing.
        /// </summary>
        readonly int _headerSizeASM100 = _startKeyASM100.Length + _versionDigit.Length * 4 + _sizeDigit.Length;//ブロック読み取りサイズ
        readonly int _headerSizeASM200 = _startKeyASM200.Length + _versionDigit.Length * 4 + _sizeDigit.Length;//ブロック読み取りサイズ
        readonly int _headerSizeASM200V110B = _startKeyASM200V110B.Length + _versionDigit.Length * 4 + _sizeDigit.Length;//ブロック読み取りサイズ
        /// <summary>
        /// The V140 layout adds four 5-digit SQL Server version fields after the size: 16 + 20 + 10
        /// + 20 = 66 bytes. GetSqlServerVersionBackup reads those fields.
        /// </summary>
        readonly int _headerSizeASM200V140 = _startKeyASM200V140.Length + _versionDigit.Length * 4 + _sizeDigit.Length + _versionDigit.Length * 4;//ブロック読み取りサイズ
        readonly int _headerSizeASM300V100 = _startKeyASM300V100.Length + _versionDigit.Length * 4 + _sizeDigit.Length;//ブロック読み取りサイズ
        /// <summary>
        /// The V170 layout holds two 15-digit sizes: the second backup's length first, then the
        /// first backup's. That gives 16 + 20 + 15 + 15 = 66 bytes, which matches what JoinFile
        /// writes.
        /// </summary>
        readonly int _headerSizeASM300V170 = _startKeyASM300V170.Length + _versionDigit.Length * 4 + _sizeDigitV170.Length + _sizeDigitV170.Length; //ブロック読み取りサイズ
        /// <summary>
        /// Temp files use the backup path with only the extension changed, so they sit beside the
        /// backup. FileMode.Create overwrites a temp file left over from an earlier run.
        /// </summary>
        const string _tempBackupExtension = ".tempBak";                 //!< バックアップ一時ファイルの拡張子
        const string _tempXmlExtension = ".tempXml";                    //!< xml一時ファイルの拡張子
        #endregion

        #region 除外文字列
        /// <summary>
        /// Leading prefixes removed from names only by Search(name, version, subKey). A queried
        /// name and a stored name that differ only by these prefixes are then treated as the same
        /// name.
        /// </summary>
        string[] _excludeChars = {"WV-", "DG-", "**-" };                //!< 除外文字列
        #endregion

        #region キー用の区切り文字列
        /// <summary>
        /// Separator between name and version in every dictionary key. Name lookups match on name
        /// plus this separator, so a query for "AB" never matches a key for "ABC".
        /// </summary>
        const string _delimiter = "<delimiter>";                        //!< キー用の区切り文字列
        #endregion

        static CapabilityInfoManager _capabilityManager = null;         //!< Capability情報管理クラスのインスタンス
        /// <summary>
        /// Committed records. After CheckDuplication this holds one version per name, and Update
        /// serializes it to _fileName.
        /// </summary>
        Dictionary<string, CapabilityInfoItem> _xmlInfoDictionary;      //!< Capabilityのディクショナリ
        /// <summary>
        /// Staged records from AddTemp or ChangeCapabilityFile. Every Search checks this dictionary
        /// before the committed one, and Update merges it into the committed one and then clears
        /// it.
        /// </summary>
        Dictionary<string, CapabilityInfoItem> _xmlInfoDictionaryTemp;  //!< Capabilityのディクショナリ

        /// <summary>
        /// Number of decimal places MakeKey keeps from a version: 0, 1 or 2, and any other value
        /// keeps the whole string. It stays 0 until Load reads it, so keys built before Load use
        /// the integer part only.
        /// </summary>
        int _digit;         //!< key用 バージョンの識別幅（小数点第二位/第一位/特定文字曖昧検索）

        /// <summary>
        /// Both arrays are filled only when StartSplit tries the V140 layout: _sqlVer from the live
        /// server and _sqlVerBackup from the backup header. Until then both are null.
        /// </summary>
        static string[] _sqlVer;        //!< SQLServerのバージョン
        static string[] _sqlVerBackup;  //!< SQLServerのバージョン(バックアップファイルから取得)

        /// <summary>
        /// Capability情報管理のコンストラクタ
        /// </summary>
        private CapabilityInfoManager()
        {
            // Both dictionaries start empty. Nothing is read until a caller runs Load.
            _xmlInfoDictionary = new Dictionary<string, CapabilityInfoItem>();
            _xmlInfoDictionaryTemp = new Dictionary<string, CapabilityInfoItem>();
        }

        /// <summary>
        /// ファイナライザ
        /// </summary>
        ~CapabilityInfoManager()
        {
        }

        /// <summary>
        /// Capability情報の読込
        /// </summary>
        public void Load()
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Load()");

            try
            {
                // 辞書をクリア
                _xmlInfoDictionary.Clear();
                // Staged records are dropped as well, so a reload discards AddTemp calls that were
                // never committed. _digit must be read before LoadFile, because every key MakeKey
                // builds depends on it.
                _xmlInfoDictionaryTemp.Clear();

                // バージョンの識別幅を取得
                _digit = ConstantManager.Instance.GetAsInt("CapabilityVersionDigit");

                // Capability情報を読込
                _xmlInfoDictionary = LoadFile(_fileName, _fileNameB);

                // バージョン重複機種削除確認
                CheckDuplication();
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed. The dictionaries stay as far as they got;
                // if reading the setting throws, for example, both stay empty.
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Load() ★ex=" + ex.ToString());
            }
        }

        /// <summary>
        /// Capability情報ファイルの読込
        /// </summary>
        /// <param name="fileName">Capability情報ファイルパス</param>
        /// <returns>
        /// Capability情報の辞書
        /// </returns>
        private Dictionary<string, CapabilityInfoItem> LoadFile(string fileName)
        {
            // Reads one XML file into a new dictionary. Only ChangeCapabilityFile calls this
            // overload. A missing, unreadable or malformed file is logged and yields an empty or
            // partly filled dictionary instead of an exception.
            Dictionary<string, CapabilityInfoItem> xmlInfoDictionary = new Dictionary<string, CapabilityInfoItem>();
            FileStream fsRead = null;

            try
            {
                // シリアライザ生成
                XmlSerializer serializer = new XmlSerializer(typeof(CapabilityInfoItem[]));

                // XMLファイル読み込み処理
                fsRead = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                // The root element is an array of CapabilityInfoItem, the same type Update
                // serializes, so files written by Update read back here.
                CapabilityInfoItem[] items = (CapabilityInfoItem[])serializer.Deserialize(fsRead);

                foreach (CapabilityInfoItem item in items)
                {
                    // Keys come from MakeKey, so versions that agree to the configured digits
                    // share one key. With _digit 1, "2.31" and "2.35" both become "2.3", and only
                    // the first such item in the file is kept.
                    string key = MakeKey(item.Name, item.Version);

                    // キーが存在しなければ追加
                    if (xmlInfoDictionary.ContainsKey(key) == false)
                    {
                        // Data is parsed into item/value pairs once, at load time, so later
                        // lookups work on ConvertedData without parsing again. Items skipped as
                        // duplicates are never parsed.
                        item.ConvertedData = SplitString(item.Data);
                        xmlInfoDictionary.Add(key, item);
                    }
                }
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.LoadFile() ★ex=" + ex.ToString());
            }
            finally
            {
                // The stream is closed on every path, including when deserialization fails partway
                // through.
                if (fsRead != null)
                {
                    fsRead.Close();
                }
            }

            return xmlInfoDictionary;
        }

        /// <summary>
        /// Capability情報ファイルの読込（2ファイル）
        /// </summary>
        /// <param name="fileNameA">Capability情報ファイルパス</param>
        /// <param name="fileNameB">Capability情報ファイルパス（ベース）</param>
        /// <returns>
        /// Capability情報の辞書
        /// </returns>
        private Dictionary<string, CapabilityInfoItem> LoadFile(string fileNameA, string fileNameB)
        {
            // Reads both files, each in its own try block, so a missing or broken file only loses
            // its own records. Items are appended A first, then B; if both files fail, the result
            // is an empty dictionary.
            Dictionary<string, CapabilityInfoItem> xmlInfoDictionary = new Dictionary<string, CapabilityInfoItem>();
            List<CapabilityInfoItem> itemList = new List<CapabilityInfoItem>();
            FileStream fsReadA = null;
            FileStream fsReadB = null;

            // 1つ目のファイル読み込み
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CapabilityInfoItem[]));
                fsReadA = new FileStream(fileNameA, FileMode.Open, FileAccess.Read);
                // The deserialized array is copied into itemList so that B's items can be appended
                // after A's before any key is built.
                itemList.AddRange(new List<CapabilityInfoItem>((CapabilityInfoItem[])serializer.Deserialize(fsReadA)));
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.LoadFile() ★ex=" + ex.ToString());
            }
            finally
            {
                if (fsReadA != null)
                {
                    fsReadA.Close();
                }
            }

            // 2つ目のファイル読み込み
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CapabilityInfoItem[]));
                // A second serializer of the same type reads the base file. Errors here are logged
                // the same way and do not undo what was read from A.
                fsReadB = new FileStream(fileNameB, FileMode.Open, FileAccess.Read);
                itemList.AddRange(new List<CapabilityInfoItem>((CapabilityInfoItem[])serializer.Deserialize(fsReadB)));
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.LoadFile() ★ex=" + ex.ToString());
            }
            finally
            {
                if (fsReadB != null)
                {
                    fsReadB.Close();
                }
            }

            // 辞書に追加
            try
            {
                // Because A's items come first and only the first item per key is kept, the main
                // file overrides the base file for the same name and trimmed version. Different
                // versions of one name all enter here; CheckDuplication thins them later.
                foreach (CapabilityInfoItem item in itemList)
                {
                    string key = MakeKey(item.Name, item.Version);

                    // キーが存在しなければ追加
                    if (xmlInfoDictionary.ContainsKey(key) == false)
                    {
                        item.ConvertedData = SplitString(item.Data);
                        xmlInfoDictionary.Add(key, item);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in this loop, such as an item with null Data failing in
                // SplitString, ends the loop and returns the records added so far.
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.LoadFile() ★ex=" + ex.ToString());
            }

            return xmlInfoDictionary;
        }

        /// <summary>
        /// Capability情報管理のインスタンス
        /// </summary>
        /// <returns>
        /// Capability情報のインスタンス
        /// </returns>
        public static CapabilityInfoManager Instance
        {
            // Double-checked creation. The outer test avoids the lock once the instance exists,
            // and the inner test stops two threads that both passed the outer test from building
            // two instances. The instance comes back empty, so Load must be called.
            get
            {
                // Capability情報がnullであれば
                if (_capabilityManager == null)
                {
                    // ロック開始
                    lock (_syncRoot)
                    {
                        // キャパビリティ情報がnullであれば
                        if (_capabilityManager == null)
                        {
                            // 機種情報キャパビリティ情報を生成
                            _capabilityManager = new CapabilityInfoManager();
                        }
                    }
                    // ロック終了
                }

                // キャパビリティ情報を返却
                return _capabilityManager;
            }
        }

        /// <summary>
        /// Capability情報ファイルパス
        /// </summary>
        /// <returns>
        /// Capability情報ファイルパス
        /// </returns>
        public static string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Capability情報ファイルバックアップパス
        /// </summary>
        /// <returns>
        /// Capability情報ファイルバックアップパス
        /// </returns>
        public static string FileNameBase
        {
            get { return _fileNameB; }
        }

        /// <summary>
        /// SQLServerのバージョン
        /// </summary>
        /// <returns>
        /// SQLServerのバージョン
        /// </returns>
        public static string[] SQLServerVersion
        {
            // Holds what the last StartSplit attempt at the V140 layout read from the server.
            // Parts the server did not report stay null.
            get { return _sqlVer; }
        }

        /// <summary>
        /// SQLServerのバージョン(バックアップファイルから取得)
        /// </summary>
        /// <returns>
        /// SQLServerのバージョン
        /// </returns>
        public static string[] SQLServerVersionBackup {
            // Null after a V140 attempt whose header SQL Server fields were not numeric, and also
            // before any attempt.
            get { return _sqlVerBackup; }
        }

        /// <summary>
        /// Capability追加（一時保存用）
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        /// <param name="data">Capability情報</param>
        public void AddTemp(string dispCatalogName, string version, string data)
        {
            // Stages one record. A staged record with the same key is replaced, so the latest call
            // wins; LoadFile does the opposite and keeps the first item per key. The committed
            // dictionary and the file change only in Update.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Add()");

            // KEY作成
            string key = MakeKey(dispCatalogName, version);

            // キーが存在すれば
            if (_xmlInfoDictionaryTemp.ContainsKey(key) == true)
            {
                // キーを削除
                _xmlInfoDictionaryTemp.Remove(key);
            }
            CapabilityInfoItem capabItem = new CapabilityInfoItem();
            capabItem.Name = dispCatalogName;                   // Capability情報のDisplayCatalogName属性
            capabItem.Version = version;                        // Capability情報のバージョン属性
            capabItem.Data = data;                              // Capability情報
            // Parsing happens now, so a null data string throws here and nothing is staged.
            capabItem.ConvertedData = SplitString(data);        // Capability情報を文字列分割した値
            _xmlInfoDictionaryTemp.Add(key, capabItem);         // 一時保存用キャパ情報の辞書情報に追加
        }

        /// <summary>
        /// Capability削除
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        public void Delete(string dispCatalogName, string version)
        {
            // Removes the record with this exact key, with the version trimmed by MakeKey, from
            // both staged and committed records. Keys that are not present are ignored. The file
            // on disk changes only at the next successful Update.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Delete()");

            // KEY作成
            string key = MakeKey(dispCatalogName, version);

            // キーが存在すれば
            if (_xmlInfoDictionaryTemp.ContainsKey(key) == true)
            {
                // 辞書情報を削除
                _xmlInfoDictionaryTemp.Remove(key);
            }

            // キーが存在すれば
            if (_xmlInfoDictionary.ContainsKey(key) == true)
            {
                // 辞書情報を削除
                _xmlInfoDictionary.Remove(key);
            }
        }

        /// <summary>
        /// Capability一時データを削除
        /// </summary>
        public void DeleteTemp()
        {
            // Drops every staged record and leaves the committed ones alone.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Delete()");

            // 辞書に値が存在する場合
            if (_xmlInfoDictionaryTemp.Count > 0)
            {
                // 辞書をクリア
                _xmlInfoDictionaryTemp.Clear();
            }
        }

        /// <summary>
        /// Capability情報の更新
        /// </summary>
        /// <returns>
        /// true：更新成功 false：更新失敗
        /// </returns>
        public bool Update()
        {
            // Runs the merge in Update(out, out), then writes the whole committed dictionary to
            // the path it returns. The merge has already changed memory by then, so a false from
            // the write step leaves the dictionary updated while the file is not.
            Dictionary<string, CapabilityInfoItem> xmlInfoDictionary = null;
            string fileName = null;

            // 仮のCapability情報辞書の更新
            bool result = Update(out fileName, out xmlInfoDictionary);

            // 成功していた場合
            if (result == true)
            {
                try
                {
                    // The values are copied into an array because the serializer works on
                    // CapabilityInfoItem[], the same root type LoadFile reads back.
                    CapabilityInfoItem[] serializeItem = new CapabilityInfoItem[xmlInfoDictionary.Count];
                    int ix = 0;
                    // キャパビリティ情報項数文ループ
                    foreach (KeyValuePair<string, CapabilityInfoItem> kvp in xmlInfoDictionary)
                    {
                        // 更新対象格納
                        serializeItem[ix++] = kvp.Value;
                    }

                    // シリアライザ生成
                    XmlSerializer serializer = new XmlSerializer(typeof(CapabilityInfoItem[]));

                    // XMLファイル書き込み処理
                    using (FileStream fsWrite = new FileStream(fileName, FileMode.Create))
                    {
                        // FileMode.Create truncates any existing file, so afterwards the file
                        // holds exactly the committed records and nothing from its earlier
                        // content.
                        serializer.Serialize(fsWrite, serializeItem);
                    }
                }
                catch (Exception ex)
                {
                    // Write errors are not logged; only the false result reports them to the
                    // caller.
                    result = false;
                }
            }

            // 結果を返却
            return result;
        }

        /// <summary>
        /// Capability情報の更新
        /// </summary>
        /// <param name="fileName">Capability情報ファイルパス（戻り値）</param>
        /// <param name="xmlInfoDictionary">仮の Capability情報辞書（戻り値）</param>
        /// <returns>
        /// true：更新成功 false：更新失敗
        /// </returns>
        public bool Update(out string fileName, out Dictionary<string, CapabilityInfoItem> xmlInfoDictionary)
        {
            // Merges each staged record into the committed set. First, if the name is special and
            // its committed version is 9 or more, the committed record for that name is removed,
            // so the staged record takes its place even at a lower version. Then a staged key with
            // no committed record is added. A key that is already committed is replaced only when
            // the PTZ-supported item differs.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Update() Start");

            try
            {
                // Dictionary件数
                int dictionaryBefore = _xmlInfoDictionary.Count;

                // キャパビリティ情報一時情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
                foreach (KeyValuePair<string, CapabilityInfoItem> kvpTemp in _xmlInfoDictionaryTemp)
                {
                    // Keys that SplitKey rejects skip the special-name step but still go through
                    // the add-or-replace step below.
                    string acName;
                    float version;
                    // GetXmlVersion reads the committed record for the name, not the staged one,
                    // and returns -1 when there is none. A name that has never been committed
                    // therefore never counts as special here. Example: committed at 9.5 and staged
                    // at 8.0, the 9.5 record is removed, the 8.0 record is added, and 8.0 survives
                    // CheckDuplication.
                    if (SplitKey(kvpTemp.Key, out acName, out version) == true)
                    {
                        // XMLバージョン
                        float xmlVersion = GetXmlVersion(acName);

                        // 重要Capの場合
                        if (CheckSpecialDispCatalogName(acName, xmlVersion) == true)
                        {
                            // KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>
                            foreach (KeyValuePair<string, CapabilityInfoItem> kvp in _xmlInfoDictionary)
                            {
                                string acNameTemp;
                                float versionTemp;
                                if (SplitKey(kvp.Key, out acNameTemp, out versionTemp) == true)
                                {
                                    // 機種名が一致する場合
                                    if (acName == acNameTemp)
                                    {
                                        // 既存のキャパビリティ情報を削除
                                        _xmlInfoDictionary.Remove(kvp.Key);
                                        // Breaking right after Remove keeps the enumeration valid,
                                        // because continuing a foreach over a Dictionary after
                                        // changing it throws. Only the first committed record
                                        // found for the name is removed.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // DictionaryTemp情報がDictionaryに無い場合
                    if (_xmlInfoDictionary.ContainsKey(kvpTemp.Key) == false)
                    {
                        // 追加
                        _xmlInfoDictionary.Add(kvpTemp.Key, kvpTemp.Value);
                    }
                    // DictionaryTemp情報がDictionaryにある場合
                    else
                    {
                        // PTZ対応有無が差分のある場合
                        string ptzSupportedKey = "video_server.cam_ctrl.ptz.supported";
                        // For a key that is already committed, this single item is the only thing
                        // compared. Any other difference between the staged and committed records
                        // is ignored, and the committed record stays.
                        string[] dicTemp;
                        string[] kvpTempValue;
                        // Both records must contain the item. If either one lacks it, nothing is
                        // replaced.
                        if (Search(_xmlInfoDictionary[kvpTemp.Key].ConvertedData, ptzSupportedKey, out dicTemp) == true &&
                            Search(kvpTemp.Value.ConvertedData, ptzSupportedKey, out kvpTempValue) == true)
                        {
                            // Only the first comma-separated, trimmed value is compared. "1"
                            // against "0" replaces the record; "1" against "1, 2" does not.
                            if (dicTemp[0] != kvpTempValue[0])
                            {
                                // 既存のキャパビリティ情報を削除し追加
                                _xmlInfoDictionary.Remove(kvpTemp.Key);
                                // The committed dictionary can be changed here because the loop
                                // enumerates the staged dictionary, not this one.
                                _xmlInfoDictionary.Add(kvpTemp.Key, kvpTemp.Value);
                            }
                        }
                    }
                }

                // バージョン重複機種削除確認
                CheckDuplication();


                // Dictionary件数
                int dictionaryAfter = _xmlInfoDictionary.Count;

                // キャパビリティ情報一時情報を削除
                _xmlInfoDictionaryTemp.Clear();

                // At this point CheckDuplication has reduced the committed set to the highest
                // version per name, and the staged set is empty, so no staged record can be merged
                // twice.
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Update() End");

                fileName = _fileName;
                // This hands out the live committed dictionary, not a copy. Update() serializes
                // it, and any change made through it is seen by every later Search.
                xmlInfoDictionary = _xmlInfoDictionary;
                return true;
            }
            catch (Exception ex)
            {
                // On failure both outputs are null and false is returned. Staged records are kept,
                // but changes already made to the committed dictionary before the exception stay
                // in place.
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Update() ★ex=" + ex.ToString());
                fileName = null;
                xmlInfoDictionary = null;
                return false;
            }
        }

        /// <summary>
        /// Capability情報の存在検索
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        /// <returns>
        /// true：存在 false：存在なし
        /// </returns>
        public bool Search(string dispCatalogName, string version)
        {
            // Exact key match, with the version trimmed the same way as stored keys. With _digit
            // 1, asking for "3.25" finds a record stored from "3.21". Staged records are checked
            // before committed ones.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Search()");

            string key = MakeKey(dispCatalogName, version);

            // 一時保存用キャパ情報の辞書にキーがあれば
            if (_xmlInfoDictionaryTemp.ContainsKey(key) == true)
            {
                return true;
            }

            // 辞書情報にキーがあれば
            if (_xmlInfoDictionary.ContainsKey(key) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Capability情報の存在検索
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <returns>
        /// true：存在 false：存在なし
        /// </returns>
        public bool Search(string dispCatalogName)
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Search()");

            // A null version gives "name" plus the separator. As a prefix, that matches this name
            // with any version and no other name.
            string acName = MakeKey(dispCatalogName, null);

            // キャパビリティ情報一時情報ループ（KeyValuePair<string:ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionaryTemp.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合存在チェック
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    // Any staged or committed record with this name, in any version, makes the
                    // result true.
                    return true;
                }
            }

            // キャパビリティ情報ループ（KeyValuePair<string:ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionary.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合存在チェック
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Capability情報の存在検索
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        /// <param name="subKey">Capability情報の詳細項目名</param>
        /// <returns>
        /// true：存在 false：存在なし
        /// </returns>
        public bool Search(string dispCatalogName, string version, string subKey)
        {
            // Reports whether a record for this name holds subKey as an exact item name. Leading
            // prefixes from _excludeChars are stripped from both the query and the stored keys
            // before the name comparison, and only the name part of the key is compared.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Search()");

            // 入力機種名から除外文字列を削除
            string tmpName = dispCatalogName;
            // Each prefix is tried once, in array order, on whatever the previous step left.
            // "WV-DG-X" becomes "DG-X" and then "X", while "DG-WV-X" only loses "DG-" and stays
            // "WV-X".
            foreach (string exclude in _excludeChars)
            {
                tmpName = tmpName.StartsWith(exclude) ? tmpName.Substring(exclude.Length) : tmpName;
            }

            string acName = MakeKey(tmpName, null);
            string temp = string.Empty;

            // キャパビリティ情報一時情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionaryTemp.Keys)
            {
                // 除外文字列を削除
                temp = key;
                // Stored keys are stripped the same way, so names that differ only by these
                // prefixes line up with the query.
                foreach (string exclude in _excludeChars)
                {
                    temp = temp.StartsWith(exclude) ? temp.Substring(exclude.Length) : temp;
                }

                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (temp.Length >= acName.Length &&
                    acName == temp.Substring(0, acName.Length))
                {
                    // サブキーが見つかった場合
                    if (_xmlInfoDictionaryTemp[key].ConvertedData.ContainsKey(subKey) == true)
                    {
                        return true;
                    }
                    // サブキーが見つからない場合
                    else
                    {
                        // Only the first staged record whose name matches is examined. If it lacks
                        // subKey, the search moves on to the committed records instead of trying
                        // other staged versions.
                        break;
                    }
                }
            }

            // キャパビリティ情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionary.Keys)
            {
                // 除外文字列を削除
                temp = key;
                foreach (string exclude in _excludeChars)
                {
                    temp = temp.StartsWith(exclude) ? temp.Substring(exclude.Length) : temp;
                }

                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (temp.Length >= acName.Length &&
                    acName == temp.Substring(0, acName.Length))
                {
                    // サブキーが見つかった場合
                    if (_xmlInfoDictionary[key].ConvertedData.ContainsKey(subKey) == true)
                    {
                        return true;
                    }
                    // サブキーが見つからない場合
                    else
                    {
                        // Likewise, if the first matching committed record lacks subKey, the
                        // result is false, and no other committed key is tried.
                        break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Capability情報の存在検索（サブキーを含む探索）
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        /// <param name="subKey">Capability情報の詳細項目名を含む文字列</param>
        /// <returns>
        /// true：存在 false：存在なし
        /// </returns>
        public bool SearchContainsSubKey(string dispCatalogName, string version, string subKey)
        {
            // Works like Search(name, version, subKey), except that an item matches when its name
            // contains subKey anywhere. subKey "ptz" matches
            // "video_server.cam_ctrl.ptz.supported", and an empty subKey matches any record that
            // has at least one item. No prefixes are stripped here.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Search()");

            string acName = MakeKey(dispCatalogName, null);

            // キャパビリティ情報一時情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionaryTemp.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    foreach (string itm in _xmlInfoDictionaryTemp[key].ConvertedData.Keys)
                    {
                        if (itm.Contains(subKey))
                        {
                            return true;
                        }
                    }
                    // Only the first staged record with this name is scanned. If none of its items
                    // match, the committed records are scanned next.
                    break;
                }
            }

            // キャパビリティ情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionary.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    foreach (string itm in _xmlInfoDictionary[key].ConvertedData.Keys)
                    {
                        if (itm.Contains(subKey))
                        {
                            return true;
                        }
                    }
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Capability情報の存在検索
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        /// <param name="subKey">Capability情報の詳細項目名</param>
        /// <param name="arrayData">Capability情報の詳細項目の値</param>
        /// <returns>
        /// true：存在 false：存在なし
        /// </returns>
        public bool Search(string dispCatalogName, string version, string subKey, out string[] arrayData)
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Search()");

            // arrayData is set to null here and again after the staged pass, so a false result
            // always leaves it null.
            arrayData = null;
            string acName = MakeKey(dispCatalogName, null);
            bool acFindFlg = false;
            string acFindKey = null;

            // キャパビリティ情報一時情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionaryTemp.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    acFindKey = key;
                    acFindFlg = true;
                    break;
                }
            }


            // ac見つかり、かつsubキーが見つかった場合      
            if (acFindFlg == true &&
                _xmlInfoDictionaryTemp[acFindKey].ConvertedData.ContainsKey(subKey) == true)
            {
                // subKeyのデータ取得
                string temp = _xmlInfoDictionaryTemp[acFindKey].ConvertedData[subKey];
                // The value is split at commas and each part is trimmed: "1, 2 ,3" gives {"1",
                // "2", "3"}. A value with no commas gives a one-element array.
                arrayData = temp.Split(',');
                for (int i = 0; i < arrayData.Length; i++)
                {
                    arrayData[i] = arrayData[i].Trim();
                }
                return true;
            }
            arrayData = null;

            // The staged record either was missing or lacked the item, so the lookup starts over
            // on the committed records and finds the first key with this name.
            acFindFlg = false;
            acFindKey = null;

            // キャパビリティ情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionary.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    acFindKey = key;
                    acFindFlg = true;
                    break;
                }
            }


            // ac見つかり、かつsubキーが見つかった場合      
            if (acFindFlg == true &&
                _xmlInfoDictionary[acFindKey].ConvertedData.ContainsKey(subKey) == true)
            {
                // subKeyのデータ取得
                string temp = _xmlInfoDictionary[acFindKey].ConvertedData[subKey];
                arrayData = temp.Split(',');
                for (int i = 0; i < arrayData.Length; i++)
                {
                    arrayData[i] = arrayData[i].Trim();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Capability情報の存在検索（辞書情報から）
        /// </summary>
        /// <param name="capabilityDictionary">Capability情報の辞書</param>
        /// <param name="subKey">Capability情報の詳細項目名</param>
        /// <param name="arrayData">Capability情報の詳細項目の値</param>
        /// <returns>
        /// true：存在 false：存在なし
        /// </returns>
        public bool Search(Dictionary<string, string> capabilityDictionary, string subKey, out string[] arrayData)
        {
            // Same split-and-trim as the other overload, applied to a dictionary the caller passes
            // in, such as a record's ConvertedData. Update compares PTZ support through this
            // overload. An empty value still returns true, with one empty element.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Search()");

            arrayData = null;

            // 辞書にサブキーがある場合
            if (capabilityDictionary.ContainsKey(subKey) == true)
            {
                // subKeyのデータ取得
                string temp = capabilityDictionary[subKey];
                arrayData = temp.Split(',');
                for (int i = 0; i < arrayData.Length; i++)
                {
                    arrayData[i] = arrayData[i].Trim();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// 解像度1600x1200が640x800からの拡張方法としてDispType属性を用いているかどうか判定
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        /// <returns>
        /// true：拡張方法としてDispType属性を用いている false：用いていない
        /// </returns>
        public bool CheckResolutionDispType(string dispCatalogName, string version)
        {
            // True when the first staged record, or failing that the first committed record, for
            // the name has an item whose name contains the resolution_each_mode key and whose
            // value contains both "640" and "800" as substrings. Because the test is containment,
            // the order of the two numbers and the separators between them do not matter.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.CheckResolutionDispType()");

            string subKey = "video_server.image.jpeg.resolution_each_mode";
            string acName = MakeKey(dispCatalogName, null);
            bool acFindFlg = false;
            string acFindKey = null;

            // キャパビリティ情報一時情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionaryTemp.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    acFindKey = key;
                    acFindFlg = true;
                    break;
                }
            }

            // ac見つかり、かつsubキーが見つかった場合      
            if (acFindFlg == true)
            {
                // Every item of the found record is scanned, since the subkey is matched by
                // containment and several item names may include it.
                foreach (KeyValuePair<string, string> itm in _xmlInfoDictionaryTemp[acFindKey].ConvertedData)
                {
                    if (itm.Key.Contains(subKey) &&
                        itm.Value.Contains("640") &&
                        itm.Value.Contains("800"))
                    {
                        return true;
                    }
                }
            }

            // When the staged record has no qualifying item, the committed record for the same
            // name still gets checked.
            acFindFlg = false;
            acFindKey = null;

            // キャパビリティ情報ループ（KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>）
            foreach (string key in _xmlInfoDictionary.Keys)
            {
                // 一致文字列部分を取り出し、一致文字列部分がAC号機の場合
                if (key.Length >= acName.Length &&
                    acName == key.Substring(0, acName.Length))
                {
                    acFindKey = key;
                    acFindFlg = true;
                    break;
                }
            }

            // ac見つかり、かつsubキーが見つかった場合      
            if (acFindFlg == true)
            {
                foreach (KeyValuePair<string, string> itm in _xmlInfoDictionary[acFindKey].ConvertedData)
                {
                    if (itm.Key.Contains(subKey) &&
                        itm.Value.Contains("640") &&
                        itm.Value.Contains("800"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

       /// <summary>
        /// 辞書項目取得
        /// </summary>
        /// <return>
        /// キャパビリティ情報ディクショナリ
        /// </return>
       public Dictionary<string, CapabilityInfoItem> GetCapabilityInfoAll()
       {
           // Returns the live committed dictionary. Changes made through it affect Search results
           // and the next file written by Update.
           return _xmlInfoDictionary;
       }


        /// <summary>
        /// strings 分割
        /// </summary>
        /// <param name="cgiRetStr">分割する文字列</param>
        /// <return>
        /// 分割後の辞書リスト
        /// </return>
        private static Dictionary<string, string> SplitString(string cgiRetStr) {

            // 分割後の辞書リストを取得する
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // 改行区切り文字を配列に格納
            string[] separator1 = { "\r\n", "\n" };

            // 各項目の区切り文字を配列にかくのう
            string[] separator2 = { "=" };

            // 改行文字を区切り文字とし、改行ごとに配列で取得
            string[] strAry = cgiRetStr.Split(separator1, StringSplitOptions.RemoveEmptyEntries);

            // 配列の分から1行ずつ
            foreach (string s in strAry) {

                // 区切り文字を＝として、配列に格納する
                string[] keyValue = s.Split(separator2, 2, StringSplitOptions.RemoveEmptyEntries);
                // 2分割であるなら
                if (keyValue.Length >= 2) {

                    // Turns the Data text into item/value pairs. There is one pair per line (CRLF
                    // or LF), split at the first '=', with both sides trimmed. "a.b = 1, 2" gives
                    // "a.b" → "1, 2", and "x=y=z" gives "x" → "y=z". A line with nothing on one
                    // side of '=', such as "a=", splits into one part and is skipped.
                    string trimKey = keyValue[0].Trim();

                    // キーがあるかどうか
                    if (!dic.ContainsKey(trimKey)) {

                        // 重複していないなら、追加する
                        dic.Add(trimKey, keyValue[1].Trim());
                    }
                }
            }

            // When the same item name appears on more than one line, the first line's value is
            // kept.
            return dic;
        }

        /// <summary>
        /// 辞書用キー作成
        /// </summary>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性</param>
        /// <param name="version">Capability情報のバージョン属性</param>
        /// <return>
        /// 辞書用キー
        /// </return>
        public string MakeKey(string dispCatalogName, string version)
        {
            // キーにする文字列
            string key = string.Empty;

            // バージョンが設定されていれば
            if (string.IsNullOrEmpty(version) == false)
            {
                // Example with version "2.345" (dot at index 1): _digit 0 gives "2", _digit 1
                // gives "2.3", and _digit 2 gives "2.34".
                key = version;

                // 処理中の例外を補足
                try
                {
                    // The dot must come after at least one character. Versions such as "2" or ".5"
                    // keep the whole string.
                    int idx = key.IndexOf(".");

                    // 変数idxが０を超えた場合
                    if (idx > 0)
                    {
                        // ドット区切りでバージョンチェック
                        switch (_digit)
                        {
                            // Integer part only: "10.25" becomes "10".
                            case 0:
                                // プロパティ値＝０なら０桁取得
                                key = key.Substring(0, idx);
                                break;
                            // Length idx + 2 keeps the dot and one decimal: "10.25" becomes
                            // "10.2".
                            case 1:
                                // プロパティ値＝１なら１桁取得
                                key = key.Substring(0, idx + 1 + 1);
                                break;
                            // Length idx + 3 keeps two decimals: "10.257" becomes "10.25".
                            case 2:
                                // プロパティ値＝２なら２桁取得
                                key = key.Substring(0, idx + 2 + 1);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A version too short for the requested digits, such as "2.3" with _digit 2,
                    // makes Substring throw. The exception is logged and the whole version "2.3"
                    // is kept as the key part.
                    APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.MakeKey() ★ex=" + ex.ToString());
                }
            }

            // An empty or null version gives the name plus the separator with nothing after it,
            // which SplitKey reads back as version 0. A null name gives a key that starts with the
            // separator.
            return string.Format("{0}{1}{2}", dispCatalogName, _delimiter, key);
        }

        /// <summary>
        /// 辞書キー分割
        /// </summary>
        /// <param name="key">分割対象キー</param>
        /// <param name="dispCatalogName">Capability情報のDisplayCatalogName属性（戻り値）</param>
        /// <param name="version">Capability情報のバージョン属性（戻り値）</param>
        /// <return>
        /// true:分割成功 false:分割失敗
        /// </return>
        public bool SplitKey(string key, out string dispCatalogName, out float version)
        {
            // 戻り値
            bool result = false;

            // 区切り文字
            string[] separator = { _delimiter };

            // 初期化
            dispCatalogName = null;
            // The outputs are set before anything can fail, so a false result leaves version 0 and
            // the name null, unless the name was split off before the version check failed.
            version = 0f;

            // 処理中の例外を補足
            try
            {
                // ディスプレイカタログ名とバージョンで分割する
                string[] split = key.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                // 配列数チェック
                // バージョンあり
                if (split.Length == 2)
                {
                    // ディスプレイカタログ名の保存
                    dispCatalogName = split[0];

                    // バージョン形式チェック
                    Regex regex = new Regex(@"^[0-9]+(.[0-9]+)?");
                    // The pattern takes a leading run of digits, optionally followed by any one
                    // character (the dot is not escaped) and more digits. "2.30" and "2.30a" both
                    // parse as 2.3. A version that does not start with a digit makes the method
                    // return false, though the name has already been set.
                    Match match = regex.Match(split[1]);

                    // バージョン取得
                    try
                    {
                        float sVersion = 0f;
                        // The ja-JP culture uses '.' as its decimal separator, so "2.3" parses as
                        // 2.3 whatever the machine's culture is.
                        if (match.Success && 
                            float.TryParse(match.Value, NumberStyles.Float | NumberStyles.AllowThousands, new CultureInfo("ja-JP"), out sVersion))
                        {
                            version = sVersion;
                            result = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.SplitKey() ★ex=" + ex.ToString());
                    }
                }
                // バージョンなし
                else if (split.Length == 1)
                {
                    // ディスプレイカタログ名の保存
                    dispCatalogName = split[0];
                    // Keys built from an empty version land here with version 0, which
                    // CheckDuplication treats as lower than any parsed version of the same name.
                    version = 0f;

                    // バージョン取得
                    try
                    {
                        APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.SplitKey() バージョンなし name=" + split[0]);
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.SplitKey() ★ex=" + ex.ToString());
                    }
                }
                // 配列数不正
                else
                {
                    // Three or more parts, for example a name that itself contains the separator
                    // text, are rejected. CheckDuplication then drops that record from the
                    // committed set.
                    APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.SplitKey() キー不正 key=" + key);
                }
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.SplitKey() ★ex=" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// バックアップファイル結合
        /// </summary>
        /// <param name="backupPath">既存ファイル</param>
        /// <param name="backupPath2">407に保持する2つ目のファイル</param>
        /// <returns>
        /// true：結合成功 false：結合失敗
        /// </returns>
        public bool JoinFile(string backupPath , string backupPath2)
        {
            // Builds one file from two backups and the capability XML. The header holds the V170
            // start key, the entry program's four file version parts as 5-digit fields, and then
            // the lengths of backupPath2 and backupPath as 15-digit fields. The bytes of
            // backupPath2, backupPath and the XML follow in that order. StartSplitV170 reads the
            // sections back in the same order.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.JoinFile()");

            string tempPath = null;
            FileStream outFs = null;
            FileStream bakFs = null;
            FileStream bakFs2 = null;
            FileStream xmlFs = null;

            // キャパビリティ情報が無い場合
            if (File.Exists(_fileName) == false)
            {
                // With no capability file there is nothing to bundle, so the backups are left as
                // they are and true is returned.
                return true;
            }

            try
            {
                // 一時ファイルのパスを決める
                tempPath = Path.ChangeExtension(backupPath,_tempBackupExtension);

                // ファイルオープン
                bakFs = new FileStream(backupPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // FileShare.ReadWrite lets these opens succeed even while other handles have the
                // backups open for writing.
                bakFs2 = new FileStream(backupPath2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmlFs = new FileStream(_fileName, FileMode.Open, FileAccess.Read);
                outFs = new FileStream(tempPath, FileMode.Create, FileAccess.Write);

                // ヘッダ書き込み
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                string version = string.Format("{0:D" + _versionDigit.Length + "}{1:D" + _versionDigit.Length + "}{2:D" + _versionDigit.Length + "}{3:D" + _versionDigit.Length + "}",
                    info.FileMajorPart,
                    info.FileMinorPart,
                    info.FileBuildPart,
                    info.FilePrivatePart);

                // バックアップファイル１バイトカウント（インストールディレクトリ）
                string backupByte = string.Format("{0:D" + _sizeDigitV170.Length + "}", bakFs.Length);
                // 2つ目のバックアップファイル１バイトカウント（commonDataディレクトリ）
                string backupByte2 = string.Format("{0:D" + _sizeDigitV170.Length + "}", bakFs2.Length);

                // With each field at full width the header is 66 bytes, matching
                // _headerSizeASM300V170. A 1,024-byte backupPath2 and a 5,000-byte backupPath give
                // "000000000001024" followed by "000000000005000".
                string allInfo = _startKeyASM300V170 + version + backupByte2 + backupByte;

                // バイト配列に変換
                byte[] headerBytes = Encoding.ASCII.GetBytes(allInfo);

                // ヘッダ書き込み処理
                outFs.Write(headerBytes, 0, headerBytes.Length);

                //--------------------------------

                // 2つ目のバックアップファイル書き込み
                int s = 0;
                // The second backup is copied first, because its size field comes first in the
                // header and StartSplitV170 extracts it first.
                while ((s = bakFs2.ReadByte()) != -1)
                {
                    outFs.WriteByte((byte)s);
                }

                //--------------------------------

                // バックアップファイル書き込み
                s = 0;
                // The first backup follows directly after the second one, with no separator
                // between them. Only the header sizes mark where each one ends.
                while ((s = bakFs.ReadByte()) != -1)
                {
                    outFs.WriteByte((byte)s);
                }

                //--------------------------------

                // XMLファイル書き込み
                while ((s = xmlFs.ReadByte()) != -1)
                {
                    // The XML is copied last and has no size field. On splitting, everything after
                    // the two sized sections is taken as XML.
                    outFs.WriteByte((byte)s);
                }

                //--------------------------------

                outFs.Close();
                // The streams are closed before the deletes and the move, because deleting or
                // renaming a file that is still open here fails.
                xmlFs.Close();
                bakFs.Close();
                bakFs2.Close();

                // The variables are nulled so that the catch block does not dispose streams that
                // are already closed.
                outFs = null;
                xmlFs = null;
                bakFs = null;
                bakFs2 = null;

                // ファイル削除
                File.Delete(backupPath);
                // Both source backups are deleted, and the combined file then takes backupPath's
                // name. backupPath2 exists again only after a split recreates it.
                File.Delete(backupPath2);

                // ファイル名の変更
                File.Move(tempPath, backupPath);
                return true;

            }
            catch (Exception ex)
            {
                // On failure the partial temp file is removed and any open streams are disposed,
                // and false is returned.
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.JoinFile() ★ex=" + ex.ToString());

                if (outFs != null)
                {
                    // The output stream is released before its file is deleted, because an open
                    // file cannot be deleted.
                    outFs.Dispose();
                }

                if (tempPath != null)
                {
                    File.Delete(tempPath);
                }

                if (xmlFs != null)
                {
                    xmlFs.Dispose();
                }

                if (bakFs != null)
                {
                    bakFs.Dispose();
                }
                if (bakFs2 != null)
                {
                    bakFs2.Dispose();
                }

                return false;
            }
        }

        /// <summary>
        /// バックアップファイル分離
        /// </summary>
        /// <param name="backupPath">既存ファイル</param>
        /// <param name="backupPath2">407に保持する2つ目のファイル</param>
        /// <returns>
        /// fileName:分離成功 null:分離失敗
        /// </returns>
        public string SplitFile(string backupPath , string backupPath2)
        {
            // Tries each header layout, newest first. Every attempt returns null unless the file
            // starts with that layout's key and its sizes fit, so the first layout that matches
            // wins. The result is the path of the extracted XML, a .tempXml file beside
            // backupPath, or null if no layout fits.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.SplitFile()");

            string fileName = null;

            fileName = StartSplitV170(backupPath , backupPath2 , _startKeyASM300V170 , _headerSizeASM300V170);
            if (string.IsNullOrEmpty(fileName) == true)
            {
                // The older layouts have a single backup section, so from here on backupPath2 is
                // neither read nor changed.
                fileName = StartSplit(backupPath, _startKeyASM300V100, _headerSizeASM300V100);
                if (string.IsNullOrEmpty(fileName) == true)
                {
                    fileName = StartSplit(backupPath, _startKeyASM200V140, _headerSizeASM200V140);
                    if (string.IsNullOrEmpty(fileName) == true)
                    {
                        fileName = StartSplit(backupPath, _startKeyASM200, _headerSizeASM200);
                        if (string.IsNullOrEmpty(fileName) == true)
                        {
                            fileName = StartSplit(backupPath, _startKeyASM100, _headerSizeASM100);
                            if (string.IsNullOrEmpty(fileName) == true)
                            {
                                fileName = StartSplit(backupPath, _startKeyASM200V110B, _headerSizeASM200V110B);
                            }
                        }
                    }
                }
            }
            return fileName;
        }

        /// <summary>
        /// バックアップファイル分離(ASM100 , ASM200 , ASM300V100)
        /// </summary>
        /// <param name="backupPath">分離対象ファイル</param>
        /// <param name="startKey">分離対象キー</param>
        /// <param name="headerSize">ヘッダサイズ</param>
        /// <returns>
        /// fileName:分離成功 null:分離失敗
        /// </returns>
        private string StartSplit(string backupPath,string startKey , int headerSize)
        {
            // Reads a fixed-size ASCII header: the start key, 20 version characters, then a
            // 10-digit size. It copies that many bytes back into backupPath as the database backup
            // and writes the rest of the file out as the XML temp file. A V140 header also carries
            // SQL Server version fields, which are read into the static arrays.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.StartSplit()");

            string tempBakPath = null;
            string tempXmlPath = null;
            FileStream outBakFs = null;
            FileStream bakFs = null;
            FileStream xmlFs = null;
            string fileName = null;

            try
            {
                // 一時ファイルのパスを決める
                tempBakPath = Path.ChangeExtension(backupPath, _tempBackupExtension);
                tempXmlPath = Path.ChangeExtension(backupPath, _tempXmlExtension);

                bakFs = new FileStream(backupPath, FileMode.Open, FileAccess.Read);
                outBakFs = new FileStream(tempBakPath, FileMode.Create, FileAccess.Write);
                xmlFs = new FileStream(tempXmlPath, FileMode.Create, FileAccess.Write);


                //ヘッダ読み込み
                byte[] headerBytes = new byte[headerSize];
                // The header is read as raw bytes and decoded as ASCII, so the key and the numeric
                // fields can be cut out at fixed character offsets.
                bakFs.Read(headerBytes, 0, headerBytes.Length);
                string headerString = ASCIIEncoding.ASCII.GetString(headerBytes);

                // 開始キーの取得
                string extStartKey = headerString.Substring(0, startKey.Length);

                // バージョン文字列の取得
                string versionString = headerString.Substring(startKey.Length, _versionDigit.Length * 4);

                // パーティションサイズの取得
                string sizeString = headerString.Substring(startKey.Length + _versionDigit.Length * 4, _sizeDigit.Length);

                // SQLServerのバージョンファイル取得
                if (startKey == _startKeyASM200V140)
                {
                    // SQLServerのバージョン取得
                    _sqlVer = GetSqlServerVersion();

                    // SQLServerのバージョン(バックアップ)
                    _sqlVerBackup = GetSqlServerVersionBackup(headerString , ref startKey);
                }

                // The split needs a matching key, a numeric size, and a file longer than header
                // plus size, so at least one XML byte remains. A 42-byte header with size 1000
                // needs at least 1043 bytes. For V140, a non-numeric SQL Server field blanks
                // startKey, so the key test fails and that layout is not split.
                int jointSize = 0;
                // 開始キーが無い場合終了
                if ((extStartKey == startKey) && (int.TryParse(sizeString, out jointSize) == true) && ((headerSize + jointSize) < bakFs.Length))
                {
                    // DBファイル読み込み
                    int s = 0;
                    // Copies exactly jointSize bytes of database backup. The length check above
                    // keeps ReadByte from reaching the end of the file inside this loop.
                    for (; s < jointSize; s++)
                    {
                        int b = bakFs.ReadByte();
                        outBakFs.WriteByte((byte)b);
                    } 

                    // XMLファイル読み込み
                    while ((s = bakFs.ReadByte()) != -1)
                    {
                        // Everything after the database section, up to the end of the file, is
                        // taken as XML.
                        xmlFs.WriteByte((byte)s);
                    }

                    // The streams are closed before backupPath is deleted and replaced, because an
                    // open file cannot be deleted or renamed.
                    outBakFs.Close();
                    xmlFs.Close();
                    bakFs.Close();

                    outBakFs = null;
                    xmlFs = null;
                    bakFs = null;

                    // ファイル削除
                    File.Delete(backupPath);

                    // ファイル名の変更
                    File.Move(tempBakPath, backupPath);

                    // On success backupPath holds only the database section, and the extracted XML
                    // is left in the temp file for the caller to read and delete.
                    fileName = tempXmlPath;

                }

            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.StartSplit() ★ex=" + ex.ToString());
            }
            finally
            {
                if (outBakFs != null)
                {
                    outBakFs.Dispose();
                }

                if (xmlFs != null)
                {
                    xmlFs.Dispose();
                }

                // bakFs is still set only when no split happened or an exception came before the
                // streams were released, so the temp files are deleted in exactly those cases.
                // After a split, the XML temp file survives.
                if (bakFs != null)
                {
                    bakFs.Dispose();
                    // 分離しなかった場合は一時ファイルを残さない
                    File.Delete(tempBakPath);
                    File.Delete(tempXmlPath);
                }
            }
                
            return fileName;
        }

        /// <summary>
        /// バックアップファイル分離(ASM300V170)
        /// </summary>
        /// <param name="backupPath">分離対象ファイル</param>
        /// <param name="backupPath2">407に保持する2つ目のファイル</param>
        /// <param name="startKey">分離対象キー</param>
        /// <param name="headerSize">ヘッダサイズ</param>
        /// <returns>
        /// fileName:分離成功 null:分離失敗
        /// </returns>
        private string StartSplitV170(string backupPath, string backupPath2, string startKey, int headerSize)
        {
            // Reads the V170 header and splits the combined file into its three parts: the second
            // backup goes to backupPath2, the first backup back into backupPath, and the remaining
            // bytes into the XML temp file. This reverses JoinFile.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.StartSplitV170()");

            string tempBakPath = null;
            string tempBakPath2 = null;
            string tempXmlPath = null;
            FileStream outBakFs = null;
            FileStream outBakFs2 = null;
            FileStream outXmlFs = null;
            FileStream bakFs = null;
            string fileName = null;

            try
            {
                // 一時ファイルのパスを決める
                tempBakPath = Path.ChangeExtension(backupPath, _tempBackupExtension);
                tempBakPath2 = Path.ChangeExtension(backupPath2, _tempBackupExtension);
                // The XML temp file is named after backupPath, not backupPath2, so SplitFile's
                // result has the same location whichever layout matched.
                tempXmlPath = Path.ChangeExtension(backupPath, _tempXmlExtension);

                bakFs = new FileStream(backupPath, FileMode.Open, FileAccess.Read);
                outBakFs = new FileStream(tempBakPath, FileMode.Create, FileAccess.Write);
                outBakFs2 = new FileStream(tempBakPath2, FileMode.Create, FileAccess.Write);
                outXmlFs = new FileStream(tempXmlPath, FileMode.Create, FileAccess.Write);


                //ヘッダ読み込み
                byte[] headerBytes = new byte[headerSize];
                // Header offsets: a 16-character key, 20 version characters, then 15 digits for
                // the second backup's size and 15 for the first backup's size.
                bakFs.Read(headerBytes, 0, headerBytes.Length);
                string headerString = ASCIIEncoding.ASCII.GetString(headerBytes);

                // 開始キーの取得
                string extStartKey = headerString.Substring(0, startKey.Length);

                // バージョン文字列の取得
                string versionString = headerString.Substring(startKey.Length, _versionDigit.Length * 4);

                // パーティションサイズの取得(2つ目のバックアップファイル)
                string sizeString = headerString.Substring(startKey.Length + _versionDigit.Length * 4, _sizeDigitV170.Length);

                // パーティションサイズの取得(既存のバックアップファイル)
                string sizeString2 = headerString.Substring(startKey.Length + _versionDigit.Length * 4 + _sizeDigitV170.Length, _sizeDigitV170.Length);

                // jointSize comes from the second size field (the first backup) and jointSize2
                // from the first size field (the second backup), matching the order JoinFile
                // writes them. A size beyond the Int32 range fails TryParse, and the file is then
                // not split.
                int jointSize = 0;
                int jointSize2 = 0;
                // 開始キーが無い場合終了
                if ((extStartKey == startKey) && 
                    (int.TryParse(sizeString2, out jointSize) == true) && 
                    (int.TryParse(sizeString, out jointSize2) == true) && 
                    ((headerSize + jointSize + jointSize2) < bakFs.Length))
                {
                    // DBファイル読み込み
                    int s = 0;

                    // 2つ目のファイルを書き込む
                    for (; s < jointSize2; s++)
                    {
                        // The second backup comes first in the body, right after the header, so it
                        // is copied first.
                        int b = bakFs.ReadByte();
                        outBakFs2.WriteByte((byte)b);
                    }

                    // 既存のバックアップファイルを書き込む
                    s = 0;
                    for (; s < jointSize; s++)
                    {
                        int b = bakFs.ReadByte();
                        // The first backup's bytes follow the second's. The length check above
                        // guarantees both sections are complete before any byte is read.
                        outBakFs.WriteByte((byte)b);
                    }

                    // XMLファイル読み込み
                    while ((s = bakFs.ReadByte()) != -1)
                    {
                        // Whatever remains after both sections is the XML, read up to the end of
                        // the file.
                        outXmlFs.WriteByte((byte)s);
                    }

                    outBakFs.Close();
                    outBakFs2.Close();
                    outXmlFs.Close();
                    bakFs.Close();

                    outBakFs = null;
                    outBakFs2 = null;
                    outXmlFs = null;
                    bakFs = null;

                    // ファイル削除
                    File.Delete(backupPath);

                    // ファイル名の変更
                    File.Move(tempBakPath, backupPath);

                    // ファイル削除(2つ目のバックアップファイル)
                    File.Delete(backupPath2);
                    
                    // ファイル名の変更(2つ目のバックアップファイル)
                    File.Move(tempBakPath2, backupPath2);

                    // Both backups have now been replaced by their extracted sections, and the XML
                    // temp path is returned for the caller to load.
                    fileName = tempXmlPath;
                }

            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.StartSplitV170() ★ex=" + ex.ToString());
            }
            finally
            {
                if (outBakFs != null)
                {
                    outBakFs.Dispose();
                }

                if (outBakFs2 != null)
                {
                    outBakFs2.Dispose();
                }

                if (outXmlFs != null)
                {
                    outXmlFs.Dispose();
                }

                if (bakFs != null)
                {
                    // As in StartSplit, the temp files are deleted only when the split did not
                    // complete, so a successful split keeps the XML temp file.
                    bakFs.Dispose();
                    // 分離しなかった場合は一時ファイルを残さない
                    File.Delete(tempBakPath);
                    File.Delete(tempBakPath2);
                    File.Delete(tempXmlPath);
                }
            }

            return fileName;
        }

        /// <summary>
        /// ファイル削除
        /// </summary>
        /// <param name="path">削除対象ファイルパス</param>
        /// <returns>
        /// true：削除成功 false：処理失敗
        /// </returns>
        public bool DeleteFile(string path)
        {
            // Returns true when the file was deleted or did not exist, and false only when the
            // delete throws.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.DeleteFile(path)");

            try
            {
                // ファイルが存在する場合
                if (File.Exists(path))
                {
                    // ファイル削除
                    File.Delete(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.DeleteFile(path) ★ex=" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Capability情報入れ替え処理
        /// </summary>
        /// <param name="path">再生成したCapability情報情報パス</param>
        /// <returns>
        /// true：入れ替え成功 false：処理失敗
        /// </returns>
        public bool ChangeCapabilityFile(string path)
        {
            // Loads a regenerated capability file into the staged dictionary, replacing whatever
            // was staged. It drops staged records of special names at version 9 or more, commits
            // the rest through Update, and deletes the file only if the commit succeeded. A path
            // that does not exist returns true and changes nothing.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.ChangeCapabilityFile(path)");

            try
            {
                // ファイルが存在する場合
                if (File.Exists(path))
                {
                    // 一時Capability情報を削除
                    _xmlInfoDictionaryTemp.Clear();

                    // Capability情報を読込
                    _xmlInfoDictionaryTemp = LoadFile(path);

                    // 重要Capabilityを再生成しないように対応
                    List<string> deleteList = new List<string>();

                    // キャパビリティ情報一時情報ループ
                    foreach (KeyValuePair<string, CapabilityInfoItem> kvp in _xmlInfoDictionaryTemp)
                    {
                        // 重要Capの場合
                        string acName;
                        float version;
                        // Unlike Update, this checks the version in the incoming key itself.
                        // Special names at version 9 or more are removed before the merge, so the
                        // regenerated file cannot replace them, while lower versions of those
                        // names still go through.
                        if (SplitKey(kvp.Key, out acName, out version) == true &&
                            CheckSpecialDispCatalogName(acName, version) == true)
                        {
                            // 削除リストに追加
                            deleteList.Add(kvp.Key);
                        }
                    }

                    // 削除リスト内キー
                    foreach (string key in deleteList)
                    {
                        // 一時Capability情報から削除
                        if (_xmlInfoDictionaryTemp.ContainsKey(key) == true)
                        {
                            // Removal happens in a second pass over a collected list, because the
                            // staged dictionary cannot be changed while the loop above enumerates
                            // it.
                            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.ChangeCapabilityFile(path) Delete Capability = " + key);
                            _xmlInfoDictionaryTemp.Remove(key);
                        }
                    }

                    // Capability情報を更新（失敗した場合はファイルを残す）
                    if (Update() == false)
                    {
                        // On failure the file at path is kept, so a later call can try the same
                        // file again.
                        return false;
                    }

                    // ファイル削除
                    File.Delete(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.ChangeCapabilityFile() ★ex=" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// SQLServerのバージョン取得
        /// </summary>
        /// <return>
        /// SQLServerのバージョン
        /// </return>
        private string[] GetSqlServerVersion()
        {
            // Asks the connected server for its product version and splits it at dots. Each part
            // is padded to five digits: "15.0.2000.5" gives "00015", "00000", "02000", "00005". A
            // version with fewer than four parts leaves the remaining entries null.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.GetSqlServerVersion()");

            // 値返却用
            string[] result = new string[SQLSERVER_VERSION_NUM];

            DBConnection dbConnect = null;

            // Sqlコマンド情報
            SqlCommand sqlCommand = null;

            // Sqlデータ取得情報
            SqlDataReader sqlDataReader = null;

            // 処理中の例外を補足
            try
            {
                //DBconectionクラスのインスタンスの生成
                dbConnect = new DBConnection();

                // DB接続
                dbConnect.SqlConnection();

                // SQLサーバ情報取得
                sqlCommand = new SqlCommand("SELECT SERVERPROPERTY('productversion')");

                // ExecQuery実行
                sqlDataReader = dbConnect.ExecQuery(sqlCommand);

                // データリーダのデータを取得
                sqlDataReader.Read();

                // SQLServerのバージョン存在確認
                if (sqlDataReader[0] != DBNull.Value)
                {
                    APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.GetSqlServerVersion()" + sqlDataReader[0].ToString());
                    // A non-numeric part makes Int32.Parse throw. The exception is logged, and the
                    // entries filled so far are returned.
                    string[] splDatabaseProductVersion = sqlDataReader[0].ToString().Split('.');
                    
                    for (int i = 0; i < SQLSERVER_VERSION_NUM; i++)
                    {
                        if (i < splDatabaseProductVersion.Length)
                        {
                            int tempInt = Int32.Parse(splDatabaseProductVersion[i]);
                            result[i] = tempInt.ToString(_sqlserverVersionDigit);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.GetSqlServerVersion() ★ex=" + ex.ToString());
            }
            finally
            {
                // DB接続クローズ
                if (dbConnect != null)
                {
                    // The connection is disconnected and disposed whenever it was created, whether
                    // or not the query succeeded.
                    dbConnect.Disconnect();
                    dbConnect.Dispose();
                }

                // DataReaderクローズ
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// SQLServerのバージョン取得(バックアップファイルから取得)
        /// </summary>
        /// <return>
        /// SQLServerのバージョン
        /// </return>
        private string[] GetSqlServerVersionBackup(string readString , ref string startKey)
        {
            // Reads the four SQL Server version fields that follow the size field in a V140
            // header. With a 16-character key they start at offset 16 + 20 + 10 = 46 and sit at
            // 46, 51, 56 and 61, ending at the 66-byte header size.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.GetSqlServerVersionBackup()");

            string[] result = new string[SQLSERVER_VERSION_NUM];

            // 処理中の例外を補足
            try
            {
                for (int i = 0; i < SQLSERVER_VERSION_NUM; i++)
                {
                    result[i] = readString.Substring(
                    startKey.Length + _versionDigit.Length * 4 + _sizeDigit.Length + _sqlserverVersionDigit.Length * i,
                    _sqlserverVersionDigit.Length);
                    APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.GetSqlServerVersionBackup() SQLServerVersion[" + i + "]=" + result[i]);
                    // The parse is only a check that the field is numeric; the result keeps the
                    // zero-padded text.
                    int tempInt = Int32.Parse(result[i]);
                }
            }
            catch (Exception ex)
            {
                APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.GetSqlServerVersionBackup() ★バックアップファイルにSQLServerVersion無し");
                // Any failure returns null and blanks startKey through the ref parameter.
                // StartSplit's key comparison then fails, and the V140 layout is not split.
                result = null;
                startKey = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// バージョン重複機種削除確認
        /// </summary>
        private void CheckDuplication()
        {
            // Rebuilds the committed dictionary with only the highest version of each name. With a
            // name at 1.0, 2.0 and 1.5 in that order, 1.0 is added, replaced by 2.0, and 1.5 is
            // refused.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.CheckDuplication()");

            // 作成後のディクショナリ
            Dictionary<string, CapabilityInfoItem> tempDictionary
                = new Dictionary<string, CapabilityInfoItem>();

            // KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>
            foreach (KeyValuePair<string, CapabilityInfoItem> kvp in _xmlInfoDictionary)
            {
                string acName;
                float version;
                // Records whose key SplitKey rejects are never copied into the new dictionary, so
                // they vanish from the committed set.
                if (SplitKey(kvp.Key, out acName, out version) == true)
                {
                    // 機種名がDictionaryTempに含まれているかどうか
                    bool addFlg = true;

                    // KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>
                    foreach (KeyValuePair<string, CapabilityInfoItem> kvpTemp in tempDictionary)
                    {
                        string acNameTemp;
                        float versionTemp;
                        if (SplitKey(kvpTemp.Key, out acNameTemp, out versionTemp) == true)
                        {
                            // 機種名が一致する場合
                            if (acName == acNameTemp)
                            {
                                // バージョンを比較し、大きいバージョンの機種名と情報を残す
                                if (version > versionTemp)
                                {
                                    // 小バージョンの方を削除
                                    tempDictionary.Remove(kvpTemp.Key);

                                    // The record being removed is the one already in
                                    // tempDictionary. Breaking right away keeps the foreach from
                                    // going on over the changed dictionary.
                                    APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.CheckDuplication()　kvp.key=" + kvp.Key
                                        + " バージョンがTEMPより新しいのでTEMPを削除");
                                    break;
                                }
                                else
                                {
                                    // ADDしない
                                    addFlg = false;
                                    APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.CheckDuplication() kvp.key=" + kvp.Key
                                        + " バージョンがTEMPより古いのでTEMPに追加しない");
                                    break;
                                }
                            }
                        }
                    }

                    // A record is added when no record of that name was found, or when it has just
                    // replaced a lower version.
                    if (addFlg)
                    {
                        // 辞書に追加
                        tempDictionary.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            // 辞書をコピー
            _xmlInfoDictionary = tempDictionary;
        }

        /// <summary>
        /// 重要Cap判定
        /// </summary>
        /// <param name="dispCatalogName">ディスプレイカタログ名</param>
        /// <returns>true:重要cap false:重要cap以外</returns>
        public bool CheckSpecialDispCatalogName(string dispCatalogName)
        {
            // A name is special when it contains one of these substrings anywhere, so longer names
            // that include one also count. Its committed version must also be 9 or more.
            // GetXmlVersion returns -1 for names with no committed record, so those are never
            // special here.
            if (dispCatalogName.Contains("SF539")
                || dispCatalogName.Contains("SF538")
                || dispCatalogName.Contains("SF549")
                || dispCatalogName.Contains("SF548")
                || dispCatalogName.Contains("SFV481")
                || dispCatalogName.Contains("SFN480")
                || dispCatalogName.Contains("SC385")
                || dispCatalogName.Contains("SP305")
                )
            {
                if (GetXmlVersion(dispCatalogName) >= 9f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 重要Cap判定
        /// </summary>
        /// <param name="dispCatalogName">ディスプレイカタログ名</param>
        /// <param name="xmlVersion">XMLファイルバージョン</param>
        /// <returns>true:重要cap false:重要cap以外</returns>
        public bool CheckSpecialDispCatalogName(string dispCatalogName, float xmlVersion)
        {
            // Same substring list, but the version is supplied by the caller. Update passes the
            // committed version, and ChangeCapabilityFile passes the version in the incoming key.
            if (dispCatalogName.Contains("SF539")
                || dispCatalogName.Contains("SF538")
                || dispCatalogName.Contains("SF549")
                || dispCatalogName.Contains("SF548")
                || dispCatalogName.Contains("SFV481")
                || dispCatalogName.Contains("SFN480")
                || dispCatalogName.Contains("SC385")
                || dispCatalogName.Contains("SP305")
                )
            {
                if (xmlVersion >= 9f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// XMLバージョン取得
        /// </summary>
        /// <param name="dispCatalogName">ディスプレイカタログ名</param>
        /// <returns>XMLバージョン</returns>
        public float GetXmlVersion(string dispCatalogName)
        {
            // Returns the version of the first committed record whose name equals dispCatalogName
            // exactly. It returns -1 when there is no such record or its key cannot be parsed; a
            // record stored without a version returns 0.
            APLog.Print("FW", APLog.LogLevel.Debug, "CapabilityInfoManager.Add()");

            // KeyValuePair<string:バージョン付ACス機種名, CapabilityInfoItem>
            foreach (KeyValuePair<string, CapabilityInfoItem> kvp in _xmlInfoDictionary)
            {
                string acName;
                float version;
                if (SplitKey(kvp.Key, out acName, out version) == true &&
                    acName == dispCatalogName)
                {
                    // XMLバージョンを返す
                    return version;
                }
            }

            return -1;
        }

        /// <summary>
        /// Lists each committed name with the version text from its key, which is the version as
        /// MakeKey trimmed it, not the original string. "1.00" stands in when the key has no
        /// version part.
        /// </summary>
        public Dictionary<string,string> GetCapability()
        {
            Dictionary< string, string>capas = new Dictionary<string,string>();
            //リストに機種名を追加
            foreach (KeyValuePair<string, CapabilityInfoItem> kvp in _xmlInfoDictionary)
            {
                string catalogName = kvp.Key;
                string version = "1.00";
                // 区切り文字
                string[] separator = { _delimiter };
                // A key stored with an empty version splits into one part. The name is then
                // recovered by removing the separator from the whole key.
                string[] split = kvp.Key.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length > 1)
                {
                    catalogName = split[0];
                    version = split[1];
                }else if (catalogName.Contains(_delimiter))
                {
                    catalogName = catalogName.Replace(_delimiter, "");
                }
                

                // If two keys give the same name, the first one enumerated supplies the version.
                if (!capas.ContainsKey(catalogName))
                {
                    capas.Add(catalogName, version);
                }
               
            }
            return capas;
        }

    }
}
