/*
 * Keeps product licence data in the registry. It loads the setup key, usage start date,
 * installation info, an MPRID string, and the main and option licence entries into fields, and it
 * writes new entries back. Every read and write goes through one of two paths, picked by the
 * _local flag fixed at construction: straight to the registry through
 * ReadRegistryKey/WriteRegistryKey, or through an IPC proxy to a remote licence object. The
 * constructor resolves _setupKey before anything else, because licence entries are written with it
 * as their key argument, and then seeds placeholder values. GetRegistry refreshes the fields in a
 * fixed order and stops early whenever the shared Instance reports the registry as not ready.
 * GetRegistryDirect does the same refresh through the Direct helpers without those stops, and
 * CreateRegistry writes one kind of entry chosen by a select code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Data;
using System.Runtime.InteropServices;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.Logic.LicenceRemoteObject;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceProcess;
using System.Diagnostics;

namespace Lorvolin.Bus.Asx.FW.Common
{
    public partial class LicenceKeyManage
    {
        #region [定数]
        /// <summary>
        /// Registry root for a 32-bit OS; the constructor prefixes every path below with either
        /// this or the 64-bit form.
        /// </summary>
        private const string SOFTWARE_PASS_32BIT = "SOFTWARE";
        /// <summary>
        /// On a 64-bit OS the paths go under Wow6432Node, so both kinds of OS address the same
        /// 32-bit registry view.
        /// </summary>
        private const string SOFTWARE_PASS_64BIT = @"SOFTWARE\Wow6432Node";
        /// <summary>
        /// The start-date value and the setup-key value share this path and differ only in their
        /// value names, num and num1, written by CreateRegistry selects 5 and 6.
        /// </summary>
        private const string START_DATE_USE_PASS = @"\fssk\diskmng\.4";
        private const string SETUP_KEY_USE_PASS = @"\fssk\diskmng\.4";
        private const string START_DATE_USE_NAME = "num";
        private const string SETUP_KEY_USE_NAME = "num1";
        /// <summary>
        /// Passed as the fourth argument of the read/write helpers for the start-date value, in
        /// place of _setupKey; the value is used as it stands.
        /// </summary>
        private const string START_DATE_DECODE_KEY = "4";
        /// <summary>
        /// Fourth helper argument for the setup-key value written by CreateRegistry select 6.
        /// </summary>
        private const string SETUP_KEY_DECODE_KEY = "44";
        /// <summary>
        /// Names used by the installation-info readers for the install key and its values.
        /// </summary>
        private const string INSTALL_INFO_KEY = @"ASM300_Constant";
        private const string INSTALL_INFO_MODELCODE = @"ProductCode";
        private const string INSTALL_INFO_DESTINATIONSCODE = @"RegionType";
        private const string INSTALL_INFO_ENCRYPTEDVERSION_KEY_NAME = @"EncryptedVersion";
        private const string INSTALL_INFO_PRODUCTCATEGORY_KEY_NAME = "ProductCategory";
        /// <summary>
        /// Paths of the MPRID info; the CREATEID value name is read under one of them.
        /// </summary>
        private const string MPRD_INFO_USE_PASS = @"\Lorvolin\ASM300";
        private const string MPRD_INFO_USE_PASS_AS2M00 = @"\Lorvolin\ASM200";
        private const string MPRD_INFO_USE_NAME = "CREATEID";
        /// <summary>
        /// Under this path CreateRegistry writes product/demo markers (MAIN, MAIN2, OPTIONn) and
        /// the LicenceUserID value.
        /// </summary>
        private const string PRODUCT_TYPE_PASS_NO = @"\Marnosys";
        /// <summary>
        /// Under this path CreateRegistry writes registration dates for MAIN, MAIN2 and OPTIONn,
        /// plus the NUM counter of option entries.
        /// </summary>
        private const string PRODUCT_TYPE_PASS_DAY = @"\Lorvolin\ClientsInfo";
        /// <summary>
        /// Value name for main licences with software category 1 or 2; MAIN2 is used for categories
        /// 3 to 5.
        /// </summary>
        private const string MAIN_TYPE_NAME = "MAIN";
        private const string MAIN_TYPE_NAME2 = "MAIN2";
        /// <summary>
        /// Option entries are named OPTION followed by their 1-based number, e.g. OPTION3; NUM
        /// holds the highest number written so far.
        /// </summary>
        private const string OPTION_TYPE_NAME = "OPTION";
        private const string OPTION_NUM_NAME = "NUM";
        /// <summary>
        /// Appended to the licence string to mark a product entry (select 0 or 2) or a demo entry
        /// (select 1 or 3).
        /// </summary>
        private const string PRODUCT_VALUE = "product";
        private const string DEMO_VALUE = "demo";
        /// <summary>
        /// HKEY_CURRENT_USER subkey and value name the constructor falls back to when LicenceUserID
        /// cannot be read.
        /// </summary>
        private const string SETUP_PASS = @"Identities";
        private const string SETUP_NAME = @"Default User ID";
        /// <summary>
        /// When _setupKey equals this value, GetRegistry and GetRegistryDirect try to fetch a
        /// different setup key before loading anything else.
        /// </summary>
        private const string SETUP_DEFAULT_KEY = @"as65";
        /// <summary>
        /// Setup key used when neither LicenceUserID nor the Identities value gives a non-empty
        /// string.
        /// </summary>
        private const string SETUP_PRODUCT_ID = @"3C8CACD6-24D2-428B-B85B-A698002803B8";
        /// <summary>
        /// Value name under the Marnosys path that stores _setupKey itself; it is written with an
        /// empty key argument.
        /// </summary>
        private const string LICENCE_KEY = "LicenceUserID";
        private const int SAMPLE_DAYS = 90;
        private const int ZERO = 0;
        private const int SEVEN = 7;
        private const int EIGHT = 8;
        /// <summary>
        /// Demo licence keys, 16 digits each, the same width as the all-zero RegistKey placeholder
        /// the constructor seeds.
        /// </summary>
        private const string DEMO_REGISTKEY_ASM200 = "0000001000000001";
        private const string DEMO_REGISTKEY_ASM20 = "0000002000000001";
        private const string DEMO_REGISTKEY_ASM300 = "0000001000000002";
        private const string DEMO_REGISTKEY_ASM30 = "0000002000000002";
        private const string DEMO_REGISTKEY_ASE202 = "0000003000000002";
        private const string DEMO_REGISTKEY_ASE203 = "0000003000000003";
        private const string DEMO_REGISTKEY_ASE204 = "0000003000000004";
        private const string DEMO_REGISTKEY_ASE250 = "0000004000000050";
        private const string DEMO_REGISTKEY_ZENTELIX = "0000009000000001";
        private const string DEMO_REGISTKEY_FACESEARCH = "0000009000000009";
        private const string DEMO_REGISTKEY_ASE205 = "0000003000000005";
        private const string DEMO_REGISTKEY_HEATMAP = "0000004000000001";
        private const string DEMO_REGISTKEY_POS = "0000004000000002";
        private const string DEMO_REGISTKEY_ASE251 = "0000004000000051";
        /// <summary>
        /// Demo registration numbers, 12 digits each, the same width as the all-zero RegistrationNo
        /// placeholder.
        /// </summary>
        private const string DEMO_REGISTRATIONNO_ASM200 = "001000001000";
        private const string DEMO_REGISTRATIONNO_ASM20 = "001000002000";
        private const string DEMO_REGISTRATIONNO_ASM300 = "002000001000";
        private const string DEMO_REGISTRATIONNO_ASM30 = "002000002000";
        private const string DEMO_REGISTRATIONNO_ASE202 = "002000003000";
        private const string DEMO_REGISTRATIONNO_ASE203 = "003000003000";
        private const string DEMO_REGISTRATIONNO_ASE204 = "004000003000";
        private const string DEMO_REGISTRATIONNO_ASE250 = "000000004500";
        private const string DEMO_REGISTRATIONNO_ZENTELIX = "001000009000";
        private const string DEMO_REGISTRATIONNO_FACESEARCH = "009000009000";
        private const string DEMO_REGISTRATIONNO_ASE205 = "005000003000";
        private const string DEMO_REGISTRATIONNO_HEATMAP = "001000004000";
        private const string DEMO_REGISTRATIONNO_POS = "002000004000";
        private const string DEMO_REGISTRATIONNO_ASE251 = "001000004500";

        /// <summary>
        /// 使用制限が実施されている拡張の数　2014-07-08追加
        /// </summary>
        private const int USUAL_EXTENSION_MAX = 4;

        /// <summary>
        /// 最大レコーダー数
        /// </summary>
        private const int MAX_RECORDER = 100;

        /// <summary>
        /// 最大カメラ数
        /// </summary>
        private const int MAX_CAMERA = 256;

        /// <summary>
        /// 最大エンコーダー数
        /// </summary>
        private const int MAX_ENCORDER = 64;

        /// <summary>
        /// 最大ネットワークマイク数
        /// </summary>
        private const int MAX_NETWORKMIC = 256;

        #endregion
        #region [private変数]
        /// <summary>
        /// Backing field of the lazily created shared object; GetRegistry checks its
        /// RegistryAccessReady flag, not the calling object's.
        /// </summary>
        private static LicenceKeyManage instance;
        /// <summary>
        /// Filled in two halves: ModelCode/DestinationsCode from the registry and
        /// EncryptedVersion/ProductCategory from XML.
        /// </summary>
        private InstallationInfo _instrallationInfo;
        private DateTime _startDate;
        /// <summary>
        /// MPRID string; characters 6 and 7 are compared with a two-digit destination code in
        /// GetRegistry.
        /// </summary>
        private string _strMPRIDInfo;
        /// <summary>
        /// Holds one placeholder entry after construction; a refresh replaces the list object on
        /// success and clears it in place on failure.
        /// </summary>
        private List<RegistKeyInfoMain> _lRegistKeyInfoMain = new List<RegistKeyInfoMain>();
        private List<RegistKeyInfoOption> _lRegistKeyInfoOption = new List<RegistKeyInfoOption>();
        private List<int> _lASE203Code = new List<int>();
        /// <summary>
        /// Registry root prefix chosen by Check64bitOs in the constructor.
        /// </summary>
        private string _SoftwarePass = string.Empty;
        /// <summary>
        /// IPC proxy to the remote licence object; it is only assigned when the object is not
        /// local.
        /// </summary>
        private LicenceRemoteObject msg;
        /// <summary>
        /// Key argument for licence entry reads and writes; it must be settled before
        /// CreateRegistry writes MAIN/OPTION entries.
        /// </summary>
        private string _setupKey = "";
        /// <summary>
        /// In this class it is false until a CreateRegistry read or write returns without throwing;
        /// every caught exception there resets it to false.
        /// </summary>
        private bool _registryAccessReady;
        /// <summary>
        /// True means all registry access goes through the local helpers and msg is never set.
        /// </summary>
        private bool _local;
        #endregion

        /// <summary>
        /// 製品情報退避ファイル名
        /// </summary>
        private const string BACKUP_FILE_NAME = "SystemInfo.bin";

        /// <summary>
        /// 製品情報退避ファイルパス
        /// </summary>
        private readonly string BACKUP_FILE_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + "Marnosys";


        #region REGHIDE
        /// <summary>
        /// Native exports called with cdecl; string arguments are marshalled as UTF-16 wide
        /// strings.
        /// </summary>
        [DllImport("Fw.RegHide.dll", EntryPoint = "RegHideCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr RegHideCreate([MarshalAs(UnmanagedType.LPWStr)] string pass);

        [DllImport("Fw.RegHide.dll", EntryPoint = "RegHideOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr RegHideOpen([MarshalAs(UnmanagedType.LPWStr)] string pass);

        [DllImport("Fw.RegHide.dll", EntryPoint = "RegHideSet", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegHideSet(IntPtr handl, [MarshalAs(UnmanagedType.LPWStr)] string Value, [MarshalAs(UnmanagedType.LPWStr)] string ValueKey);

        /// <summary>
        /// The StringBuilder receives the queried text, so the caller must give it enough capacity
        /// before the call.
        /// </summary>
        [DllImport("Fw.RegHide.dll", EntryPoint = "RegHideQuery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegHideQuery(IntPtr handl, [MarshalAs(UnmanagedType.LPWStr)] string Value, StringBuilder ValueKey);

        [DllImport("Fw.RegHide.dll", EntryPoint = "RegHideDeleteValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegHideDeleteValue(IntPtr handl, [MarshalAs(UnmanagedType.LPWStr)] string Value);
        #endregion

        #region InstallationInfo
        public InstallationInfo InstallationInfo
        {
            get { return _instrallationInfo; }
            set { _instrallationInfo = value; }
        }
        #endregion

        #region StartDate
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        #endregion

        #region MPRIDInfo
        public string MPRIDInfo
        {
            get { return _strMPRIDInfo; }
            set { _strMPRIDInfo = value; }
        }
        #endregion

        #region RegistKeyInfoMain
        public List<RegistKeyInfoMain> RegistKeyInfoMain
        {
            get { return _lRegistKeyInfoMain; }
            set { _lRegistKeyInfoMain = value; }
        }
        /// <summary>
        /// Returns the first entry with RegistrationExistence 1 and SoftCategory other than 1 or 2.
        /// For [{1,1},{1,3}] it returns the second. When no entry matches, it returns a new default
        /// entry, never null.
        /// </summary>
        public RegistKeyInfoMain RegistKeyInfoMainRegisted
        {
            get
            {
                RegistKeyInfoMain registKeyInfo = new RegistKeyInfoMain();
                foreach (RegistKeyInfoMain regMainInfo in _lRegistKeyInfoMain)
                {
                    //1:試用, 2:製品は除く
                    if (1 == regMainInfo.RegistrationExistence)
                        if ((1 != regMainInfo.SoftCategory) &&
                            (2 != regMainInfo.SoftCategory))
                            return regMainInfo;
                }

                return registKeyInfo;
            }
        }
        #endregion

        #region RegistKeyInfoOption
        public List<RegistKeyInfoOption> RegistKeyInfoOption
        {
            get { return _lRegistKeyInfoOption; }
            set { _lRegistKeyInfoOption = value; }
        }
        #endregion


        #region [RegistryAccessReady]
        public bool RegistryAccessReady
        {
            get { return _registryAccessReady; }
        }
        #endregion

        #region [Local]
        public bool Local
        {
            get { return _local; }
            set { _local = value; }
        }
        #endregion

        #region [Instance]
        /// <summary>
        /// Lazily creates a non-local object on first access, which opens the IPC channel and
        /// resolves the setup key as a side effect.
        /// </summary>
        public static LicenceKeyManage Instance
        {
            get
            {
                if (instance == null)
                    instance = new LicenceKeyManage(false);
                return instance;
            }
        }
        #endregion


        #region [LicenceKeyManage]
        /// <summary>
        /// Builds the object in a fixed order: IPC proxy if not local, registry root, setup key,
        /// then placeholder field values. The setup key comes from LicenceUserID first, then from
        /// HKCU\Identities "Default User ID", then from SETUP_PRODUCT_ID.
        /// </summary>
        public LicenceKeyManage(bool local = false)
        {
            _local = local;

            // ローカルの場合はリモートオブジェクトが存在しないため初期化処理をスルー
            if (!_local)
            {
                IpcClientChannel channel = new IpcClientChannel();
                // Registers the client channel only if no channel of the same name exists, so a
                // second non-local object reuses the first registration; the security flag is true
                // on NT-family systems.
                if (ChannelServices.GetChannel(channel.ChannelName) == null)
                    ChannelServices.RegisterChannel(channel, Environment.OSVersion.Platform == PlatformID.Win32NT);
                // Activator.GetObject returns a proxy without contacting the server, so a missing
                // service only shows up as an exception on the first msg call.
                msg = (LicenceRemoteObject)Activator.GetObject(typeof(Lorvolin.Bus.Asx.Logic.LicenceRemoteObject.LicenceRemoteObject), "ipc://licenceReg/message");
            }
            // （注意）デバッグ実行でビルドが64/32どちらにも設定されている場合は64bitOSとして取得されるため、
            // 　　　　プロジェクトのプロパティ　ビルドタブにて、プラットフォームターゲットを指定してください。
            if (Check64bitOs())
                _SoftwarePass = SOFTWARE_PASS_64BIT;
            else
                _SoftwarePass = SOFTWARE_PASS_32BIT;

            RegistryKey regKeyBase = null;
            try
            {
                bool result = false;

                if (!_local)
                {
                    // The final true argument is passed to every helper call in this class; an
                    // empty key argument is used because LicenceUserID is stored without one.
                    result = msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY, "", ref _setupKey ,true);
                }
                else
                {
                    result = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY, "", ref _setupKey, true);
                }

                if (!result)
                {
                    // If the Identities subkey is missing, OpenSubKey returns null and the
                    // GetValue call throws, sending control to the catch with _setupKey still
                    // empty.
                    regKeyBase = Registry.CurrentUser.OpenSubKey(SETUP_PASS);
                    _setupKey = (string)regKeyBase.GetValue(SETUP_NAME);
                    APLog.Print("TRACE", APLog.LogLevel.Debug, "LicenceKeyManage() _setupKey取得成功(CurrentUser)");
                    if (string.IsNullOrEmpty(_setupKey))
                    {
                        _setupKey = SETUP_PRODUCT_ID;
                        APLog.Print("TRACE", APLog.LogLevel.Debug, "LicenceKeyManage() _setupKey:既定値");
                    }
                    DateTime registrationDate = new DateTime();
                    // Select 6 stores the key under the fssk path; CreateRegistry then writes
                    // LicenceUserID because it was just found unreadable. The default DateTime
                    // does not matter for select 6.
                    CreateRegistry(_setupKey, 6, registrationDate);
                }
            }
            catch
            {
                // Only a thrown exception clears the flag here; a normal read leaves it at its
                // prior value.
                _registryAccessReady = false;
                APLog.Print("TRACE", APLog.LogLevel.Debug, "LicenceKeyManage() _setupKey取得失敗");
            }
            // Guarantees a non-empty setup key even after the catch, so later writes never receive
            // an empty key argument.
            if (string.IsNullOrEmpty(_setupKey))
            {
                _setupKey = SETUP_PRODUCT_ID;
            }


            // Placeholders stay in place until GetRegistry or GetRegistryDirect overwrites them;
            // DestinationsCode -1 marks an unknown destination.
            _instrallationInfo.EncryptedVersion = string.Empty;
            _instrallationInfo.ProductCategory = string.Empty;
            _instrallationInfo.ModelCode = string.Empty;
            _instrallationInfo.DestinationsCode = -1;
            _startDate = DateTime.Now;
            _strMPRIDInfo = string.Empty;

            // Seeds one all-zero, unregistered main entry so RegistKeyInfoMain is not empty before
            // the first refresh.
            RegistKeyInfoMain registMainInfo = new RegistKeyInfoMain();
            {
                registMainInfo.RegistKey = "0000000000000000";
                registMainInfo.RegistrationNo = "000000000000";
                registMainInfo.ProductNo = string.Empty;
                registMainInfo.Category = 0;
                registMainInfo.SoftCategory = 0;
                registMainInfo.Destinations = -1;
                registMainInfo.RegistrationDate = DateTime.Now;
                registMainInfo.RegistrationExistence = 0;
            }
            _lRegistKeyInfoMain.Add(registMainInfo);
        }
        #endregion

        #region GetRegistry
        /// <summary>
        /// Refreshes the fields in this order: setup key, start date, installation info from
        /// registry and XML, MPRID, main keys, a destination consistency check, then options.
        /// Fields loaded before an early return keep their new values while later ones keep their
        /// old values. Any exception is swallowed, which also ends the refresh at that point.
        /// </summary>
        public void GetRegistry()
        {
            try
            {
                if (_setupKey == SETUP_DEFAULT_KEY)
                {
                    string setupKey = null;
                    if (GetSetupKey(ref setupKey))
                    {
                        _setupKey = setupKey;
                    }
                    //大元のリモートオブジェクトが作成成功していないなら一旦諦める（Memmoryに接続していない場合、local側の処理となってしまうのを防止
                    //2014-11-26 長時間起動などの際節電状態からの復帰時、決められた時間内にリモートオブジェクトの接続に成功しない場合があるので
                    //ここでの処理には移行しない。
                    if (!Instance.RegistryAccessReady)
                    {
                        return;
                    }
                }

                #region [変数初期化]
                DateTime startDate = DateTime.Now;
                InstallationInfo installationInfo = new InstallationInfo();
                string mprdInfoCreateid = string.Empty;
                List<RegistKeyInfoMain> lRegistKeyInfoMain = new List<RegistKeyInfoMain>();
                List<RegistKeyInfoOption> lRegistKeyInfoOption = new List<RegistKeyInfoOption>();
                #endregion


                #region 指紋取得
                //使用開始日取得
                if (true == GetStartDate(ref startDate))
                {
                    _startDate = startDate;
                }


                //大元のリモートオブジェクトが作成成功していないなら一旦諦める（Memmoryに接続していない場合、local側の処理となってしまうのを防止
                //2014-11-26 長時間起動などの際節電状態からの復帰時、決められた時間内にリモートオブジェクトの接続に成功しない場合があるので
                //ここでの処理には移行しない。
                if ((null != instance) && (false == Instance.RegistryAccessReady))
                {
                    return;
                }


                //インストールインフォメーション取得(レジストリ情報)
                if (true == GetInstallationInfoFromRegstry(ref installationInfo))
                {
                    _instrallationInfo.ModelCode = installationInfo.ModelCode;
                    _instrallationInfo.DestinationsCode = installationInfo.DestinationsCode;
                }

                //大元のリモートオブジェクトが作成成功していないなら一旦諦める（Memmoryに接続していない場合、local側の処理となってしまうのを防止
                //2014-11-26 長時間起動などの際節電状態からの復帰時、決められた時間内にリモートオブジェクトの接続に成功しない場合があるので
                //ここでの処理には移行しない。
                if ((null != instance) && (false == Instance.RegistryAccessReady))
                {
                    return;
                }

                //インストールインフォメーション取得(Xml情報)
                if (true == GetInstallationInfoFromXml(ref installationInfo))
                {
                    _instrallationInfo.EncryptedVersion = installationInfo.EncryptedVersion;
                    _instrallationInfo.ProductCategory = installationInfo.ProductCategory;
                }



                //大元のリモートオブジェクトが作成成功していないなら一旦諦める（Memmoryに接続していない場合、local側の処理となってしまうのを防止
                //2014-11-26 長時間起動などの際節電状態からの復帰時、決められた時間内にリモートオブジェクトの接続に成功しない場合があるので
                //ここでの処理には移行しない。
                if ((null != instance) && (false == Instance.RegistryAccessReady))
                {
                    return;
                }

                //MPRIDInfo取得
                if (true == GetMPRIDInfo(ref mprdInfoCreateid))
                {
                    _strMPRIDInfo = mprdInfoCreateid;
                }
                else
                {
                    // When no MPRID can be read, a new one is created, but _strMPRIDInfo keeps its
                    // prior value until a later read succeeds.
                    CreateMPRIDInfo();
                }

                //大元のリモートオブジェクトが作成成功していないなら一旦諦める（Memmoryに接続していない場合、local側の処理となってしまうのを防止
                //2014-11-26 長時間起動などの際節電状態からの復帰時、決められた時間内にリモートオブジェクトの接続に成功しない場合があるので
                //ここでの処理には移行しない。
                if ((null != instance) && (false == Instance.RegistryAccessReady))
                {
                    return;
                }


                //メインライセンスキー情報取得
                if (true == GetRegistKeyInfoMain(ref lRegistKeyInfoMain))
                {
                    // Success swaps in the newly built list, dropping the constructor's
                    // placeholder; failure clears the current list object in place, which callers
                    // holding it will see.
                    _lRegistKeyInfoMain = lRegistKeyInfoMain;
                }
                else
                {
                    _lRegistKeyInfoMain.Clear();
                }



                //大元のリモートオブジェクトが作成成功していないなら一旦諦める（Memmoryに接続していない場合、local側の処理となってしまうのを防止
                //2014-11-26 長時間起動などの際節電状態からの復帰時、決められた時間内にリモートオブジェクトの接続に成功しない場合があるので
                //ここでの処理には移行しない。
                if ((null != instance) && (false == Instance.RegistryAccessReady))
                {
                    return;
                }

                //メインライセンスキー情報が存在しなければ生成して、もう一度トライ。
                if(0 == _lRegistKeyInfoMain.Count)
                {
                    string mprdInfoDestinations = _strMPRIDInfo.Substring(6, 2);
                    //OS言語を取得
                    string destinations = _instrallationInfo.DestinationsCode.ToString("D2");

                    //OS情報の言語情報とMPRID情報の言語が合致しなければ、CREATEIDを作り直し～再度取得トライ！
                    if (false == mprdInfoDestinations.Equals ( destinations ))
                    {
                        CreateMPRIDInfo();
                        if (true == GetMPRIDInfo(ref mprdInfoCreateid))
                        {
                            _strMPRIDInfo = mprdInfoCreateid;
                        }
                    }
                }

                //メインライセンスが存在し、リマ―ケンの場合に言語情報が現地にて変更されているかどうかをチェック
                if(0<_lRegistKeyInfoMain.Count)
                {
                    string mprdInfoDestinations = _strMPRIDInfo.Substring(6, 2);
                    //ライセンスの仕向けを取得
                    string destinations = _lRegistKeyInfoMain[0].Destinations.ToString("D2");

                    //リマーケンライセンスで且つ、ライセンスの仕向けとMPRID情報の言語が合致しなければ、CREATEIDを作り直し～再度取得トライ！
                    if ((_lRegistKeyInfoMain[0].Category == 2) && (false == mprdInfoDestinations.Equals(destinations)))
                    {
                        CreateMPRIDInfo();
                        if (true == GetMPRIDInfo(ref mprdInfoCreateid))
                        {
                            _strMPRIDInfo = mprdInfoCreateid;
                        }
                    }
                }

                //オプション情報取得
                if (true == GetRegistKeyInfoOption(ref lRegistKeyInfoOption))
                {
                    _lRegistKeyInfoOption= lRegistKeyInfoOption;
                }
                else
                {
                    _lRegistKeyInfoOption.Clear();
                }


                //大元のリモートオブジェクトが作成成功していないなら一旦諦める（Memmoryに接続していない場合、local側の処理となってしまうのを防止
                //2014-11-26 長時間起動などの際節電状態からの復帰時、決められた時間内にリモートオブジェクトの接続に成功しない場合があるので
                //ここでの処理には移行しない。
                if (null != instance)
                {
                    if (false == Instance.RegistryAccessReady)
                    {
                        return;
                    }
                }
                #endregion
            }
            catch
            {
            }
        }
        #endregion


        #region GetRegistryDirect
        /// <summary>
        /// Performs the same load order as GetRegistry through the Direct helpers, without
        /// readiness checks and without the MPRID recreation and destination checks. When flag is
        /// true, LicenceUserID is first re-read locally into _setupKey.
        /// </summary>
        public void GetRegistryDirect(bool flag = false)
        {
            try
            {
                if (flag)
                {
                    var result = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY, "", ref _setupKey, true);
                }


                if (_setupKey == SETUP_DEFAULT_KEY)
                {
                    string setupKey = null;
                    // Uses GetSetupKeyDirect instead of GetSetupKey, and continues whether or not
                    // it succeeds.
                    if (GetSetupKeyDirect(ref setupKey))
                    {
                        _setupKey = setupKey;
                    }
                }

                #region [変数初期化]
                DateTime startDate = DateTime.Now;
                InstallationInfo installationInfo = new InstallationInfo();
                string mprdInfoCreateid = string.Empty;
                List<RegistKeyInfoMain> lRegistKeyInfoMain = new List<RegistKeyInfoMain>();
                List<RegistKeyInfoOption> lRegistKeyInfoOption = new List<RegistKeyInfoOption>();
                #endregion


                #region 指紋取得
                //使用開始日取得
                if (true == GetStartDateDirect(ref startDate))
                {
                    _startDate = startDate;
                }


                //インストールインフォメーション取得(レジストリ情報)
                if (true == GetInstallationInfoFromRegstryDirect(ref installationInfo))
                {
                    _instrallationInfo.ModelCode = installationInfo.ModelCode;
                    _instrallationInfo.DestinationsCode = installationInfo.DestinationsCode;
                }

                //インストールインフォメーション取得(Xml情報)
                if (true == GetInstallationInfoFromXml(ref installationInfo))
                {
                    _instrallationInfo.EncryptedVersion = installationInfo.EncryptedVersion;
                    _instrallationInfo.ProductCategory = installationInfo.ProductCategory;
                }

                //MPRIDInfo取得
                if (true == GetMPRIDInfoDirect(ref mprdInfoCreateid))
                {
                    _strMPRIDInfo = mprdInfoCreateid;
                }


                //メインライセンスキー情報取得
                if (true == GetRegistKeyInfoMainDirect(ref lRegistKeyInfoMain))
                {
                    _lRegistKeyInfoMain = lRegistKeyInfoMain;
                }
                else
                {
                    _lRegistKeyInfoMain.Clear();
                }


                //オプション情報取得
                if (true == GetRegistKeyInfoOptionDirect(ref lRegistKeyInfoOption))
                {
                    _lRegistKeyInfoOption = lRegistKeyInfoOption;
                }
                else
                {
                    _lRegistKeyInfoOption.Clear();
                }
                #endregion
            }
            catch
            {
            }
        }
        #endregion

        #region CreateRegistry
        /// <summary>
        /// Defaults softCategory to 1, so entries written by select 0 or 1 go to the MAIN value
        /// name.
        /// </summary>
        public bool CreateRegistry(string strSetting, int select, DateTime registrationDate)
        {
            return this.CreateRegistry(strSetting, select, 1, registrationDate);
        }
        /// <param name="softCategory">software category</param>
        public bool CreateRegistry(string strSetting, int select, int softCategory, DateTime registrationDate)
        {
            bool bWrite = false;
            bool isEntry = false;
            string typeName = string.Empty;

            try
            {
                #region [製品タイプを指定]
                // softCategory is checked before the switch, so even selects 4 to 6, which ignore
                // typeName, return false and write nothing when it is outside 1 to 5.
                if ((1 == softCategory) || (2 == softCategory))
                {
                    typeName = MAIN_TYPE_NAME;
                }
                else if ((3 == softCategory) || (4 == softCategory) || (5 == softCategory))
                {
                    typeName = MAIN_TYPE_NAME2;
                }
                else
                {
                    return false;
                }
                #endregion

                switch (select)
                {
                    case 0: // 製品
                    case 1: // デモ
                        #region [0,1が設定されたとき]
                        //ライセンスフラグ
                        if (select == 0)
                        {
                            #region 製品(1 or 2を書き込む)
                            try
                            {
                                if (_local)
                                    bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName, strSetting + PRODUCT_VALUE, _setupKey, true);
                                else
                                    bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName, strSetting + PRODUCT_VALUE, _setupKey, true);
                                _registryAccessReady = true;
                            }
                            catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                            #endregion
                        }
                        else
                        {
                            #region デモ(3 or 4を書き込む)
                            try
                            {
                                if (_local)
                                    bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName, strSetting + DEMO_VALUE, _setupKey, true);
                                else
                                    bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName, strSetting + DEMO_VALUE, _setupKey, true);
                                _registryAccessReady = true;
                            }
                            catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                            #endregion
                        }

                        // The date is written only after the marker write succeeds, so a failed
                        // marker never gets a date.
                        if (bWrite)
                        {
                            // A DateTime equal to zero ticks, the value of new DateTime(), means
                            // "now"; both branches write ISO sortable format, yyyy-MM-ddTHH:mm:ss.
                            if (registrationDate.CompareTo(new DateTime(0)) == 0)
                            {
                                try
                                {
                                    if (_local)
                                        bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName, DateTime.Now.ToString("s"), _setupKey, true);
                                    else
                                        bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName, DateTime.Now.ToString("s"), _setupKey, true);
                                    _registryAccessReady = true;
                                }
                                catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                            }
                            else
                            {
                                try
                                {
                                    if (_local)
                                        bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName, registrationDate.ToString("s"), _setupKey, true);
                                    else
                                        bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName, registrationDate.ToString("s"), _setupKey, true);
                                    _registryAccessReady = true;
                                }
                                catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                            }
                        }
                        #endregion
                        break;
                    case 2: // オプション
                    case 3: // オプションデモ
                        #region[2,3が設定されたとき]
                        int optionNum = 0;
                        int registNum = 0;
                        string strRead = string.Empty;
                        /// <summary>
                        /// オプションライセンス数書き込み
                        /// OPTIONがレジストリに存在するか
                        /// </summary>
                        try
                        {
                            // Reads the NUM counter with _setupKey as the key argument, the same
                            // key it is written with below.
                            if (_local)
                                isEntry = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, _setupKey, ref strRead, true);
                            else
                                isEntry = msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, _setupKey, ref strRead, true);
                            _registryAccessReady = true;

                            if (isEntry)
                            {
                                // If NUM exists but is empty, optionNum stays 0 and nothing is
                                // written, so the call returns false.
                                if (string.IsNullOrEmpty(strRead) == false)
                                {
                                    // An unparsable counter counts as 0, so the next entry written
                                    // is OPTION1. E.g. NUM "2" gives optionNum 3: OPTION3 is
                                    // written and NUM becomes "3".
                                    if (int.TryParse(strRead, out registNum) == false)
                                        registNum = 0;

                                    optionNum = registNum + 1;

                                    if (select == 2)
                                    {
                                        #region [CountNum+1,strSetting+Product]
                                        try
                                        {
                                            if (_local)
                                                bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + PRODUCT_VALUE, _setupKey, true);
                                            else
                                                bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + PRODUCT_VALUE, _setupKey, true);
                                            _registryAccessReady = true;
                                        }
                                        catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                                        #endregion
                                    }
                                    else
                                    {
                                        #region [CountNum+1+strSetting,demo]
                                        try
                                        {
                                            if (_local)
                                                bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + DEMO_VALUE, _setupKey, true);
                                            else
                                                bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + DEMO_VALUE, _setupKey, true);
                                            _registryAccessReady = true;
                                        }
                                        catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                                        #endregion
                                    }

                                    // The date goes under the same OPTIONn name in the ClientsInfo
                                    // path; if this write throws, break leaves the switch, so NUM
                                    // is not advanced.
                                    if (bWrite)
                                    {
                                        #region [CountNum+1 + today]
                                        try
                                        {
                                            if (_local)
                                                bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + optionNum.ToString(), DateTime.Now.ToString("s"), _setupKey, true);
                                            else
                                                bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + optionNum.ToString(), DateTime.Now.ToString("s"), _setupKey, true);
                                            _registryAccessReady = true;
                                        }
                                        catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); break; }
                                        #endregion
                                    }
                                }
                            }
                            else
                            {
                                #region [OptionType+1,Product|strSetting+Demo]
                                // With no NUM entry yet, numbering starts at 1.
                                optionNum = 1;

                                if (select == 2)
                                {
                                    #region [OptionType+1,Product]
                                    try
                                    {
                                        if (_local)
                                            bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + PRODUCT_VALUE, _setupKey, true);
                                        else
                                            bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + PRODUCT_VALUE, _setupKey, true);
                                        _registryAccessReady = true;
                                    }
                                    catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                                    #endregion
                                }
                                else
                                {
                                    #region [OptionType+1,strSetting+DEMO]
                                    try
                                    {
                                        if (_local)
                                            bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + DEMO_VALUE, _setupKey, true);
                                        else
                                            bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + optionNum.ToString(), strSetting + DEMO_VALUE, _setupKey, true);
                                        _registryAccessReady = true;
                                    }
                                    catch (Exception e) { _registryAccessReady =false; Console.WriteLine(e.Message); }
                                    #endregion
                                }

                                if (bWrite)
                                {
                                    #region [OptionType+1,DateTime.Now]
                                    try
                                    {
                                        if (_local)
                                            bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + optionNum.ToString(), DateTime.Now.ToString("s"), _setupKey, true);
                                        else
                                            bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + optionNum.ToString(), DateTime.Now.ToString("s"), _setupKey, true);
                                        _registryAccessReady = true;
                                    }
                                    catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); break; }
                                    #endregion
                                }
                                #endregion
                            }
                            // NUM advances only after both the marker and date writes succeed;
                            // otherwise the next call reuses the same number and overwrites that
                            // OPTIONn.
                            if ((optionNum != 0) && bWrite)
                            {
                                #region [OPTION+NUM]
                                try
                                {
                                    if (_local)
                                        bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, optionNum.ToString(), _setupKey, true);
                                    else
                                        bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, optionNum.ToString(), _setupKey, true);
                                    _registryAccessReady = true;
                                }
                                catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                                #endregion
                            }
                        }
                        catch
                        {
                            _registryAccessReady = false;
                        }
                        #endregion
                        break;

                    case 4:
                        #region[3]が設定されたとき
                        /// <summary>
                        /// cont option number書き込み
                        /// </summary>
                        try
                        {
                            // strSetting is stored as the counter text without parsing; a later
                            // select 2/3 call parses it and treats non-numbers as 0.
                            if (_local)
                                bWrite = WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, strSetting, _setupKey, true);
                            else
                                bWrite = msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, strSetting, _setupKey, true);
                            _registryAccessReady = true;
                        }
                        catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                        #endregion
                        break;

                    case 5:
                        #region[4]が設定されたとき
                        /// <summary>
                        /// use数値書き込み
                        /// </summary>
                        try
                        {
                            // Writes strSetting under the fssk path with the fixed start-date key
                            // argument rather than _setupKey.
                            if (_local)
                                bWrite = WriteRegistryKey(_SoftwarePass + START_DATE_USE_PASS, START_DATE_USE_NAME, strSetting, START_DATE_DECODE_KEY, true);
                            else
                                bWrite = msg.Call(_SoftwarePass + START_DATE_USE_PASS, START_DATE_USE_NAME, strSetting, START_DATE_DECODE_KEY, true);
                            _registryAccessReady = true;
                        }
                        catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                        #endregion
                        break;

                    case 6:
                        #region[5]が設定されたとき
                        /// <summary>
                        /// guid数値書き込み
                        /// </summary>
                        try
                        {
                            // Writes the setup key under the same fssk path as the start date,
                            // using value name num1 and its own key argument.
                            if (_local)
                                bWrite = WriteRegistryKey(_SoftwarePass + SETUP_KEY_USE_PASS, SETUP_KEY_USE_NAME, strSetting, SETUP_KEY_DECODE_KEY, true);
                            else
                                bWrite = msg.Call(_SoftwarePass + SETUP_KEY_USE_PASS, SETUP_KEY_USE_NAME, strSetting, SETUP_KEY_DECODE_KEY, true);
                            _registryAccessReady = true;
                        }
                        catch (Exception e) { _registryAccessReady = false; Console.WriteLine(e.Message); }
                        #endregion
                        break;

                    default:
                        // Unknown select codes write nothing in the switch, but the LicenceUserID
                        // step below still runs.
                        bWrite = false;
                        break;
                }

                #region SetupKey書き込み
                {
                    // Runs after every select that passed the softCategory check. LicenceUserID is
                    // written only when it cannot be read, so an existing value is never
                    // overwritten.
                    string registryOutput = "";
                    try
                    {
                        bool result = false;

                        if (!_local)
                        {
                            result = msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY, "", ref registryOutput, true);
                            if (!result)
                            {
                                // The remote write's result is not captured, so a failed
                                // LicenceUserID write does not change the returned bWrite.
                                msg.Call(_SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY, _setupKey, "", true);
                            }
                        }
                        else
                        {
                            result = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY, "", ref registryOutput, true);
                            if (!result)
                            {
                                WriteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY, _setupKey, "", true);
                                APLog.Print("TRACE", APLog.LogLevel.Debug, "LicenceKeyManage(CreateRegistry):WriteReigstryKey(LICENCE_KEY) ");
                            }
                        }
                        _registryAccessReady = true;
                    }
                    catch (Exception e)
                    {
                        APLog.Print("TRACE", APLog.LogLevel.Debug, "LicenceKeyManage():WriteReigstryKey(LICENCE_KEY) " + e.ToString());
                        _registryAccessReady = false;
                        Console.WriteLine(e.Message);
                    }
                }
                #endregion
                // Returns the outcome of the switch's final write, e.g. for select 0 the date
                // write rather than the marker write.
                return bWrite;
            }
            catch
            {
                return false;
            }

        }
        #endregion

        #region DeleteRegistry
        /// <summary>
        /// Only select 3 does anything, deleting an option entry matching strSetting and date
        /// through DeleteRegistKeyInfoOption; select 1 and any other code return false without
        /// touching the registry.
        /// </summary>
        public bool DeleteRegistry(string strSetting, string date, int select)
        {
            bool bDel = false;

            try
            {
                switch (select)
                {
                    case 1:
                        break;

                    case 3:
                        #region[3]が設定されたとき
                        bDel = DeleteRegistKeyInfoOption(strSetting, date);
                        #endregion
                        break;

                    default:
                        break;
                }

                return bDel;
            }
            catch
            {
                // Exceptions from the delete helper are turned into false instead of reaching the
                // caller.
                return false;
            }
        }
        #endregion
    }
}
