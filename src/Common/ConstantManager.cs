/*
 * Loads named configuration values from an XML file into one process-wide instance, then overrides
 * or fills in several limit entries and serves every entry through typed getters that throw
 * ArgumentException when a key is missing or its text cannot be parsed. The same instance reads a
 * camera-title CSV into a lookup by equipment URL and channel. It also records this machine's OS
 * version and physical memory size so that stored values can be compared against them. Image-path
 * helpers join the assembly folder, the IconBmpDir constant and a file key chosen per case.
 * Callers set the static edition, lineup, destination and option list: Edition before OptionList,
 * and OptionList before ChangeMaxAlarmLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using static Lorvolin.Bus.Asx.FW.Common.LicenceKeyManage;

namespace Lorvolin.Bus.Asx.FW.Common
{
    #region ConstantManagerクラス
    
    /// <summary>
    /// Singleton: the constructor is private, so all lookups go through Instance, and the XML is
    /// read once per process unless Load is called again.
    /// </summary>
    public class ConstantManager
    {
        /// <summary>
        /// One parsed CSV row's two title columns, stored per channel inside _cameraTitleList and
        /// read back by GetCameraTitle with index 1 or 2.
        /// </summary>
        private struct CameraTitleInfo
        {
            public string title1;
            public string title2;
        }
        
        /// <summary>
        /// Enum members carry explicit integer values, so casts from stored integers map directly,
        /// and 0 means not set.
        /// </summary>
        public enum DestinationType
        {
            None = 0,
            Japan = 1,
            Foreign = 2
        }

        public enum EditionType
        {
            None = 0,
            Demo = 1,
            ProductDemo = 2,
            Product = 3,
            ProductASR500Demo = 4,
            ProductASR500 = 5,
            ProductLiteDemo = 6,
            ProductLite = 7,
            ProductCAL = 8
        }

        /// <summary>
        /// The numbers match the string constants below: ASM30 is 290 and ASM300 is 300, the same
        /// as LINEUP_ASM30_VALUE and LINEUP_ASM300_VALUE.
        /// </summary>
        public enum LineupValue
        {
            None = 0,
            ASM30 = 290,
            ASM300 = 300
        }

        public enum ReportingSubset
        {
            Off = 0,
            On = 1
        }

        /// <summary>
        /// Lineup codes kept as strings, paired with display names where one exists; only the ASM30
        /// and ASM300 codes also appear in LineupValue.
        /// </summary>
        public const string LINEUP_ASM20_VALUE = "190";
        public const string LINEUP_ASM20_STRING = "ASM20";
        public const string LINEUP_ASM200_VALUE = "200";
        public const string LINEUP_ASM200_STRING = "ASM200";
        public const string LINEUP_ASM300LITE_VALUE = "280";
        public const string LINEUP_ASM300LITE_STRING = "ASM300Lite";
        public const string LINEUP_ASM30_VALUE = "290";
        public const string LINEUP_ASM30_STRING = "ASM30";
        public const string LINEUP_ASM300_VALUE = "300";
        public const string LINEUP_ASM300_STRING = "ASM300";
        public const string LINEUP_ASM100_L1_VALUE = "1";
        public const string LINEUP_ASM100_L2_VALUE = "2";
        public const string LINEUP_ASM100_L3_VALUE = "3";
        public const string LINEUP_ASM100_L4_VALUE = "4";
        public const string LINEUP_ASM100_E1_VALUE = "10";
        public const string LINEUP_ASM100_E2_VALUE = "20";

        public const string LINEUP_ASM10_E101_VALUE = "110";
        public const string LINEUP_ASM10_L103_VALUE = "103";        
        public const string LINEUP_ASM10_L103A_VALUE = "1031";

        
        //重連設定上限用定数key
        private const string MaxSequenceKey = "MaxSequence";
        //アンインストール時ログファイル削除条件（上限値用定数key)
        private const string MaxAlarmLogKey = "MaxAlarmLog";
        //アンインストール時ログファイル削除条件（下限値用定数key)
        private const string AfterDelAlarmLogKey = "AfterDelAlarmLog";

        //最大/下限強制アンインストール実行時用定数
        private const string maxSequenceNormalString = "10";
        /// <summary>
        /// Defaults written by ChangeMaxAlarmLog when reporting is off; they are stored as strings
        /// because _constants holds only text.
        /// </summary>
        private const string maxAlarmLog = "30300";
        private const string afterDelAlarmLog = "30000";
        //Reporting機能有効時
        private const string maxSequenceReportingString = "20";
        /// <summary>
        /// Reporting-on counterparts, each exactly double the normal value (30300 becomes 60600,
        /// 30000 becomes 60000).
        /// </summary>
        private const string maxAlarmLogReporting = "60600";
        private const string afterDelAlarmLogReporting = "60000";

        /// <summary>
        /// Document most recently read by Load; parsing walks a clone of it, not the document
        /// itself.
        /// </summary>
        private XmlDocument _reader;
        /// <summary>
        /// Key to value text, built from constants.xml by Load and then changed by the forced,
        /// range-checked and default entries in Load and by ChangeMaxAlarmLog.
        /// </summary>
        private Dictionary<string, string> _constants;
        /// <summary>
        /// Created lazily under _syncRoot by Instance; it stays null if the constructor throws, so
        /// the next access tries again.
        /// </summary>
        private static ConstantManager _constantManager;
        private ulong _totalVisibleMemorySize;
        /// <summary>
        /// Major, minor and build parts of the running OS; all zero until GetOSVersion finds a
        /// three-part version string.
        /// </summary>
        private int[] _osVersion = new int[3];

        private static object _syncRoot = new object();
        /// <summary>
        /// Computed once during type initialization from the assembly location; XmlPathName can
        /// replace it, but only Load calls made afterwards, including the first Instance access,
        /// read the new path.
        /// </summary>
        private static string _fileName = String.Format("{0}\\constants.xml", GetApplicationXmlPath());
        /// <summary>
        /// Edition, lineup, option list and destination are static and are not read from the XML;
        /// they keep None or empty values until callers assign them.
        /// </summary>
        private static EditionType _editionType = EditionType.None;
        private static LineupValue _lineup = LineupValue.None;
        private static List<OptionFunction> _optionList = new List<OptionFunction>();
        private static DestinationType _destination = DestinationType.None;
        /// <summary>
        /// Path of the camera-title CSV, fixed at type initialization and read only by Load.
        /// </summary>
        private static String _cameraTitleFileName = String.Format("{0}\\CameraTitle.csv", GetCameraTitlePath());


        #region プロパティ定義
        /// <summary>
        /// Setting this after Instance has been created does not reload anything; a later explicit
        /// Load picks up the new path.
        /// </summary>
        public static string XmlPathName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        public static ConstantManager.LineupValue Lineup
        {
            get { return _lineup; }
            set { _lineup = value; }
        }

        public static ConstantManager.EditionType Edition
        {
            get { return _editionType; }
            set { _editionType = value; }
        }

        /// <summary>
        /// The setter keeps the list object it is given, so the additions below also appear in the
        /// caller's list. Passing null throws on the first Contains.
        /// </summary>
        public static List<OptionFunction> OptionList
        {
            get { return _optionList; }
            set
            {
                _optionList = value;
                // FishEye is always added if it is absent, whatever the edition.
                if (_optionList.Contains(OptionFunction.FishEye) == false)
                {
                    _optionList.Add(OptionFunction.FishEye);
                }

                // マルチモニタ対応 
                // Liteの場合は禁止
                if (_optionList.Contains(OptionFunction.MapMultiMonitor) == false
                    && _editionType != EditionType.ProductLite
                    && _editionType != EditionType.ProductLiteDemo)
                {
                    // Added only when Edition is neither ProductLite nor ProductLiteDemo, as it
                    // stands when this setter runs, so Edition has to be assigned before
                    // OptionList for the exclusion to apply.
                    _optionList.Add(OptionFunction.MapMultiMonitor);
                }
                
            }
        }

        public static ConstantManager.DestinationType Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }
        #endregion
        
        #region コンストラクタ
        /// <summary>
        /// Order matters only in that any exception from Load, the WMI query or the memory query
        /// escapes Instance, and the singleton is then left unset.
        /// </summary>
        private ConstantManager()
        {
            Load();

            GetOSVersion();

            GetTotalVisibleMemorySize();
        }
        #endregion

        #region シングルトンプロパティ定義
        /// <summary>
        /// Double-checked locking: the outer null test avoids the lock on later reads, and the
        /// inner test stops a second thread that was waiting on the lock from building another
        /// instance.
        /// </summary>
        public static ConstantManager Instance
        {
            get
            {
                if (_constantManager == null)
                {
                    lock (_syncRoot)
                    {
                        if (_constantManager == null)
                            _constantManager = new ConstantManager();
                    }
                }

                return _constantManager;
            }
        }
        #endregion 

        /// <summary>
        /// Rebuilds _constants from scratch on every call, while _cameraTitleList is only added to,
        /// so on a reload existing camera titles win over changed CSV rows.
        /// </summary>
        public void Load()
        {
            // 全てのキーを新しいキーとして読み込む
            _constants = new Dictionary<string, string>();

            _reader = new XmlDocument();
            // XmlDocument.Load throws if the file is missing or is not well-formed XML; nothing
            // here catches it, so it reaches the caller, or Instance during construction.
            _reader.Load(_fileName);

            // Every element named "constant" anywhere in the document is taken, whatever its
            // parent. An absent name or value attribute gives an empty string.
            XmlNodeList nodelist = ((XmlDocument)_reader.Clone()).GetElementsByTagName("constant");
            for (int i = 0; i < nodelist.Count; i++)
            {
                XmlElement element = (XmlElement)nodelist.Item(i);
                string key = element.GetAttribute("name");
                string value = element.GetAttribute("value");

                // Dictionary.Add throws ArgumentException on a repeated name, so a key may appear
                // only once in constants.xml.
                _constants.Add(key, value);
            }

            //Recorder設定上限台数    
            int maxRecorder = 100;
            //1Recorder配下の単独Encoder設定上限台数
            int maxIndependenceEncoder = 64;
            //1Recorder配下の単独Camera設定上限台数
            int maxIndependenceCamera = 256;
            //1Recorder配下の単独NetworkMic設定上限台数
            int maxIndependenceNetworkMic = 256;
            //1Recorder配下の単独Decoder設定上限台数
            int maxIndependenceDecoder = 10;
            //設定可能なカメラグループ上限台数
            int maxCameraGroup = 2000;
            //顔検索サーバ設定台数
            int maxFaceServer = 10;
            //連動条件設定数
            int maxAlarmLinkage = 512;
            //外部機器連動条件設定数
            int maxExDeviceLinkage = 65535;
            //アーカイブ／ブックマークカテゴリ設定数
            int maxCategory = 10;
            //POS1Recorder配下の設定上限台数
            int maxPOS = 1;

            //Recorder設定上限台数
            string maxRecorderStr = maxRecorder.ToString();
            // MaxRecorder, MaxIndependenceEncoder, MaxIndependenceCamera,
            // MaxIndependenceNetworkMic and MaxPOS are always set to the hard-coded values here,
            // whatever the XML says.
            if (_constants.ContainsKey("MaxRecorder") == true)
            {
                _constants["MaxRecorder"] = maxRecorderStr;
            }
            else
            {
                _constants.Add("MaxRecorder", maxRecorderStr);
            }
            //1Recorder配下の単独Encoder設定上限台数
            string maxIndependenceEncoderStr = maxIndependenceEncoder.ToString();
            if (_constants.ContainsKey("MaxIndependenceEncoder") == true)
            {
                _constants["MaxIndependenceEncoder"] = maxIndependenceEncoderStr;
            }
            else
            {
                _constants.Add("MaxIndependenceEncoder", maxIndependenceEncoderStr);
            }
            //1Recorder配下の単独Camera設定上限台数
            string maxIndependenceCameraStr = maxIndependenceCamera.ToString();
            if (_constants.ContainsKey("MaxIndependenceCamera") == true)
            {
                _constants["MaxIndependenceCamera"] = maxIndependenceCameraStr;
            }
            else
            {
                _constants.Add("MaxIndependenceCamera", maxIndependenceCameraStr);
            }
            //1Recorder配下の単独NetworkMic設定上限台数
            string maxIndependenceNetworkMicStr = maxIndependenceNetworkMic.ToString();
            if (_constants.ContainsKey("MaxIndependenceNetworkMic") == true)
            {
                _constants["MaxIndependenceNetworkMic"] = maxIndependenceNetworkMicStr;
            }
            else
            {
                _constants.Add("MaxIndependenceNetworkMic", maxIndependenceNetworkMicStr);
            }
            //1Recorder配下の単独Decoder設定上限台数
            if (_constants.ContainsKey("MaxIndependenceDecoder") == true)
            {
                int value;
                // MaxIndependenceDecoder is the one limit that is range-checked: a file value of
                // "50" is kept, while "0", "101" or "abc" are replaced by "10", and a missing key
                // is added as "10".
                if (Int32.TryParse(_constants["MaxIndependenceDecoder"], out value) == true)
                {
                    if (value < 1 || value > 100)
                    {
                        _constants["MaxIndependenceDecoder"] = maxIndependenceDecoder.ToString();
                    }
                }
                else
                {
                    _constants["MaxIndependenceDecoder"] = maxIndependenceDecoder.ToString();
                }
            }
            else
            {
                _constants.Add("MaxIndependenceDecoder", maxIndependenceDecoder.ToString());
            }
            //設定可能なカメラグループ上限台数
            //グループ機能有効時
            string groupFlg;
            // GroupSearch is read as raw text, so only the exact string "1" sets MaxCameraGroup to
            // 2000; otherwise the file's MaxCameraGroup, or its absence, is left unchanged.
            _constants.TryGetValue("GroupSearch", out groupFlg);
            if (groupFlg == "1")
            {
                _constants["MaxCameraGroup"] = maxCameraGroup.ToString();
            }

            //顔検索サーバ設定台数
            string maxFaceServerStr = maxFaceServer.ToString();
            // MaxFaceServer, MaxAlarmLinkage, MaxExDeviceLinkage and MaxCategory get a default
            // only when missing, so a value in the XML takes priority.
            if (_constants.ContainsKey("MaxFaceServer") == false)
            {
                _constants.Add("MaxFaceServer", maxFaceServerStr);
            }

            //連動条件設定数
            string maxAlarmLinkageStr = maxAlarmLinkage.ToString();
            if (_constants.ContainsKey("MaxAlarmLinkage") == false)
            {
                _constants.Add("MaxAlarmLinkage", maxAlarmLinkageStr);
            }

            //外部機器連動条件設定数
            string maxExDeviceLinkageStr = maxExDeviceLinkage.ToString();
            if (_constants.ContainsKey("MaxExDeviceLinkage") == false)
            {
                _constants.Add("MaxExDeviceLinkage", maxExDeviceLinkageStr);
            }

            //アーカイブ／ブックマークカテゴリ設定数
            string maxCategoryStr = maxCategory.ToString();
            if (_constants.ContainsKey("MaxCategory") == false)
            {
                _constants.Add("MaxCategory", maxCategoryStr);
            }

            //POS1Recorder配下の設定上限台数
            string maxPOSStr = maxPOS.ToString();
            if (_constants.ContainsKey("MaxPOS") == true)
            {
                _constants["MaxPOS"] = maxPOSStr;
            }
            else
            {
                _constants.Add("MaxPOS", maxPOSStr);
            }

            // キャメラタイトル情報を取得
            // 一時領域
            string cameraEquipmentUrl = "";
            int cameraCh = 0;
            string cameraTitle1 = "";
            string cameraTitle2 = "";
            // The try block is closed by an empty catch, so a missing or unreadable CSV, or any
            // error while reading it, leaves camera titles empty or partly filled and Load still
            // completes.
            try
            {
                using (StreamReader rd = new StreamReader(_cameraTitleFileName) )
                {
                    while (rd.EndOfStream == false)
                    {
                        string[] values = rd.ReadLine().Split(',');
                        // A row is used only if it splits into exactly four comma-separated fields
                        // and the second field parses as an integer; any other row is skipped. The
                        // columns are URL, channel, title 1 and title 2.
                        if (values.Length == 4 && Int32.TryParse(values[1], out cameraCh))
                        {
                            cameraEquipmentUrl = values[0];
                            // Channel 0 is stored as channel 1, so a row "url,0,A,B" is later
                            // found by GetCameraTitle("url", 1, 1), and a lookup with channel 0
                            // returns an empty string.
                            if (cameraCh == 0)
                            {
                                //1始まりとする
                                cameraCh = 1;
                            }
                            cameraTitle1 = values[2];
                            cameraTitle2 = values[3];

                            // 未設定の場合は初期生成
                            if (_cameraTitleList.ContainsKey(cameraEquipmentUrl) == false)
                            {
                                // _cameraTitleList is initialized with its declaration, and field
                                // initializers run before the constructor body, so it already
                                // exists when the constructor calls Load.
                                Dictionary<int, CameraTitleInfo> details = new Dictionary<int, CameraTitleInfo>();
                                _cameraTitleList.Add(cameraEquipmentUrl, details);
                            }

                            // If two rows share a URL and a channel, the first one read is kept
                            // and later ones are ignored; rows with channel 0 and 1 for the same
                            // URL also collide this way.
                            if (_cameraTitleList[cameraEquipmentUrl].ContainsKey(cameraCh) == false)
                            {
                                CameraTitleInfo info;
                                info.title1 = cameraTitle1;
                                info.title2 = cameraTitle2;
                                _cameraTitleList[cameraEquipmentUrl].Add(cameraCh, info);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only reports presence; the stored value may still be empty or fail to parse in the typed
        /// getters.
        /// </summary>
        public bool CheckKey(string key)
        {
            return _constants.ContainsKey(key);
        }

        /// <summary>
        /// Every typed getter goes through this method, so a missing key always surfaces as
        /// ArgumentException with the key name in the message.
        /// </summary>
        public string GetAsString(string key)
        {
            //値初期化
            string value = string.Empty;
            if (_constants.ContainsKey(key))
                value = _constants[key];
            else
                throw new ArgumentException("キー名:" + key + "は定数定義xmlに存在しない");

            return value;
        }

        /// <summary>
        /// Int32.TryParse without a format provider follows the current culture; an empty or
        /// out-of-range value, such as one above 2147483647, throws ArgumentException rather than
        /// returning 0.
        /// </summary>
        public int GetAsInt(string key)
        {
            string constant = GetAsString(key);
            int value;

            if ( Int32.TryParse(constant, out value) == false )
                throw new ArgumentException("キー名:" + key + " 値:" + constant + "はint型へ変換できない");

            return value;
        }

        /// <summary>
        /// Parsed with the current culture, so the same stored text may be read differently on
        /// machines with other regional settings.
        /// </summary>
        public DateTime GetAsDateTime(string key)
        {
            string constant = GetAsString(key);
            DateTime value;

            if ( DateTime.TryParse(constant, out value) == false )
                throw new ArgumentException("キー名:" + key + " 値:" + constant + "はDateTime型へ変換できない");

            return value;

        }

        /// <summary>
        /// The value must be in TimeSpan text form, for example "00:05:00" for five minutes; a
        /// plain number such as "5" is read as five days.
        /// </summary>
        public TimeSpan GetAsTimeSpan(string key)
        {
            string constant = GetAsString(key);
            TimeSpan value;

            if (TimeSpan.TryParse(constant, out value) == false)
                throw new ArgumentException("キー名:" + key + " 値:" + constant + "はTimeSpan型へ変換できない");

            return value;
        }

        /// <summary>
        /// float.TryParse without a provider also follows the current culture's decimal separator,
        /// so "1.5" may fail where a comma is expected.
        /// </summary>
        public float GetAsFloat(string key)
        {
            string constant = GetAsString(key);
            float value;

            if ( float.TryParse(constant, out value) == false )
                throw new ArgumentException("キー名:" + key + " 値:" + constant + "はfloat型へ変換できない");

            return value;
        }
        
        /// <summary>
        /// state 0 selects the normal icon key, 1 the alarm key and 2 the shared ErrorIcon;
        /// pantilttype chooses which pair of keys is used. Each path is GetAssemblyPath() +
        /// IconBmpDir + file, joined with no separator added in between.
        /// </summary>
        public string GetFileNameOfCameraIconOnMapNew(int pantilttype, int state)
        {
            if (0 > state || state > 2)
            {
                throw new ArgumentException("state不正:" + state);
            }

            // Allowed pantilttype values are 1 through 20 plus 24, 25, 30, 31, 200 and 201;
            // anything else throws, even when state is 2.
            if (1 > pantilttype || pantilttype > 20)
            {
                if (   pantilttype != 200 
                    && pantilttype != 201 
                    && pantilttype != 24 
                    && pantilttype != 25 
                    && pantilttype != 30 
                    && pantilttype != 31)
                {
                    throw new ArgumentException("pantilttype不正:" + pantilttype);
                }
            }

            // Error state is tested before the type branches, so every valid type shares one error
            // image.
            if (state == 2)
            {
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString("ErrorIcon");
            }

            // The fallback pair; valid types without their own branch (1, 3, 7 and 14 to 16) use
            // it, as does type 1.
            string[] normalCamera = { "domecam01IconNormal", "domecam01IconAlarm" };
            if (pantilttype == 9)
            {
                string[] domecamIcon02 = { "domecam02IconNormal", "domecam02IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon02[state]);
            }
            else if (pantilttype == 10)
            {
                string[] domecamIcon03 = { "domecam03IconNormal", "domecam03IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon03[state]);
            }
            else if (pantilttype == 11)
            {
                string[] domecamIcon04 = { "domecam04IconNormal", "domecam04IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon04[state]);
            }
            else if (pantilttype == 6)
            {
                string[] domecamIcon05 = { "domecam05IconNormal", "domecam05IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon05[state]);
            }
            else if (pantilttype == 8)
            {
                string[] domecamIcon06 = { "domecam06IconNormal", "domecam06IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon06[state]);
            }
            else if (pantilttype == 13)
            {
                string[] domecamIcon07 = { "domecam07IconNormal", "domecam07IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon07[state]);
            }
            else if (pantilttype == 12)
            {
                string[] domecamIcon08 = { "domecam08IconNormal", "domecam08IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon08[state]);
            }
            else if (pantilttype == 17)
            {
                string[] domecamIcon09 = { "domecam09IconNormal", "domecam09IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon09[state]);
            }
            else if (pantilttype == 18)
            {
                string[] domecamIcon10 = { "domecam10IconNormal", "domecam10IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon10[state]);
            }
            else if (pantilttype == 24)
            {
                string[] domecamIcon11 = { "domecam11IconNormal", "domecam11IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon11[state]);
            }
            else if (pantilttype == 30)
            {
                string[] domecamIcon12 = { "domecam12FixIconNormal", "domecam12FixIconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon12[state]);
            }
            else if (pantilttype == 31)
            {
                string[] domecamIcon12 = { "domecam12PtzIconNormal", "domecam12PtzIconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(domecamIcon12[state]);
            }
            else if (pantilttype == 2)
            {
                string[] boxCam01 = { "boxcam01IconNormal", "boxcam01IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(boxCam01[state]);
            }
            else if (pantilttype == 4)
            {
                string[] boxCam02 = { "boxcam02IconNormal", "boxcam02IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(boxCam02[state]);
            }
            else if (pantilttype == 5)
            {
                string[] boxCam03 = { "boxcam03IconNormal", "boxcam03IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(boxCam03[state]);
            }
            else if (pantilttype == 19)
            {
                string[] boxCam04 = { "boxcam04IconNormal", "boxcam04IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(boxCam04[state]);
            }
            else if (pantilttype == 20)
            {
                string[] fisheyeCam01 = { "fisheyecam01IconNormal", "fisheyecam01IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(fisheyeCam01[state]);
            }
            else if (pantilttype == 25)
            {
                string[] aeroptzcamIcon = { "aeroptzcamIconNormal", "aeroptzcamIconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(aeroptzcamIcon[state]);
            }
            else if (pantilttype == 200)
            {
                string[] fisheyeCam2 = { "fisheyecam02IconNormal", "fisheyecam02IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(fisheyeCam2[state]);
            }
            else if (pantilttype == 201)
            {
                string[] fisheyeCam3 = { "fisheyecam03IconNormal", "fisheyecam03IconAlarm" };
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(fisheyeCam3[state]);
            }
            else
            {
                // Example: pantilttype 3 with state 0 reaches this branch and resolves key
                // "domecam01IconNormal"; pantilttype 9 with state 1 instead resolves
                // "domecam02IconAlarm" above.
                return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString(normalCamera[state]);
            }
        }

        /// <summary>
        /// Same joining rule as the camera icons: assembly folder, then IconBmpDir, then the
        /// MapIcon value.
        /// </summary>
        public string GetFileNameOfMapIconOnMap()
        {
            return GetAssemblyPath() + GetAsString("IconBmpDir") + GetAsString("MapIcon");
        }

        /// <summary>
        /// type 1, 2 and 4 choose a demo or normal splash image; 3 and 5 always use the normal one.
        /// Values of 0 or below fall to the default case and return an empty string instead of
        /// throwing.
        /// </summary>
        public string GetFileNameOfMainFormSplash(int type)
        {
            string bufFile = "";
            string fileName = "";

            // Only the upper bound is checked, so negative or zero types do not throw.
            if (type > 5)
            {
                throw new ArgumentException("type不正:" + type);
            }

            switch (type)
            {
                case 1:
                    // The demo image is used when DemoLicenceLogoVisible is absent or equals 1;
                    // any other integer selects the normal image, and a non-integer value makes
                    // GetAsInt throw.
                    if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                    {
                        bufFile = GetAsString("MainFormSplashDemo");
                    }
                    else
                    {
                        bufFile = GetAsString("MainFormSplash");
                    }
                    break;
                case 2:
                    if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                    {
                        bufFile = GetAsString("MainFormSplashDemoOption");
                    }
                    else
                    {
                        bufFile = GetAsString("MainFormSplash");
                    }
                    break;
                case 3:
                    bufFile = GetAsString("MainFormSplash");
                    break;
                case 4:
                    if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                    {
                        bufFile = GetAsString("MainFormASR500SplashDemoOption");
                    }
                    else
                    {
                        bufFile = GetAsString("MainFormASR500Splash");
                    }
                    break;
                case 5:
                    bufFile = GetAsString("MainFormASR500Splash");
                    break;
                default:
                    bufFile = "";
                    break;
            }

            // An empty key value in the XML also gives an empty result here, not a bare folder
            // path.
            if (bufFile == "")
            {
                fileName = "";
            }
            else
            {
                fileName = GetAssemblyPath() + GetAsString("IconBmpDir") + bufFile;
            }

            return fileName;
        }

        /// <summary>
        /// Same type rules and DemoLicenceLogoVisible check as the splash method; logo equal to 1
        /// picks the Logo variants, and every other logo value picks the plain titles.
        /// </summary>
        public string GetFileNameOfMainFormTitle(int type, int logo)
        {
            string bufFile = "";
            string fileName = "";

            if (type > 5)
            {
                throw new ArgumentException("type不正:" + type);
            }

            //ロゴあり
            if (logo == 1)
            {
                // Logo branch: key names end in "Logo", for example type 2 with the demo image
                // visible resolves "MainFormTitleDemoOptionLogo".
                switch (type)
                {
                    case 1:
                        if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                        {
                            bufFile = GetAsString("MainFormTitleDemoLogo");
                        }
                        else
                        {
                            bufFile = GetAsString("MainFormTitleLogo");
                        }
                        break;
                    case 2:
                        if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                        {
                            bufFile = GetAsString("MainFormTitleDemoOptionLogo");
                        }
                        else
                        {
                            bufFile = GetAsString("MainFormTitleLogo");
                        }
                        break;
                    case 3:
                        bufFile = GetAsString("MainFormTitleLogo");
                        break;
                    case 4:
                        if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                        {
                            bufFile = GetAsString("MainFormASR500TitleDemoOptionLogo");
                        }
                        else
                        {
                            bufFile = GetAsString("MainFormASR500TitleLogo");
                        }
                        break;
                    case 5:
                        bufFile = GetAsString("MainFormASR500TitleLogo");
                        break;
                    default:
                        bufFile = "";
                        break;
                }
            }
            else
            {
                // Non-logo branch: the same five cases with key names that lack the "Logo" suffix.
                switch (type)
                {
                    case 1:
                        if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                        {
                            bufFile = GetAsString("MainFormTitleDemo");
                        }
                        else
                        {
                            bufFile = GetAsString("MainFormTitle");
                        }
                        break;
                    case 2:
                        if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                        {
                            bufFile = GetAsString("MainFormTitleDemoOption");
                        }
                        else
                        {
                            bufFile = GetAsString("MainFormTitle");
                        }
                        break;
                    case 3:
                        bufFile = GetAsString("MainFormTitle");
                        break;
                    case 4:
                        if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                        {
                            bufFile = GetAsString("MainFormASR500TitleDemoOption");
                        }
                        else
                        {
                            bufFile = GetAsString("MainFormASR500Title");
                        }
                        break;
                    case 5:
                        bufFile = GetAsString("MainFormASR500Title");
                        break;
                    default:
                        bufFile = "";
                        break;
                }
            }

            if (bufFile == "")
            {
                fileName = "";
            }
            else
            {
                fileName = GetAssemblyPath() + GetAsString("IconBmpDir") + bufFile;
            }

            return fileName;
        }

        /// <summary>
        /// Same type bounds and demo rule as the main-form methods, resolving SetupForm keys; types
        /// 3 and 5 never consult DemoLicenceLogoVisible.
        /// </summary>
        public string GetFileNameOfSetupFormTitle(int type)
        {
            string bufFile = "";
            string fileName = "";

            if (type > 5)
            {
                throw new ArgumentException("type不正:" + type);
            }

            switch (type)
            {
                case 1:
                    if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                    {
                        bufFile = GetAsString("SetupFormTitleDemo");
                    }
                    else
                    {
                        bufFile = GetAsString("SetupFormTitle");
                    }
                    break;
                case 2:
                    if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                    {
                        bufFile = GetAsString("SetupFormTitleDemoOption");
                    }
                    else
                    {
                        bufFile = GetAsString("SetupFormTitle");
                    }
                    break;
                case 3:
                    bufFile = GetAsString("SetupFormTitle");
                    break;
                case 4:
                    if (!CheckKey("DemoLicenceLogoVisible") || (Instance.GetAsInt("DemoLicenceLogoVisible") == 1))
                    {
                        bufFile = GetAsString("SetupFormASR500TitleDemoOption");
                    }
                    else
                    {
                        bufFile = GetAsString("SetupFormASR500Title");
                    }
                    break;
                case 5:
                    bufFile = GetAsString("SetupFormASR500Title");
                    break;
                default:
                    bufFile = "";
                    break;
            }
      
            if (bufFile == "")
            {
                fileName = "";
            }
            else
            {
                fileName = GetAssemblyPath() + GetAsString("IconBmpDir") + bufFile;
            }
            
            return fileName;
        }

        /// <summary>
        /// Only type 3 produces a file, with FMFormTitleLogo when logo is 1 and FMFormTitle
        /// otherwise. Types 1 and 5 share the default label, so they and every other value up to 5
        /// return an empty string.
        /// </summary>
        public string GetFileNameOfFMFormTitle(int type, int logo)
        {
            string bufFile = "";
            string fileName = "";

            if (type > 5)
            {
                throw new ArgumentException("type不正:" + type);
            }

            //ロゴあり
            if (logo == 1)
            {
                switch (type)
                {
                    case 3:
                        bufFile = GetAsString("FMFormTitleLogo");
                        break;
                    case 1:
                    case 5:
                    default:
                        bufFile = "";
                        break;
                }
            }
            else
            {
                switch (type)
                {
                    case 3:
                        bufFile = GetAsString("FMFormTitle");
                        break;
                    case 1:
                    case 5:
                    default:
                        bufFile = "";
                        break;
                }
            }

            if (bufFile == "")
            {
                fileName = "";
            }
            else
            {
                fileName = GetAssemblyPath() + GetAsString("IconBmpDir") + bufFile;
            }

            return fileName;
        }

        /// <summary>
        /// アンインストール時ログファイル削除条件をReporting機能の有無に応じて設定する
        /// </summary>
        public void ChangeMaxAlarmLog()
        {
            // Acts only when at least one of the two keys is missing; if constants.xml defines
            // both, they are kept as given.
            if (_constants.ContainsKey(MaxAlarmLogKey) == false || _constants.ContainsKey(AfterDelAlarmLogKey) == false)
            {
                // Both keys are removed first so that the pair is always replaced together;
                // removing a key that is absent does nothing.
                _constants.Remove(MaxAlarmLogKey);
                _constants.Remove(AfterDelAlarmLogKey);

                // Short-circuit evaluation means the Reporting constant is read only when neither
                // reporting option is in the list, and in that case a missing Reporting key throws
                // ArgumentException. With reporting, the pair becomes 60600 and 60000, otherwise
                // 30300 and 30000.
                if (_optionList.Contains(OptionFunction.Reporting) == true || _optionList.Contains(OptionFunction.Reporting2) == true || Instance.GetAsInt("Reporting") == 1)
                {
                    _constants.Add(MaxAlarmLogKey, maxAlarmLogReporting);
                    _constants.Add(AfterDelAlarmLogKey, afterDelAlarmLogReporting);
                }
                else
                {
                    _constants.Add(MaxAlarmLogKey, maxAlarmLog);
                    _constants.Add(AfterDelAlarmLogKey, afterDelAlarmLog);
                }

            }
        }
        
        #region 相対パス取得用

        // アセンブリがあるフォルダーを返す
        // パス例) PROGRAM FILES\LORVOLIN\ASX720
        public static string GetAssemblyPath()
        {
            // Location is the full path of this assembly's file, for example C:\App\Common.dll.
            string assemblyFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Cutting at the last separator drops the file name and leaves no trailing separator,
            // so C:\App\Common.dll gives C:\App; callers append "\\aplxml" and similar text to it.
            int yen = assemblyFilePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            return assemblyFilePath.Substring(0, yen);
        }

        /// <summary>
        /// アプリケーションXMLなのでアセンブリがあるフォルダーの下のフォルダを返す
        /// パス例) PROGRAM FILES\LORVOLIN\ASX720\aplxml
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationXmlPath()
        {
            return GetAssemblyPath() + "\\aplxml";
        }

        /// <summary>
        /// Sibling folder of aplxml under the assembly folder, built the same way.
        /// </summary>
        public static string GetUserXmlPath()
        {
            return GetAssemblyPath() + "\\usrxml";
        }

        /// <summary>
        /// Also directly under the assembly folder; nothing here checks whether the folder exists.
        /// </summary>
        public static string GetBackupPath()
        {
            return GetAssemblyPath() + "\\backup";
        }
        
        // キャメラタイトルCSVファイル取得
        public static string GetCameraTitlePath()
        {
            // Returns the same folder as GetApplicationXmlPath, so constants.xml and
            // CameraTitle.csv sit side by side.
            return GetAssemblyPath() + "\\aplxml";
        }

        // 引数情報よりキャメラタイトルを取得する
        public string GetCameraTitle(string equipmentUrl, int ch, int titleIdx)
        {
            // Returns an empty string for an unknown URL, an unknown channel (including 0, which
            // Load stored as 1), or a titleIdx other than 1 or 2. URL matching is exact and
            // case-sensitive.
            string title = "";
            if ( _cameraTitleList.ContainsKey(equipmentUrl) == true )
            {
                Dictionary<int, CameraTitleInfo> details = _cameraTitleList[equipmentUrl];
                if ( details.ContainsKey(ch) == true )
                {
                    CameraTitleInfo info = details[ch];
                    switch ( titleIdx )
                    {
                        case 1:
                            title = info.title1;
                            break;
                        case 2:
                            title = info.title2;
                            break;
                        default:
                            title = "";
                            break;
                    }
                }
            }

            return title;
        }

        //240+プロ専用 カメラタイトル情報格納先
        private Dictionary<string, Dictionary<int, CameraTitleInfo>> _cameraTitleList = new Dictionary<string, Dictionary<int, CameraTitleInfo>>();

        #endregion

        #region OSの稼動チェック用
        /// <summary>
        /// OSのバージョン取得
        /// </summary>
        private void GetOSVersion()
        {
            // Queries WMI Win32_OperatingSystem. If several instances report a Version, the last
            // one wins; a version that is not exactly three dotted parts leaves all parts at 0.
            int[] osVersion = new int[3];
            // The class and its instance collection are disposed in the finally block, even when
            // parsing throws.
            System.Management.ManagementClass managementClass = new System.Management.ManagementClass(@"Win32_OperatingSystem");
            System.Management.ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();

            try
            {
                string[] versionParts = new string[] { "0", "0", "0", "0" };
                // Version is read through the indexer and checked for null before ToString, so an
                // instance without it keeps the previous parts.
                foreach (System.Management.ManagementObject managementObject in managementObjectCollection)
                {
                    if (managementObject["Version"] != null)
                    {
                        versionParts = managementObject["Version"].ToString().Split('.');
                    }
                }

                // int.Parse throws FormatException on a non-numeric part; the exception passes
                // through the finally block and out of the constructor.
                if (versionParts.Length == 3)
                {
                    int i = 0;
                    foreach (string buf in versionParts)
                    {
                        osVersion[i] = int.Parse(buf);
                        i++;
                        if (i >= 3)
                        {
                            break;
                        }
                    }
                }
                // Assigned only after parsing succeeds, so a failure leaves the earlier all-zero
                // array in place.
                _osVersion = osVersion;
            }
            finally
            {
                managementObjectCollection.Dispose();
                managementClass.Dispose();
            }
        }
        /// <summary>
        /// osVersion構成チェック
        /// </summary>
        /// <param name="osVersion"></param>
        /// <returns></returns>
        public int CheckOSVersion(string osVersion)
        {
            // Returns -1 when the text is not exactly three dotted parts. Otherwise 0 means the
            // given version is higher than this machine's, 1 equal and 2 lower, decided by the
            // first part that differs. Non-numeric parts throw.
            string[] versionParts = osVersion.Split('.');
            int[] fileOSVersion = new int[3];
            if (versionParts.Length == 3)
            {
                int i = 0;
                foreach (string buf in versionParts)
                {
                    fileOSVersion[i] = int.Parse(buf);
                    i++;
                    if (i >= 3)
                    {
                        break;
                    }
                }
            }
            else
            {
                //構成不正
                return -1;
            }

            // Compared part by part like a tuple: given 6.2.9200 against a stored 6.3.9600, the
            // first parts are equal, then 2 < 3 returns 2 before the build numbers are looked at.
            for (int i = 0; i < 3; i++)
            {
                if (fileOSVersion[i] > _osVersion[i])
                {
                    return 0;
                }
                else 
                if (fileOSVersion[i] == _osVersion[i])
                {
                    // Equality counts only when the last part also matches, so a full match
                    // returns 1 and a partial one continues the loop.
                    if (i == 2)
                    {
                        return 1;
                    }
                }
                else
                if (fileOSVersion[i] < _osVersion[i])
                {
                    return 2;
                }
            }
          
            //ここまで来た時は構成不正
            return -1;
        }


        #endregion

        #region 物理メモリチェック用
        /// <summary>
        /// 物理メモリサイズ取得
        /// </summary>
        private void GetTotalVisibleMemorySize()
        {
            // ComputerInfo comes from the Microsoft.VisualBasic assembly; TotalPhysicalMemory is
            // in bytes, so values passed to CheckTotalVisibleMemorySize must also be byte counts.
            Microsoft.VisualBasic.Devices.ComputerInfo computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            _totalVisibleMemorySize = computerInfo.TotalPhysicalMemory;
        }

        /// <summary>
        /// totalVisibleMemorySize比較
        /// </summary>
        /// <param name="totalVisibleMemorySize"></param>
        /// <returns></returns>
        public int CheckTotalVisibleMemorySize(string totalVisibleMemorySize)
        {
            // UInt64.Parse throws on empty, negative or non-numeric text, or on a value above
            // ulong's range; nothing here catches it.
            ulong fileTotalVisibleMemorySize = UInt64.Parse(totalVisibleMemorySize);

            // Same result codes as CheckOSVersion: 0 when the given size exceeds this machine's
            // memory, 1 when equal, 2 when smaller.
            if (fileTotalVisibleMemorySize > _totalVisibleMemorySize)
            {
                return 0;
            }
            else if (fileTotalVisibleMemorySize == _totalVisibleMemorySize)
            {
                return 1;
            }
            else if (fileTotalVisibleMemorySize < _totalVisibleMemorySize)
            {
                return 2;
            }

            //ここまで来た時は構成不正
            return -1;
        }

        #endregion
    }

    #endregion

    #region FishEyeCropPosDataクラス
    /// <summary>
    /// Plain data holder for one saved fisheye crop: single-view coordinates in the length-1
    /// arrays, four-view coordinates in the length-4 arrays, plus view type, angle of view and
    /// playback state.
    /// </summary>
    public class FishEyeCropPosData
    {

        // 保存時間
        public DateTime SaveTime;
        // X座標
        public double[] X1 = new double[1];
        /// <summary>
        /// Default lengths (1 and 4) apply only to the parameterless constructor; the other
        /// constructor takes whatever lengths the caller's arrays have.
        /// </summary>
        public double[] X4 = new double[4];
        // Y座標
        public double[] Y1 = new double[1];
        public double[] Y4 = new double[4];
        // Z座標(1：PTZ)
        public double[] Z1 = new double[1];
        public double[] Z4 = new double[4];
        // 1：画面分割1画面
        // 4：画面分割4画面
        public int Type;
        // 画角（広角、望遠）
        public double DP;
        // 映像再生状態
        public int playState;

        /// <summary>
        /// Leaves SaveTime at DateTime.MinValue, Type, DP and playState at zero, and the arrays
        /// zero-filled.
        /// </summary>
        public FishEyeCropPosData()
        {
        }
        /// <summary>
        /// playState is not a parameter, so it stays 0 and must be set separately.
        /// </summary>
        public FishEyeCropPosData(DateTime saveTime, int type
                                , double[] x1, double[] y1, double[] z1
                                , double[] x4, double[] y4, double[] z4
                                , double dp)
        {
            SaveTime = saveTime;
            Type = type;
            // Clone makes shallow copies, which for double arrays means later changes to the
            // caller's arrays do not reach this object. A null array argument throws
            // NullReferenceException.
            X1 = (double[])x1.Clone();
            Y1 = (double[])y1.Clone();
            Z1 = (double[])z1.Clone();
            X4 = (double[])x4.Clone();
            Y4 = (double[])y4.Clone();
            Z4 = (double[])z4.Clone();
            DP = dp;
        }
    }
    #endregion

}
