/*
 * Reads licence values from the registry, through msg.ReadKey and msg.Call when _local is false or
 * through ReadRegistryKey and WriteRegistryKey when it is true, and turns them into installation
 * info, an MPRD ID and lists of registered base and option keys. The non-Direct readers record in
 * _registryAccessReady whether their read sequence finished without an exception. The Direct
 * variants go straight to ReadRegistryKey and leave that flag alone. Registration numbers become
 * registration keys through a fixed bit-and-digit transform, and base entries are filled from
 * model-code lookups. The option list _lRegistKeyInfoOption drives the function count and the
 * recorder, camera, encoder and network-mic limits, while CreateMPRIDInfo builds an MPRD ID from
 * installation info and a MAC address, then stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Management;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// ライセンスキー情報管理
    /// </summary>
    public partial class LicenceKeyManage
    {
        #region privateメソッド

        /// <summary>
        /// 64bitOSのチェック
        /// </summary>
        private bool Check64bitOs()
        {
            // Only Windows NT-family platforms are examined; any other platform reports false.
            if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Reads the machine-level value from the system environment rather than the
                // current process's own copy.
                string architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
                // A missing value or "x86" counts as 32-bit; any other value, such as "AMD64",
                // counts as 64-bit.
                if (architecture == null || architecture == "x86")
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// ソフトウェア使用開始日時の読み込み
        /// </summary>
        /// <param name="startDate">ソフトウェア使用開始日時</param>
        /// <returns>取得成功可否。true:成功。false:失敗</returns>
        private bool GetStartDate(ref DateTime startDate)
        {
            // result turns true only after a read that succeeds and also parses as a DateTime;
            // otherwise startDate keeps the caller's value.
            bool result = false;
            bool retVal = false;
            string strStartDate = string.Empty;

            try
            {
                // _local picks the access route: false reads through msg.ReadKey, true reads the
                // registry directly with ReadRegistryKey. Both routes use the same path, value
                // name and decode key.
                if (!_local)
                    retVal = msg.ReadKey(_SoftwarePass + "\\fssk\\diskmng\\.4", START_DATE_USE_NAME, "4", ref strStartDate, true);
                else
                    retVal = ReadRegistryKey(_SoftwarePass + "\\fssk\\diskmng\\.4", START_DATE_USE_NAME, "4", ref strStartDate, true);
                DateTime dtmStartDate;
                // All three must hold: the read succeeded, the text is non-empty, and
                // DateTime.TryParse accepts it under the current culture.
                if (retVal && !string.IsNullOrEmpty(strStartDate) && DateTime.TryParse(strStartDate, out dtmStartDate))
                {
                    startDate = dtmStartDate;
                    result = true;
                }
                // This runs whenever the read and the parse finish without an exception, even if
                // no date was found. The flag therefore reports whether the registry could be
                // reached, not whether a start date exists.
                _registryAccessReady = true;
            }
            catch
            {
                // Any exception during the read marks the registry as not ready and reports
                // failure.
                _registryAccessReady = false;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// ソフトウェア使用開始日時の読み込み
        /// </summary>
        /// <param name="startDate">ソフトウェア使用開始日時</param>
        /// <returns>取得成功可否。true:成功。false:失敗</returns>
        private bool GetStartDateDirect(ref DateTime startDate)
        {
            // Applies the same checks as GetStartDate, but reads through ReadRegistryKey whatever
            // _local is, and never changes _registryAccessReady.
            bool result = false;
            bool retVal = false;
            string strStartDate = string.Empty;

            try
            {
                retVal = ReadRegistryKey(_SoftwarePass + "\\fssk\\diskmng\\.4", START_DATE_USE_NAME, "4", ref strStartDate, true);
                DateTime dtmStartDate;
                if (retVal && !string.IsNullOrEmpty(strStartDate) && DateTime.TryParse(strStartDate, out dtmStartDate))
                {
                    startDate = dtmStartDate;
                    result = true;
                }
            }
            catch
            {
                // An exception leaves startDate as the caller passed it.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// セットアップキーの読み込み
        /// </summary>
        /// <param name="setupKey">setupキー</param>
        /// <returns>取得成功可否。true:成功。false:失敗</returns>
        private bool GetSetupKey(ref string setupKey)
        {
            // Traces entry at debug level before any registry access.
            APLog.Print("TRACE", APLog.LogLevel.Debug, "GetSetupKey()");

            bool result = false;
            string strSetupKey = string.Empty;
            bool retVal = false;
            try
            {
                // The route is chosen by _local as in GetStartDate; the value is decoded with
                // SETUP_KEY_DECODE_KEY.
                if (!_local)
                    retVal = msg.ReadKey(_SoftwarePass + "\\fssk\\diskmng\\.4", SETUP_KEY_USE_NAME, SETUP_KEY_DECODE_KEY, ref strSetupKey, true);
                else
                    retVal = ReadRegistryKey(_SoftwarePass + "\\fssk\\diskmng\\.4", SETUP_KEY_USE_NAME, SETUP_KEY_DECODE_KEY, ref strSetupKey, true);

                // An empty string counts as not found, so setupKey keeps its incoming value and
                // false is returned.
                if (retVal && !string.IsNullOrEmpty(strSetupKey))
                {
                    setupKey = strSetupKey;
                    result = true;
                }
                // Set on every pass that finishes without an exception, whether or not a key was
                // found.
                _registryAccessReady = true;
            }
            catch
            {
                _registryAccessReady = false;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// セットアップキーの読み込み
        /// </summary>
        /// <param name="setupKey">setupキー</param>
        /// <returns>取得成功可否。true:成功。false:失敗</returns>
        private bool GetSetupKeyDirect(ref string setupKey)
        {
            // Logs the same trace text as GetSetupKey, so the log does not show which of the two
            // ran.
            APLog.Print("TRACE", APLog.LogLevel.Debug, "GetSetupKey()");

            bool result = false;
            string strSetupKey = string.Empty;
            try
            {
                // Reads directly, ignoring _local. A failed read or an empty value leaves setupKey
                // unchanged and returns false, and _registryAccessReady is not touched.
                if (ReadRegistryKey(_SoftwarePass + "\\fssk\\diskmng\\.4", SETUP_KEY_USE_NAME, SETUP_KEY_DECODE_KEY, ref strSetupKey, true) && !string.IsNullOrEmpty(strSetupKey))
                {
                    setupKey = strSetupKey;
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// データベース情報生成に必要な情報読込み
        /// </summary>
        private bool GetInstallationInfoFromRegstry(ref InstallationInfo instrallationInfo)
        {
            // result becomes true only when a model code and a numeric destinations code are both
            // available at the end.
            bool result = false;
            bool retVal = false;
            string strModelCode = string.Empty;
            string strDestinationCode = string.Empty;

            try
            {
                // ModelCode
                if (!_local)
                    retVal = msg.ReadKey(_SoftwarePass + MPRD_INFO_USE_PASS, INSTALL_INFO_MODELCODE, (string)null, ref strModelCode, true);
                else
                    retVal = ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, INSTALL_INFO_MODELCODE, null, ref strModelCode, true);

                // A failed ModelCode read returns false here, before the destinations read, and
                // leaves _registryAccessReady as it was.
                if (!retVal)
                    return false;
                // An empty ModelCode skips the conversion, so any ModelCode already in
                // instrallationInfo stays in place.
                if (!string.IsNullOrEmpty(strModelCode))
                {
                    // The stored model code is decimal text and is rewritten as at least four
                    // lower-case hex digits, e.g. "513" gives 0x201, then "201", then "0201".
                    // Non-numeric text makes Convert.ToInt32 throw, and the catch turns that into
                    // false with the flag cleared.
                    int iTemp = Convert.ToInt32(strModelCode, 10);
                    // int型から16進文字列に変換する
                    string tempStr = Convert.ToString(iTemp, 16);
                    // 変換した16進文字列の桁数が4桁に満たない場合は、足りない桁数分 0 を前に付けて4桁にする
                    tempStr = tempStr.PadLeft(4, '0');
                    instrallationInfo.ModelCode = tempStr;
                }
                // Destinations
                if (!_local)
                    retVal = msg.ReadKey(_SoftwarePass + MPRD_INFO_USE_PASS, INSTALL_INFO_DESTINATIONSCODE, (string)null, ref strDestinationCode, true);
                else
                    retVal = ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, INSTALL_INFO_DESTINATIONSCODE, null, ref strDestinationCode, true);

                // A failed destinations read also returns false before the flag is set, with
                // ModelCode possibly already filled in.
                if (!retVal)
                    return false;
                int iTemp1 = 0;
                // DestinationsCode is overwritten only when the text parses as an int.
                if (int.TryParse(strDestinationCode, out iTemp1))
                    instrallationInfo.DestinationsCode = iTemp1;

                // Success needs a non-empty ModelCode, whether from this call or carried in by the
                // caller, and a destinations code that parses as an int.
                if (!string.IsNullOrEmpty(instrallationInfo.ModelCode) && int.TryParse(strDestinationCode, out iTemp1))
                    result = true;
                _registryAccessReady = true;
            }
            catch
            {
                // Any exception during either read or the conversion clears the ready flag and
                // reports failure.
                _registryAccessReady = false;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// データベース情報生成に必要な情報読込み
        /// </summary>
        private bool GetInstallationInfoFromRegstryDirect(ref InstallationInfo instrallationInfo)
        {
            // Same steps as GetInstallationInfoFromRegstry, always through ReadRegistryKey and
            // without touching _registryAccessReady.
            bool result = false;
            string strModelCode = string.Empty;
            string strDestinationCode = string.Empty;

            try
            {
                // ModelCode
                if (!ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, INSTALL_INFO_MODELCODE, null, ref strModelCode, true))
                    return false;
                if (!string.IsNullOrEmpty(strModelCode))
                {
                    int iTemp = 0;
                    // Unlike the non-Direct version, a non-numeric model code returns false
                    // through TryParse instead of through an exception.
                    if (!int.TryParse(strModelCode, out iTemp))
                        return false;
                    // int型から16進文字列に変換する
                    string tempStr = Convert.ToString(iTemp, 16);
                    // 変換した16進文字列の桁数が4桁に満たない場合は、足りない桁数分 0 を前に付けて4桁にする
                    tempStr = tempStr.PadLeft(4, '0');
                    // Same decimal-to-hex form as the non-Direct version, e.g. 513 is stored as
                    // "0201".
                    instrallationInfo.ModelCode = tempStr;
                }

                // Destinations
                if (!ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, INSTALL_INFO_DESTINATIONSCODE, null, ref strDestinationCode, true))
                    return false;
                // As in the non-Direct version, a non-numeric destinations code leaves
                // DestinationsCode unchanged and makes the method return false.
                int iTemp1 = 0;
                if (int.TryParse(strDestinationCode, out iTemp1))
                    instrallationInfo.DestinationsCode = iTemp1;

                if (!string.IsNullOrEmpty(instrallationInfo.ModelCode) && int.TryParse(strDestinationCode, out iTemp1))
                    result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// データベース情報生成に必要な情報読込み
        /// </summary>
        private bool GetInstallationInfoFromXml(ref InstallationInfo instrallationInfo)
        {
            // Fills EncryptedVersion and ProductCategory from ConstantManager settings; an empty
            // setting keeps whatever value instrallationInfo already held.
            bool result = false;
            string strEncryptedVersion = string.Empty;
            string strProductCategory = string.Empty;

            try
            {
                // EncryptedVersion
                strEncryptedVersion = ConstantManager.Instance.GetAsString(INSTALL_INFO_ENCRYPTEDVERSION_KEY_NAME);
                if (!string.IsNullOrEmpty(strEncryptedVersion))
                    instrallationInfo.EncryptedVersion = strEncryptedVersion;

                // ProductCategory
                strProductCategory = ConstantManager.Instance.GetAsString(INSTALL_INFO_PRODUCTCATEGORY_KEY_NAME);
                if (!string.IsNullOrEmpty(strProductCategory))
                    instrallationInfo.ProductCategory = strProductCategory;

                // Both fields must end up non-empty, whether newly read or carried in by the
                // caller.
                if (!(string.IsNullOrEmpty(instrallationInfo.EncryptedVersion)) && !(string.IsNullOrEmpty(instrallationInfo.ProductCategory)))
                    result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// MPRDID情報の読み込み
        /// </summary>
        /// <param name="strMPRDInfo">MPRDID情報</param>
        /// <returns>取得成功可否。true:成功。false:失敗</returns>
        private bool GetMPRIDInfo(ref string strMPRDInfo)
        {
            // Tries the primary MPRD path first, then a fallback path, and copies a value found
            // only at the fallback back to the primary path.
            bool result = false;
            bool retVal = false;
            string strMPRD = string.Empty;
            try
            {
                // Reads the MPRD value under _SoftwarePass plus MPRD_INFO_USE_PASS, decoding it
                // with _setupKey.
                if (!_local)
                    retVal = msg.ReadKey(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME, _setupKey, ref strMPRD, true);
                else
                    retVal = ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME, _setupKey, ref strMPRD, true);

                if (retVal && !string.IsNullOrEmpty(strMPRD))
                    strMPRDInfo = strMPRD;

                // The check is on strMPRDInfo, not strMPRD, so a non-empty value passed in by the
                // caller also counts as success even if the read finds nothing.
                if (!string.IsNullOrEmpty(strMPRDInfo))
                {
                    result = true;
                }

                // レジストリのMPRD情報パスを見てみる
                if (!result)
                {
                    // As a fallback, the same value name is read under the
                    // MPRD_INFO_USE_PASS_AS2M00 path with the same decode key.
                    if (!_local)
                        retVal = msg.ReadKey(_SoftwarePass + MPRD_INFO_USE_PASS_AS2M00, MPRD_INFO_USE_NAME, _setupKey, ref strMPRD, true);
                    else
                        retVal = ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS_AS2M00, MPRD_INFO_USE_NAME, _setupKey, ref strMPRD, true);

                    if (retVal && !string.IsNullOrEmpty(strMPRD))
                        strMPRDInfo = strMPRD;

                    if (!string.IsNullOrEmpty(strMPRDInfo))
                    {
                        //コピーしてやる
                        try
                        {
                            // Writes the fallback value to the primary path with _setupKey, so a
                            // later read of the primary path finds it. A write exception is caught
                            // here and does not turn the result into failure.
                            if (!_local)
                                msg.Call(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME, strMPRDInfo, _setupKey, true);
                            else
                                WriteRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME, strMPRDInfo, _setupKey, true);
                        }
                        catch
                        {
                            _registryAccessReady = false;
                        }
                        // The value is reported as found whether or not the copy was written.
                        result = true;
                    }
                }
                _registryAccessReady = true;
            }
            catch
            {
                // An exception during either read returns false with the ready flag cleared.
                _registryAccessReady = false;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// MPRDID情報の読み込み
        /// </summary>
        /// <param name="strMPRDInfo">MPRDID情報</param>
        /// <returns>取得成功可否。true:成功。false:失敗</returns>
        private bool GetMPRIDInfoDirect(ref string strMPRDInfo)
        {
            // Reads the primary path only, with no fallback and no copy, through ReadRegistryKey
            // whatever _local is.
            bool result = false;
            string strMPRD = string.Empty;
            try
            {
                if (ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME, _setupKey, ref strMPRD, true) && !string.IsNullOrEmpty(strMPRD))
                    strMPRDInfo = strMPRD;

                // As in GetMPRIDInfo, a non-empty incoming strMPRDInfo counts as success even when
                // the read fails.
                if (!string.IsNullOrEmpty(strMPRDInfo))
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// レジストリからベースキー情報取得処理
        /// </summary>
        private bool GetRegistKeyInfoMain(ref List<RegistKeyInfoMain> lRegistKeyInfoMain)
        {
            // Reads the entries for MAIN_TYPE_NAME and then MAIN_TYPE_NAME2 into the caller's
            // list. After each successful read, every item in that list is appended to
            // _lRegistKeyInfoMain.
            if (GetRegistKeyInfoMain(ref lRegistKeyInfoMain, MAIN_TYPE_NAME))
            {
                foreach (RegistKeyInfoMain registKeyInfoMain in lRegistKeyInfoMain)
                {
                    _lRegistKeyInfoMain.Add(registKeyInfoMain);
                }
            }
            else
            {
                // A failed first read empties _lRegistKeyInfoMain before the second type name is
                // tried.
                _lRegistKeyInfoMain.Clear();
            }

            if (GetRegistKeyInfoMain(ref lRegistKeyInfoMain, MAIN_TYPE_NAME2))
            {
                foreach (RegistKeyInfoMain registKeyInfoMain in lRegistKeyInfoMain)
                {
                    _lRegistKeyInfoMain.Add(registKeyInfoMain);
                }
            }

            // Returns true whatever either read did; callers learn the outcome only from the
            // lists.
            return true;
        }
        /// <summary>
        /// レジストリからベースキー情報取得処理
        /// </summary>
        private bool GetRegistKeyInfoMain(ref List<RegistKeyInfoMain> lRegistKeyInfoMain, string typeName)
        {
            bool result = false;
            bool retVal = false;
            string strProduct = string.Empty;
            string strProductDay = string.Empty;
            string strRegistrationNo = string.Empty;
            string strProductTypeNo = string.Empty;
            string strProductDate = string.Empty;
            // One entry object is built per call; it is added to the caller's list only when
            // result ends up true.
            RegistKeyInfoMain registKeyInfoMain = new RegistKeyInfoMain();

            try
            {
                // Reads the combined registration string for typeName from the
                // PRODUCT_TYPE_PASS_NO path, decoding it with _setupKey.
                if (!_local)
                    retVal = msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName, _setupKey, ref strProduct, true);
                else
                    retVal = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName, _setupKey, ref strProduct, true);
                if (retVal)
                {
                    // Strings of 12 characters or fewer are ignored. For longer ones, the first 12
                    // characters are the registration number and the rest the type number, e.g.
                    // "ABCDEF1234561" splits into "ABCDEF123456" and "1".
                    if (!(string.IsNullOrEmpty(strProduct)) && (strProduct.Length > 12))
                    {
                        //登録番号取得
                        strRegistrationNo = strProduct.Substring(0, 12);
                        //登録番号種別取得
                        strProductTypeNo = strProduct.Substring(12, (strProduct.Length - 12));
                    }
                    // The registration date text comes from the PRODUCT_TYPE_PASS_DAY path under
                    // the same typeName, and is read only if the first read succeeded.
                    if (!_local)
                        retVal = msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName, _setupKey, ref strProductDay, true);
                    else
                        retVal = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName, _setupKey, ref strProductDay, true);
                    if (retVal && !(string.IsNullOrEmpty(strProductDay)))
                    {
                        strProductDate = strProductDay;
                    }
                }

                //登録番号、登録番号種別、登録日情報が取得できていることを確認
                if (!(string.IsNullOrEmpty(strRegistrationNo)) && !(string.IsNullOrEmpty(strProductTypeNo)) && !(string.IsNullOrEmpty(strProductDate)))
                {
                    // Reached only when the registration number, type number and date text are all
                    // non-empty; otherwise result stays false and nothing is added.
                    string strLikenssKey = string.Empty;
                    // Derives the registration key from the 12-character number. If that fails, an
                    // empty key is stored, but the entry is still built.
                    if (GetRegistKeyFromRegistrationNo(strRegistrationNo, ref strLikenssKey))
                    {
                        //登録番号からRegistKeyを算出
                        registKeyInfoMain.RegistKey = strLikenssKey;
                    }
                    else
                    {
                        registKeyInfoMain.RegistKey = string.Empty;
                    }
                    //登録番号格納
                    registKeyInfoMain.RegistrationNo = strRegistrationNo;

                    //モデルコード取得
                    string strModelCode = string.Empty;
                    // The entry is dropped, with result left false, when no model code comes from
                    // the registration number or no main info exists for that model code.
                    if (GetModelCodeFromRegistrationNo(strRegistrationNo, ref strModelCode))
                    {
                        string strProductNo = string.Empty;
                        int iCategory = 0;
                        int iSoftCategory = 0;
                        int iDestinations = 0;

                        //モデルコードから製品型式、カテゴリ、ソフトカテゴリ、仕向地情報を出す
                        if (GetMainInfoFromModelCode(strModelCode, ref strProductNo, ref iCategory, ref iSoftCategory, ref iDestinations))
                        {
                            registKeyInfoMain.ProductNo = strProductNo;
                            registKeyInfoMain.Category = iCategory;
                            registKeyInfoMain.SoftCategory = iSoftCategory;
                            registKeyInfoMain.Destinations = iDestinations;

                            //登録番号種別が１であれば恒久版。それ以外は制限版
                            if (strProductTypeNo == PRODUCT_VALUE)
                            {
                                // A permanent type is accepted unless the model's category is
                                // ModelInfo.Native; the date text is not parsed in this branch, so
                                // RegistrationDate keeps its default.
                                if (registKeyInfoMain.Category == (int)ModelInfo.Native)
                                {
                                    result = false;
                                }
                                else
                                {
                                    result = true;
                                }
                            }
                            else
                            {
                                DateTime dtmProductDate;
                                // Any other type is a limited licence: the date must parse, and a
                                // ModelInfo.Demo category is rejected. A date that does not parse
                                // leaves result false.
                                if (DateTime.TryParse(strProductDate, out dtmProductDate))
                                {
                                    registKeyInfoMain.RegistrationDate = dtmProductDate;
                                    if (registKeyInfoMain.Category == (int)ModelInfo.Demo)
                                    {
                                        result = false;
                                    }
                                    else
                                    {
                                        result = true;
                                    }
                                }
                            }
                            // Accepted entries are marked LicenceStatus.Normal and added to the
                            // caller's list, not directly to _lRegistKeyInfoMain.
                            if (result)
                            {
                                //正式版
                                registKeyInfoMain.RegistrationExistence = (int)LicenceStatus.Normal;
                                lRegistKeyInfoMain.Add(registKeyInfoMain);
                            }

                        }
                    }
                }
                // Set on any pass that finishes without an exception, even when no entry was
                // accepted.
                _registryAccessReady = true;
            }
            catch
            {
                _registryAccessReady = false;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// レジストリからベースキー情報取得処理
        /// </summary>
        private bool GetRegistKeyInfoMainDirect(ref List<RegistKeyInfoMain> lRegistKeyInfoMain)
        {
            // Reads both type names through ReadRegistryKey and adds only items not already
            // contained in the caller's list.
            if (GetRegistKeyInfoMainDirect(ref lRegistKeyInfoMain, MAIN_TYPE_NAME))
            {
                foreach (RegistKeyInfoMain registKeyInfoMain in lRegistKeyInfoMain)
                {
                    if (!(lRegistKeyInfoMain.Contains(registKeyInfoMain)))
                        lRegistKeyInfoMain.Add(registKeyInfoMain);
                }
            }
            else
            {
                // A failed first read clears _lRegistKeyInfoMain, not the caller's list.
                _lRegistKeyInfoMain.Clear();
            }

            if (GetRegistKeyInfoMainDirect(ref lRegistKeyInfoMain, MAIN_TYPE_NAME2))
            {
                foreach (RegistKeyInfoMain registKeyInfoMain in lRegistKeyInfoMain)
                {
                    if (!(lRegistKeyInfoMain.Contains(registKeyInfoMain)))
                        lRegistKeyInfoMain.Add(registKeyInfoMain);
                }
            }
            else
            {
                // Unlike GetRegistKeyInfoMain, a failed read for MAIN_TYPE_NAME2 makes this
                // overload return false.
                return false;
            }
            return true;
        }
        #endregion

        #region publicメソッド
        /// <summary>
        /// 登録番号からCreateRegistKey情報取得
        /// </summary>
        public bool GetRegistKeyFromRegistrationNo(string strRegistrationNo, ref string strRegistKey)
        {
            bool result = false;
            try
            {
                // Each fixed demo registration number maps straight to its stored demo key, with
                // no computation.
                switch (strRegistrationNo)
                {
                    case DEMO_REGISTRATIONNO_ASM200:
                        strRegistKey = DEMO_REGISTKEY_ASM200;
                        return true;
                    case DEMO_REGISTRATIONNO_ASM20:
                        strRegistKey = DEMO_REGISTKEY_ASM20;
                        return true;
                    case DEMO_REGISTRATIONNO_ASM300:
                        strRegistKey = DEMO_REGISTKEY_ASM300;
                        return true;
                    case DEMO_REGISTRATIONNO_ASM30:
                        strRegistKey = DEMO_REGISTKEY_ASM30;
                        return true;
                    case DEMO_REGISTRATIONNO_ASE202:
                        strRegistKey = DEMO_REGISTKEY_ASE202;
                        return true;
                    case DEMO_REGISTRATIONNO_ASE203:
                        strRegistKey = DEMO_REGISTKEY_ASE203;
                        return true;
                    case DEMO_REGISTRATIONNO_ASE204:
                        strRegistKey = DEMO_REGISTKEY_ASE204;
                        return true;
                    case DEMO_REGISTRATIONNO_ASE250:
                        strRegistKey = DEMO_REGISTKEY_ASE250;
                        return true;
                    case DEMO_REGISTRATIONNO_ZENTELIX:
                        strRegistKey = DEMO_REGISTKEY_ZENTELIX;
                        return true;
                    case DEMO_REGISTRATIONNO_FACESEARCH:
                        strRegistKey = DEMO_REGISTKEY_FACESEARCH;
                        return true;
                    case DEMO_REGISTRATIONNO_ASE205:
                        strRegistKey = DEMO_REGISTKEY_ASE205;
                        return true;
                    case DEMO_REGISTRATIONNO_HEATMAP:
                        strRegistKey = DEMO_REGISTKEY_HEATMAP;
                        return true;
                    case DEMO_REGISTRATIONNO_POS:
                        strRegistKey = DEMO_REGISTKEY_POS;
                        return true;
                    case DEMO_REGISTRATIONNO_ASE251:
                        strRegistKey = DEMO_REGISTKEY_ASE251;
                        return true;
                    default:
                        // Any other number must be exactly 12 characters, split into two
                        // 6-character hex halves. Non-hex characters make Convert.ToInt32 throw,
                        // which the catch returns as false.
                        if (strRegistrationNo.Length != 12)
                            return false;
                        // Each half holds at most 24 bits: "000001" gives 1, which is written as
                        // 23 zeros followed by a 1 once padded to 24 binary characters.
                        int iRegistrationNo = Convert.ToInt32(strRegistrationNo.Substring(0, 6), 16);
                        int iRegistTime = Convert.ToInt32(strRegistrationNo.Substring(6, 6), 16);
                        //1活性化キー計算１
                        string strTemp1 = Convert.ToString(iRegistrationNo, 2).PadLeft(24, '0');
                        string strTemp2 = Convert.ToString(iRegistTime, 2).PadLeft(24, '0');
                        // The two loops below turn each 24-character binary string into six hex
                        // digits. Each chunk is rearranged, then written four bits at a time as
                        // single hex digits.
                        string strLicenceKeyKeyTemp1 = string.Empty;
                        string strLicenceKeyKeyTemp2 = string.Empty;

                        // Three chunks, spaced EIGHT characters apart, are taken from the first
                        // half.
                        for (int i = 0, j = 0; i < 3; i++, j += EIGHT)
                        {
                            //１、8bitのレジストレーションナンバを取得
                            //２、ビットを右シフトさせMSBを移動したビットのLSBとする
                            //３、LSB側4bitとの値なる整数値を取得しそれを文字列する
                            //４、MSB側4bitとの値なる整数値を取得し文字列位置より2番目に付加する
                            string strTemp = strTemp1.Substring(j, EIGHT);
                            // The character at index SEVEN is moved in front of the first SEVEN
                            // characters of the chunk.
                            string strExchangeCode = strTemp.Substring(SEVEN, 1) + strTemp.Substring(0, SEVEN);
                            string strLsb4BitCode = strExchangeCode.Substring(0, 4);
                            string strMsb44BitCode = strExchangeCode.Substring(4, 4);
                            // Each four-character group is parsed as binary and written as one hex
                            // digit, e.g. "1000" gives "8" and "0000" gives "0". Four bits are at
                            // most 15, so every pass adds exactly two digits and the loop yields
                            // six.
                            string strErrorMessageRelease1 = Convert.ToString(Convert.ToInt32(strLsb4BitCode, 2), 16);
                            string strErrorMessageRelease2 = Convert.ToString(Convert.ToInt32(strMsb44BitCode, 2), 16);
                            strLicenceKeyKeyTemp1 = strLicenceKeyKeyTemp1 + strErrorMessageRelease1 + strErrorMessageRelease2;
                        }

                        //２活性化キー計算１
                        for (int i = 0, j = 0; i < 3; i++, j += EIGHT)
                        {
                            // Applies the same transform to the second half of the registration
                            // number.
                            string strTemp = strTemp2.Substring(j, EIGHT);
                            string strExchangeCode = strTemp.Substring(SEVEN, 1) + strTemp.Substring(0, SEVEN);
                            string strLsb4BitCode = strExchangeCode.Substring(0, 4);
                            string strMsb44BitCode = strExchangeCode.Substring(4, 4);
                            string strErrorMessageRelease1 = Convert.ToString(Convert.ToInt32(strLsb4BitCode, 2), 16);
                            string strErrorMessageRelease2 = Convert.ToString(Convert.ToInt32(strMsb44BitCode, 2), 16);
                            strLicenceKeyKeyTemp2 = strLicenceKeyKeyTemp2 + strErrorMessageRelease1 + strErrorMessageRelease2;
                        }
                        // Six hex digits are at most 0xFFFFFF, which is 16777215, so each value
                        // fits the eight decimal digits it is padded to below.
                        int iLsb8BitNo = Convert.ToInt32(strLicenceKeyKeyTemp1, 16);
                        int iMsb8BitNo = Convert.ToInt32(strLicenceKeyKeyTemp2, 16);
                        // The first half's decimal text becomes the first eight characters of the
                        // key. The second half's text supplies the check sum and the last six
                        // characters.
                        string errorMessageRelease1 = Convert.ToString(iLsb8BitNo, 10).PadLeft(8, '0');
                        string strErrorMessage = Convert.ToString(iMsb8BitNo, 10).PadLeft(8, '0');

                        //桁加算値を算出
                        //上位1桁を第１ワード、第２ワードはSumValueで置き換える
                        string strEfficientFigureDigitDigit1 = strErrorMessage.Substring(2, 1);
                        string strEfficientFigureDigitDigit2 = strErrorMessage.Substring(3, 1);
                        string strEfficientFigureDigitDigit3 = strErrorMessage.Substring(4, 1);
                        string strEfficientFigureDigitDigit4 = strErrorMessage.Substring(5, 1);
                        string strEfficientFigureDigitDigit5 = strErrorMessage.Substring(6, 1);
                        string strEfficientFigureDigitDigit6 = strErrorMessage.Substring(7, 1);
                        // The digits at positions 2 to 7 of the second half are summed, e.g.
                        // "00123456" gives 1+2+3+4+5+6 = 21. Six decimal digits sum to at most 54,
                        // the upper bound checked below.
                        int iEfficientFigureDigit = 0;
                        int iLicenceKeyKey = 0;
                        int iTemp1, iTemp2, iTemp3, iTemp4, iTemp5;

                        // If any digit fails to parse, the sum stays 0.
                        if (int.TryParse(strEfficientFigureDigitDigit1, out iTemp1) && int.TryParse(strEfficientFigureDigitDigit2, out iTemp2) && int.TryParse(strEfficientFigureDigitDigit3, out iTemp3) &&
                            int.TryParse(strEfficientFigureDigitDigit4, out iTemp4) && int.TryParse(strEfficientFigureDigitDigit5, out iTemp5) && int.TryParse(strEfficientFigureDigitDigit6, out iEfficientFigureDigit))
                        {
                            iLicenceKeyKey = iTemp1 + iTemp2 + iTemp3 + iTemp4 + iTemp5 + iEfficientFigureDigit;
                        }

                        //第３ワードを各桁加算値で置き換える
                        int checkDigitMax = 54;
                        int intCheckDigitMin = 0;
                        if (iLicenceKeyKey < intCheckDigitMin || iLicenceKeyKey > checkDigitMax)
                            return false;

                        //第2ワード計算処理
                        string iCognitiveRankValue = strErrorMessage.Substring(0, 2);
                        // The first two digits plus the digit sum form the two-digit middle field;
                        // with "00123456" that is 0 + 21 = 21.
                        int iCognitiveRank = 0;
                        int iSumValue = 0;

                        if (int.TryParse(iCognitiveRankValue, out iCognitiveRank))
                            iSumValue = iCognitiveRank + iLicenceKeyKey;

                        int newWordLimitMax = 99;
                        int newWordLimitMin = 0;
                        // Sums outside 0 to 99 would not fit the two-digit "00" format, so they
                        // are rejected.
                        if (iSumValue < newWordLimitMin || iSumValue > newWordLimitMax)
                            return false;

                        //算出したレジストキーを返却する
                        string strCreatedKey = errorMessageRelease1 + iSumValue.ToString("00") + strErrorMessage.Substring(2, 6);
                        // Eight digits, two formatted digits and six copied digits make 16
                        // characters, e.g. "00000128" with "00123456" yields "0000012821123456".
                        if (strCreatedKey.Length == 16)
                        {
                            strRegistKey = strCreatedKey.ToUpper();
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                        return result;
                }
            }
            catch
            {
                // Any exception during parsing or conversion reports failure and leaves
                // strRegistKey unchanged.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// RegistKey情報リストからオプション対象の登録機能取得
        /// </summary>
        public bool GetRegistedFunctionFromRegistKeyInfoOption(int selectFunction, ref int FunctionNum)
        {
            // Counts the option entries whose Function equals selectFunction. FunctionNum receives
            // the count even when it is 0, and true means at least one entry matched.
            bool result = false;
            //本数の初期化
            int iCount = 0;

            try
            {
                //引数で指定された機能がオプションリストにあるか調べて指定機能の本数を算出する
                foreach (RegistKeyInfoOption registKeyInfoOption in _lRegistKeyInfoOption)
                {
                    if (selectFunction == registKeyInfoOption.Function)
                    {
                        iCount++;
                    }
                }
                //算出した本数を返却する
                FunctionNum = iCount;
                if (iCount != 0)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 試用版を使用しても良いか流用期限チェック
        /// </summary>
        /// <param name="checkdate">試用版登録日</param>
        /// <param name="remainDays">　残日数　</param>
        /// <returns>試用期間を経過している試用版ライセンスの場合 false</returns>
        public bool CheckRegistKeyPeriod(DateTime checkdate, ref int remainDays)
        {
            // true only when the current local time is after checkdate and fewer than SAMPLE_DAYS
            // whole days have passed since.
            bool result = false;
            try
            {
                //開始日時と現在時刻を比較
                DateTime nowTime = DateTime.Now;
                // A checkdate equal to or later than now returns false and leaves remainDays
                // unchanged.
                if (nowTime > checkdate)
                {
                    TimeSpan ts = nowTime - checkdate;
                    // ts.Days counts whole elapsed days, e.g. 10 days and 23 hours count as 10,
                    // giving remainDays = SAMPLE_DAYS - 10. On the last valid day remainDays is 1.
                    if (ts.Days >= ZERO && ts.Days < SAMPLE_DAYS)
                    {
                        remainDays = SAMPLE_DAYS - ts.Days;
                        result = true;
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        #region 追加メソッド
        /// <summary>
        /// 登録情報追加
        /// </summary>
        public bool AddRegistKeyInfo(string registrationNo, string modelNo, string RegistKey, int registrationExistence, int select, DateTime registrationDate)
        {
            // select 0 or 1 adds a base entry, and 2 or 3 an option entry; any other value adds
            // nothing. Every path that does not throw returns true, including when the model-code
            // lookup fails and nothing is added.
            try
            {
                if (select == 0 || select == 1)
                {
                    RegistKeyInfoMain registKeyInfoMain = new RegistKeyInfoMain();
                    string strProductNo = string.Empty;
                    int iCategory = 0;
                    int iSoftCategory = 0;
                    int iDestinations = 0;

                    // Product number, category, soft category and destinations all come from the
                    // model code, while the caller's registrationNo and RegistKey are stored as
                    // given.
                    if (GetMainInfoFromModelCode(modelNo, ref strProductNo, ref iCategory, ref iSoftCategory, ref iDestinations))
                    {
                        registKeyInfoMain.RegistKey = RegistKey;
                        registKeyInfoMain.RegistrationNo = registrationNo;

                        registKeyInfoMain.ProductNo = strProductNo;
                        registKeyInfoMain.Category = iCategory;
                        registKeyInfoMain.SoftCategory = iSoftCategory;
                        registKeyInfoMain.Destinations = iDestinations;

                        // DateTime.MinValue marks "no date" and is replaced by the current time.
                        if (registrationDate.CompareTo(DateTime.MinValue) == 0)
                        {
                            //ダミー日時を指定している場合は今の日時を設定する
                            registKeyInfoMain.RegistrationDate = DateTime.Now;
                        }
                        else
                        {
                            registKeyInfoMain.RegistrationDate = registrationDate;
                        }
                        registKeyInfoMain.RegistrationExistence = registrationExistence;

                        _lRegistKeyInfoMain.Add(registKeyInfoMain);
                    }
                }
                else if (select == 2 || select == 3)
                {
                    RegistKeyInfoOption registKeyInfoOption = new RegistKeyInfoOption();
                    string strProductNo = string.Empty;
                    int iCategory = 0;
                    int iFunction = 0;
                    int iDestinations = 0;

                    // Option entries use GetOptionInfoFromModelCode, which yields a function
                    // number instead of a soft category; the destinations value it returns is not
                    // stored.
                    if (GetOptionInfoFromModelCode(modelNo, ref strProductNo, ref iCategory, ref iFunction, ref iDestinations))
                    {
                        registKeyInfoOption.RegistKey = RegistKey;
                        registKeyInfoOption.RegistrationNo = registrationNo;

                        registKeyInfoOption.ProductNo = strProductNo;
                        registKeyInfoOption.Category = iCategory;
                        registKeyInfoOption.Function = iFunction;
                        // Option entries are stamped with the current time, so registrationDate is
                        // not used for them.
                        registKeyInfoOption.RegistrationDate = DateTime.Now;
                        registKeyInfoOption.RegistrationExistence = registrationExistence;

                        _lRegistKeyInfoOption.Add(registKeyInfoOption);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 条件から正式登録情報削除
        /// </summary>
        public bool DeleteRegistKeyInfo(string registKey, string registDate, int deleteType)
        {
            // Searches the base list first and the option list only if nothing matched there. At
            // most one entry is removed: the first whose RegistrationExistence equals deleteType
            // and whose key and date match.
            try
            {
                //引数で指定されたRegistKey情報ベースキー情報リストから削除する（MainInfo_Demo）
                foreach (RegistKeyInfoMain item in _lRegistKeyInfoMain)
                {

                    if (deleteType != item.RegistrationExistence)
                        continue;

                    // An empty registDate matches on the key alone.
                    if (string.IsNullOrEmpty(registDate))
                    {
                        if (item.RegistKey == registKey)
                        {
                            _lRegistKeyInfoMain.Remove(item);
                            // Returning right after Remove means the enumeration does not continue
                            // over the changed list.
                            return true;
                        }
                    }
                    else
                    {
                        if (item.RegistKey == registKey)
                        {
                            DateTime itemTime = item.RegistrationDate;
                            // Otherwise registDate must equal the entry's DateTime.ToString()
                            // text. That text follows the current culture, so the caller has to
                            // format the date the same way.
                            if (itemTime.ToString() == registDate)
                            {
                                _lRegistKeyInfoMain.Remove(item);
                                return true;
                            }
                        }
                    }
                }

                //引数で指定されたRegistKey情報オプションキー情報リストから削除する（OptionInfo_Demo）
                foreach (RegistKeyInfoOption item in _lRegistKeyInfoOption)
                {
                    if (deleteType != item.RegistrationExistence)
                        continue;

                    if (string.IsNullOrEmpty(registDate))
                    {
                        if (item.RegistKey == registKey)
                        {
                            _lRegistKeyInfoOption.Remove(item);
                            return true;
                        }
                    }
                    else
                    {
                        if (item.RegistKey == registKey)
                        {
                            DateTime itemTime = item.RegistrationDate;
                            if (itemTime.ToString() == registDate)
                            {
                                _lRegistKeyInfoOption.Remove(item);
                                return true;
                            }
                        }
                    }
                }
                // false when no entry in either list matched.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 条件から正式登録情報削除
        /// </summary>
        public bool DeleteRegistKeyInfoMain(RegistKeyInfoMain registKey, int deleteType)
        {
            try
            {
                //引数で指定されたRegistKey情報ベースキー情報リストから削除する（MainInfo_Demo）
                foreach (RegistKeyInfoMain item in _lRegistKeyInfoMain)
                {
                    // Returns true at the first entry whose status, key and exact RegistrationDate
                    // all match, and false if none match.
                    if (deleteType == item.RegistrationExistence && item.RegistKey == registKey.RegistKey && item.RegistrationDate == registKey.RegistrationDate)
                    {
                        _lRegistKeyInfoMain.Remove(registKey);
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 条件から正式登録情報削除
        /// </summary>
        public bool DeleteRegistKeyInfoOption(RegistKeyInfoOption registKey, int deleteType)
        {
            try
            {
                //引数で指定されたRegistKey情報オプションキー情報リストから削除する
                foreach (RegistKeyInfoOption item in _lRegistKeyInfoOption)
                {
                    // Same matching rule as DeleteRegistKeyInfoMain, applied to the option list.
                    if (deleteType == item.RegistrationExistence && item.RegistKey == registKey.RegistKey && item.RegistrationDate == registKey.RegistrationDate)
                    {
                        _lRegistKeyInfoOption.Remove(registKey);
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// 新規登録情報取得
        /// </summary>
        public bool GetOptionInfoCountFromRegistKeyInfoOptionList(ref int nMaxRecorder, ref int nMaxCamera, ref int nMaxEncorder, ref int nMaxNetworkMic)
        {
            //初期化
            string strRegistKey = string.Empty;
            string strProductCode = string.Empty;
            string strSoftCategory = string.Empty;
            string strDestinationsCode = string.Empty;
            int iProductCode = 0;
            int iLicenceCnt = 0;
            bool result = false;
            // RecorderLicense raises the ceilings: each unit adds one more MAX_RECORDER to the
            // recorder ceiling, so a value of 1 gives MAX_RECORDER * 2.
            int iMaxRecorder_Ext = ConstantManager.Instance.GetAsInt("RecorderLicense");

            int iwMaxRecorder = 0;
            int iwMaxCamera = 0;
            int iwMaxEncorder = 0;
            int iwMaxNetworkMic = 0;

            // Above 4, only the recorder ceiling grows. The camera, encoder and mic ceilings are
            // 0, so any of those counts that reaches its floor is then set to 0 by the clamps
            // below.
            if (iMaxRecorder_Ext > 4)
            {
                iwMaxRecorder = (MAX_RECORDER) + (MAX_RECORDER * iMaxRecorder_Ext);
                iwMaxCamera = 0;
                iwMaxEncorder = 0;
                iwMaxNetworkMic = 0;
            }
            else
            {
                iwMaxRecorder = (MAX_RECORDER) + (MAX_RECORDER * iMaxRecorder_Ext);
                // At 4 or below, the camera and mic ceilings are 256 * (1 + RecorderLicense), e.g.
                // 768 for a value of 2.
                iwMaxCamera = 256 + (256 * iMaxRecorder_Ext);
                iwMaxEncorder = (MAX_ENCORDER) + (MAX_ENCORDER * iMaxRecorder_Ext);
                iwMaxNetworkMic = 256 + (256 * iMaxRecorder_Ext);
            }

            iLicenceCnt = 0;//正式ライセンスの数ではなく、正式ライセンスで対応しているモデルの数。

            int iModelCode = 0;
            try
            {
                // If no model code has been loaded yet, it is read from the registry, converted to
                // four-digit hex as in GetInstallationInfoFromRegstry, and stored back into
                // _instrallationInfo.
                if (string.IsNullOrEmpty(_instrallationInfo.ModelCode))
                {
                    string strModelCode = string.Empty;
                    ReadRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, INSTALL_INFO_MODELCODE, null, ref strModelCode, true);
                    _instrallationInfo.ModelCode = Convert.ToString(int.Parse(strModelCode), 16).PadLeft(4, '0');
                }
                // The hex model code is parsed back to an int for the switch, e.g. "0201" gives
                // 513. Any failure is only logged and leaves iModelCode at 0, which matches no
                // case.
                iModelCode = int.Parse(_instrallationInfo.ModelCode, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception ex)
            {
                APLog.Print("TRACE", APLog.LogLevel.Debug, "LicenceKeyManage():GetOptionInfoCountFromRegistKeyInfoOptionList:ModelCode(" + _instrallationInfo.ModelCode + ") " + ex.ToString());
            }

            try
            {
                // _lASE203Code is rebuilt on each call, and the switch fills it with the option
                // product codes that count toward extra capacity for this base model.
                _lASE203Code.Clear();
                //ベースモデルからカウント数取得する ライセンス数分×MAX_RECORDER
                switch (iModelCode)
                {
                    // Cases are decimal forms of hex model codes; 513 is "0201".
                    case 513:
                        _lASE203Code.Add(801);
                        _lASE203Code.Add(806);
                        _lASE203Code.Add(807);
                        break;
                    case 518:
                    case 561:
                        _lASE203Code.Add(801);
                        _lASE203Code.Add(806);
                        _lASE203Code.Add(802);
                        _lASE203Code.Add(805);
                        _lASE203Code.Add(803);
                        _lASE203Code.Add(807);
                        break;
                    case 514:
                    case 517:
                    case 563:
                    case 564:
                        _lASE203Code.Add(806);
                        _lASE203Code.Add(802);
                        _lASE203Code.Add(805);
                        break;
                    case 515:
                        _lASE203Code.Add(806);
                        _lASE203Code.Add(803);
                        break;
                    case 516:
                    case 562:
                        _lASE203Code.Add(804);
                        break;
                }
                foreach (RegistKeyInfoOption registKeyInfoOption in _lRegistKeyInfoOption)
                {

                    //ソフトカテゴリレジスト番号リストに同じ番号があるかチェック、あれば増やす。
                    if (GetCheckRegistKeyInfo(registKeyInfoOption.RegistKey, ref strRegistKey, ref strProductCode, ref strSoftCategory, ref strDestinationsCode))
                    {
                        // The product code is hex text. An option counts once if it matches any
                        // code in _lASE203Code, and a parse failure here ends the whole method
                        // with false.
                        iProductCode = int.Parse(strProductCode, System.Globalization.NumberStyles.HexNumber);

                        foreach (int i in _lASE203Code)
                        {
                            if (iProductCode == i)
                            {
                                iLicenceCnt++;
                                break;
                            }
                        }
                    }
                }

                //最大登録数を設定する
                nMaxRecorder = nMaxRecorder + (iLicenceCnt * (MAX_RECORDER));
                // Adds one MAX_RECORDER per counted option to the caller's incoming value, then
                // clamps it between MAX_RECORDER and the ceiling, e.g. an incoming 0 with 2
                // options gives 2 * MAX_RECORDER before clamping.
                if (nMaxRecorder < MAX_RECORDER)
                {
                    nMaxRecorder = MAX_RECORDER;
                }
                else if (nMaxRecorder > iwMaxRecorder)
                {
                    nMaxRecorder = iwMaxRecorder;
                }

                // A non-zero HSMode setting replaces the clamped recorder count with 1600.
                if (ConstantManager.Instance.GetAsInt("HSMode") != 0)
                {
                    nMaxRecorder = 1600;
                }

                // Cameras follow the same rule in steps of 256: with RecorderLicense 0, an
                // incoming 0 and 2 counted options give 512, which is clamped to the 256 ceiling.
                nMaxCamera = nMaxCamera + (iLicenceCnt * 256);
                if (nMaxCamera < 256)
                {
                    nMaxCamera = 256;
                }
                else if (nMaxCamera > iwMaxCamera)
                {
                    nMaxCamera = iwMaxCamera;
                }

                // Encoders use MAX_ENCORDER as both the step per counted option and the floor.
                nMaxEncorder = nMaxEncorder + (iLicenceCnt * (MAX_ENCORDER));
                if (nMaxEncorder < MAX_ENCORDER)
                {
                    nMaxEncorder = MAX_ENCORDER;
                }
                else if (nMaxEncorder > iwMaxEncorder)
                {
                    nMaxEncorder = iwMaxEncorder;
                }

                // Network mics follow the camera rule, with 256 as both the step and the floor.
                nMaxNetworkMic = nMaxNetworkMic + (iLicenceCnt * 256);
                if (nMaxNetworkMic < 256)
                {
                    nMaxNetworkMic = 256;
                }
                else if (nMaxNetworkMic > iwMaxNetworkMic)
                {
                    nMaxNetworkMic = iwMaxNetworkMic;
                }

                //処理成功！
                result = true;
            }
            catch
            {
                // On an exception the ref counts may already be partly updated; the method still
                // returns false.
                result = false;
            }
            return result;
        }

        #endregion

        #region 直接アクセス用処理追加
        /// <summary>
        /// CreateMPRIDInfo
        /// MPRID生成処理
        /// </summary>
        public bool CreateMPRIDInfo()
        {
            string macAddress = string.Empty;
            string strInstallInfoEncryptedVersion = string.Empty;
            string strInstallInfoProductCategory = string.Empty;
            string strInstallInfoDestinationsCode = string.Empty;
            string strTemp = string.Empty;
            string strSumValue = string.Empty;
            string strLike = string.Empty;
            string strMPRDInfo;

            try
            {
                // MACアドレス取得
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Takes the first interface, in the order the system lists them, that is
                    // neither loopback nor tunnel.
                    if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        // The physical address text is cut to eight hex digits starting at index
                        // 4, i.e. the middle eight of a 12-digit address.
                        macAddress = nic.GetPhysicalAddress().ToString().Substring(4, 8);
                        break;
                    }
                }

                //各情報文字列を取得
                strInstallInfoEncryptedVersion = _instrallationInfo.EncryptedVersion;
                strInstallInfoProductCategory = _instrallationInfo.ProductCategory;
                // DestinationsCode is written with at least two digits, e.g. 5 becomes "05".
                strInstallInfoDestinationsCode = _instrallationInfo.DestinationsCode.ToString("00");

                //MPRD情報を作成
                strTemp = strInstallInfoEncryptedVersion + strInstallInfoProductCategory + strInstallInfoDestinationsCode + macAddress;
                // The first 14 characters are summed as seven hex byte pairs. The last two hex
                // digits of the sum, upper-cased, become the prefix, e.g. a sum of 0x1A3 gives
                // "A3".
                int iSumValue = Convert.ToInt32(strTemp.Substring(0, 2), 16) + Convert.ToInt32(strTemp.Substring(2, 2), 16) + Convert.ToInt32(strTemp.Substring(4, 2), 16) + Convert.ToInt32(strTemp.Substring(6, 2), 16) +
                                Convert.ToInt32(strTemp.Substring(8, 2), 16) + Convert.ToInt32(strTemp.Substring(10, 2), 16) + Convert.ToInt32(strTemp.Substring(12, 2), 16);

                strSumValue = Convert.ToString(iSumValue, 16);
                strLike = strSumValue.Substring(strSumValue.Length - 2, 2).ToUpper();
                strMPRDInfo = strLike + strInstallInfoEncryptedVersion + strInstallInfoProductCategory + strInstallInfoDestinationsCode + macAddress;
                // With a two-digit destinations code, the 2-character prefix, the destinations
                // code and the 8 MAC digits leave exactly four characters for EncryptedVersion and
                // ProductCategory together; any other total is rejected.
                if (strMPRDInfo.Length == 16)
                {
                    //生成出来たら、MPRD情報を整形する
                    _strMPRIDInfo = strMPRDInfo.ToUpper();
                    bool retVal = false;
                    try
                    {
                        // Writes to the primary MPRD path with _setupKey, through msg.Call or
                        // WriteRegistryKey according to _local; the method returns the write's
                        // result.
                        if (!_local)
                            retVal = msg.Call(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME, _strMPRIDInfo, _setupKey, true);
                        else
                            retVal = WriteRegistryKey(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME, _strMPRIDInfo, _setupKey, true);
                        _registryAccessReady = true;
                    }
                    catch
                    {
                        // A write exception clears the ready flag, and the method returns false
                        // because retVal is still false.
                        _registryAccessReady = false;
                    }
                    return retVal;
                }
                return false;
            }
            catch
            {
                // Any other exception, e.g. from parsing a non-hex pair or from a short string,
                // reports failure without writing anything.
                return false;
            }
        }

        #endregion

    }
}
