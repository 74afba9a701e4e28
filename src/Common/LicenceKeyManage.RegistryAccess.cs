/*
 * Reads, writes and deletes licence registration entries in the Windows registry or a RegHide
 * store, and turns them into RegistKeyInfoMain and RegistKeyInfoOption records. Each entry pairs
 * two values. Under the PASS_NO path is a 12-character registration number followed by a type
 * suffix, and under the PASS_DAY path is a date value of the same name. Characters picked from the
 * number form a model code, the code yields product data, and Category together with the type and
 * date decides whether the entry is accepted. ReadRegistryKey, WriteRegistryKey and
 * DeleteRegistryKey pick the store and apply TdesConverter when a key is given. Option scans walk
 * numbered values 1..count, and two of them read through msg when _local is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.Logic.LicenceRemoteObject;

namespace Lorvolin.Bus.Asx.FW.Common
{
    public partial class LicenceKeyManage
    {
        /// <summary>
        /// 本体アプリからレジストリの登録No
        /// </summary>
        /// <param name="lRegistKeyInfoMain"></param>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private bool GetRegistKeyInfoMainDirect(ref List<RegistKeyInfoMain> lRegistKeyInfoMain, string typeName)
        {
            // Builds at most one RegistKeyInfoMain from the value named typeName and appends it to
            // lRegistKeyInfoMain. It returns true only when that entry was accepted and added.
            // Reads always go through ReadRegistryKey with selectKey true, never through msg. Any
            // exception, including one thrown by a lookup helper, is swallowed and yields false.
            // The list is then left as it was, because the Add is the last step.
            bool wResult = false;
            string wResultString = string.Empty;
            string wResultString1 = string.Empty;
            string wRegistrationNo = string.Empty;
            string wRegistrationDate = string.Empty;
            string wRegistrationType = string.Empty;
            // Filled in step by step below and added to the list only after every check has
            // passed, so a partly filled object is simply discarded.
            RegistKeyInfoMain wRegistKeyInfoMain = new RegistKeyInfoMain();

            try
            {
                #region キー情報を取得

                // 登録No
                if (this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName, _setupKey, ref wResultString, true))
                {
                    //分割
                    if (!string.IsNullOrEmpty(wResultString) && wResultString.Length > 12)
                    {
                        // The stored text is a 12-character registration number followed by a type
                        // suffix. For example, 'ABCDEFGHIJKLXY' gives the number 'ABCDEFGHIJKL'
                        // and the type 'XY'. A value of 12 characters or fewer leaves both empty,
                        // which fails the check below and makes the method return false.
                        wRegistrationNo = wResultString.Substring(0, 12);
                        wRegistrationType = wResultString.Substring(12, (wResultString.Length - 12));
                    }
                    // 登録日
                    if (this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName, _setupKey, ref wResultString1, true))
                    {
                        // The date is read only when the number read succeeded. It is kept as raw
                        // text and parsed later, and only for types other than PRODUCT_VALUE.
                        if (!string.IsNullOrEmpty(wResultString1))
                        {
                            wRegistrationDate = wResultString1;
                        }
                    }
                }

                #endregion

                #region チェック

                // All three parts are required. If either read failed or the number was too short,
                // nothing is added and false is returned.
                if (!string.IsNullOrEmpty(wRegistrationNo) && !string.IsNullOrEmpty(wRegistrationType)
                    && !string.IsNullOrEmpty(wRegistrationDate))
                {
                    #region 一致確認

                    // キー情報取得(登録No)
                    string wRegistKey = string.Empty;
                    // A failed key lookup does not stop processing; the entry simply continues
                    // with an empty RegistKey.
                    if (this.GetRegistKeyFromRegistrationNo(wRegistrationNo, ref wRegistKey))
                    {
                        wRegistKeyInfoMain.RegistKey = wRegistKey;
                    }
                    else
                    {
                        wRegistKeyInfoMain.RegistKey = string.Empty;
                    }
                    // 登録No
                    wRegistKeyInfoMain.RegistrationNo = wRegistrationNo;

                    // 機種コード
                    string wModelCode = string.Empty;
                    // The model code is assembled from four characters of the number. If that step
                    // or the main-info lookup fails, the entry is dropped and false is returned.
                    if (this.GetModelCodeFromRegistrationNo(wRegistrationNo, ref wModelCode))
                    {
                        #region 機種情報取得

                        string wProductNo = string.Empty;
                        int wCategory = 0;
                        int wSoftCategory = 0;
                        int wDestinations = 0;
                        // Copies ProductNo, Category, SoftCategory and Destinations for the model
                        // code into the entry; Category drives the acceptance rule below.
                        if (this.GetMainInfoFromModelCode(wModelCode, ref wProductNo, ref wCategory, ref wSoftCategory, ref wDestinations))
                        {
                            wRegistKeyInfoMain.ProductNo = wProductNo;
                            wRegistKeyInfoMain.Category = wCategory;
                            wRegistKeyInfoMain.SoftCategory = wSoftCategory;
                            wRegistKeyInfoMain.Destinations = wDestinations;

                            #endregion

                            #region 目的/体験版判別

                            // 体験用又は特別適用
                            if (wRegistrationType == PRODUCT_VALUE)
                            {
                                // 特別適用の場合
                                if (wRegistKeyInfoMain.Category == 2)
                                {
                                    // With the PRODUCT_VALUE suffix, every Category except 2 is
                                    // accepted. The date text is never parsed on this path, so
                                    // RegistrationDate stays unset.
                                    wResult = false;
                                }
                                else
                                {
                                    wResult = true;
                                }
                            }
                            else
                            {
                                // Any other suffix needs a date that DateTime.TryParse accepts
                                // under the current culture. Unparseable text leaves wResult
                                // false, so the entry is dropped whatever its Category.
                                DateTime wDate;
                                if (DateTime.TryParse(wRegistrationDate, out wDate))
                                {
                                    wRegistKeyInfoMain.RegistrationDate = wDate;

                                    // 体験版の場合
                                    if (wRegistKeyInfoMain.Category == 1)
                                    {
                                        // With a parsed date, only Category 1 is rejected. For
                                        // example, Category 2 passes here, although it fails under
                                        // the PRODUCT_VALUE suffix.
                                        wResult = false;
                                    }
                                    else
                                    {
                                        wResult = true;
                                    }
                                }
                            }

                            #endregion

                            // Accepted entries are marked with RegistrationExistence 1 before
                            // being appended; rejected ones never reach the list.
                            if (wResult)
                            {
                                // 登録区分(すでに登録済)
                                wRegistKeyInfoMain.RegistrationExistence = 1;
                                // リストに追加
                                lRegistKeyInfoMain.Add(wRegistKeyInfoMain);
                            }

                        }
                    }

                    #endregion
                }

                #endregion
            }
            catch
            {
                wResult = false;
            }

            return wResult;
        }

        /**
        * @brief	登録キー情報読込(オプション)
        * @param	なし
        * @return	true:成功、false:失敗
        */
        private bool GetRegistKeyInfoOption(ref List<RegistKeyInfoOption> lRegistKeyInfoOption)
        {
            // Scans the numbered option entries 1..count and appends each accepted one to
            // lRegistKeyInfoOption. wResult holds the latest read outcome, wResult3 the verdict
            // for the current entry, and wResult2 the return value. A scan that finishes without
            // an exception always returns true, because either an option was added or the
            // MultiChannelPlayBack placeholder was. An exception returns false and clears
            // _registryAccessReady, but entries already appended stay in the list.
            bool    wResult = false;
            bool    wResult2 = false;
            bool    wResult3 = false;
            string  wResultString = String.Empty;
            string  wResultString1 = string.Empty;

            string wRegistrationNo = string.Empty;
            string wRegistrationType = string.Empty;
            string wRegistrationDateStr = string.Empty;
            int     wOptionCount = 0;
			// Set once an accepted option with the MultiChannelPlayBack function has been
			// appended. It decides whether the placeholder entry is added after the loop.
			bool	existOption = false;

			try
            {
                // オプション件数取得
                if (_local)
                {
                    // With _local the count is read directly from the registry; otherwise the same
                    // arguments go to msg.ReadKey. The count is stored under the PASS_DAY path as
                    // the value OPTION_NUM_NAME.
                    wResult = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, _setupKey, ref wResultString, true);
                }else
                {
                    wResult = this.msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, _setupKey, ref wResultString, true);
                }

                if (wResult && !string.IsNullOrEmpty(wResultString))
                {
                    int wLicenceIntNum = 0;
                    // A missing, empty or non-numeric count leaves wOptionCount at 0. A count of 0
                    // or a negative count makes the loop below run zero times.
                    if (int.TryParse(wResultString, out wLicenceIntNum))
                    {
                        wOptionCount = wLicenceIntNum;
                    }
                }

                // オプションキー情報読込
                for (int i = 1; i <= wOptionCount; i++)
                {
                    // Every per-entry variable is reset at the top of each pass, so values from
                    // index i-1 never carry into a failed read at index i. This matters because
                    // the continue statements below jump straight to the next index.
                    wResult3 = false;
					var registKeyInfo = new RegistKeyInfoOption();
                    wResultString = string.Empty;
                    wResultString1 = string.Empty;
                    wRegistrationNo = string.Empty;
                    wRegistrationDateStr = string.Empty;
                    wRegistrationType = string.Empty;
                    if (_local) {
                        // Option value names are OPTION_TYPE_NAME followed by the 1-based index.
                        // For example, index 3 reads OPTION_TYPE_NAME + "3" under both the PASS_NO
                        // and the PASS_DAY path.
                        wResult = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString, true);
                    }
                    else
                    {
                        // 登録No
                        wResult = this.msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString, true);
                    }

                    if (wResult)
                    {
                        //分割
                        if (!string.IsNullOrEmpty(wResultString) && wResultString.Length > 12)
                        {
                            // Same split as for the main entry: the first 12 characters form the
                            // number and the rest is the type suffix.
                            wRegistrationNo = wResultString.Substring(0, 12);
                            wRegistrationType = wResultString.Substring(12, (wResultString.Length - 12));
                        }

                        if (_local)
                        {
                            // The date read reuses wResult. A failed date read leaves the date
                            // text empty, so the entry is skipped by the check below.
                            wResult = ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString1, true);
						}
						else {
							// 登録日
							wResult = this.msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString1, true);
                        }

                        if (wResult)
                        {
                            if (!string.IsNullOrEmpty(wResultString1))
                            {
                                wRegistrationDateStr = wResultString1;
                            }
                        }

                        // Entries missing the number, the date text or the type are skipped
                        // silently, and the loop moves on to the next index.
                        if (!string.IsNullOrEmpty(wRegistrationNo) && !string.IsNullOrEmpty(wRegistrationDateStr) && !string.IsNullOrEmpty(wRegistrationType))
                        {
                            #region 該当オプション確認（整合性チェック）

                            // キー情報取得(登録No)
                            string wRegistKey = string.Empty;
                            if (this.GetRegistKeyFromRegistrationNo(wRegistrationNo, ref wRegistKey))
								{
								registKeyInfo.RegistKey = wRegistKey;
							}
							else
							{
								registKeyInfo.RegistKey = string.Empty;
							}
							// 登録No
							registKeyInfo.RegistrationNo = wRegistrationNo;

                            // 機種コード
                            string wModelCode = string.Empty;
                            if (this.GetModelCodeFromRegistrationNo(wRegistrationNo, ref wModelCode))
                            {
                                #region[おっかけ再生F]の同時登録はさせない
                                // Both codes are parsed as hexadecimal; for example, the model
                                // code '0311' becomes 0x0311. A non-hex character in either code
                                // throws FormatException. That ends the whole scan through the
                                // outer catch instead of skipping only this entry.
                                int wModelCodestr = Convert.ToInt32(wModelCode, 16);
                                int registflg = Convert.ToInt32(_instrallationInfo.ModelCode, 16);
                                if (registflg == 0x0211)
                                {
                                    switch (wModelCodestr)
                                    {
                                        case 0x0311:
                                        case 0x3002:
                                            // Inside a switch, continue applies to the enclosing
                                            // for loop. When the installation code is 0x0211,
                                            // these two option codes are skipped and the next
                                            // index is processed.
                                            continue;
                                    }
                                }
                                #endregion
                                #region オプション情報取得

                                string wProductNo = string.Empty;
                                int wCategory = 0;
                                int wFunction = 0;
                                int wSoftCategory = 0;
                                // Only ProductNo, Category and Function are copied into the entry.
                                // If the lookup fails, the entry is dropped without being added.
                                if (this.GetOptionInfoFromModelCode(wModelCode, ref wProductNo, ref wCategory, ref wFunction, ref wSoftCategory))
                                {
                                    registKeyInfo.ProductNo = wProductNo;
                                    registKeyInfo.Category = wCategory;
                                    registKeyInfo.Function = wFunction;

                                    #endregion

                                    #region 目的/体験版判別

                                    // 体験用又は特別適用
                                    if (wRegistrationType == PRODUCT_VALUE)
                                    {
                                        // 特別適用の場合
                                        if (registKeyInfo.Category == 2)
                                        {
                                            // Same rule as for the main entry: with the
                                            // PRODUCT_VALUE suffix only Category 2 is rejected,
                                            // and no date is stored.
                                            wResult3 = false;
                                        }
                                        else
                                        {
                                            wResult3 = true;
                                        }
                                    }
                                    else
                                    {
                                        DateTime wDate;
                                        // Other suffixes need a date that can be parsed; after
                                        // that, only Category 1 is rejected.
                                        if (DateTime.TryParse(wRegistrationDateStr, out wDate))
                                        {
                                            registKeyInfo.RegistrationDate = wDate;

                                            // 体験版の場合
                                            if (registKeyInfo.Category == 1)
                                            {
                                                wResult3 = false;
                                            }
                                            else
                                            {
                                                wResult3 = true;
                                            }
                                        }
                                    }

                                    #endregion

                                    if (wResult3)
                                    {
                                        string wCheckRegistNo = null;
                                        string wCheckModelCode = null;
                                        string wCheckSeqCode = null;
                                        string wCheckMacAddress = null;
                                        // An extra gate applies when the main registration held in
                                        // Instance.RegistKeyInfoMainRegisted has Category 4 or 5.
                                        // The option's RegistKey is split by
                                        // GetCheckRegistKeyInfo, and only check model codes
                                        // 0x0405, 0x4001 and 0x0406 are kept. Any other code skips
                                        // the option through continue.
                                        RegistKeyInfoMain wRegistedMain = Instance.RegistKeyInfoMainRegisted;
                                        if (wRegistedMain.Category == 4 || wRegistedMain.Category == 5)
                                        {
                                            this.GetCheckRegistKeyInfo(registKeyInfo.RegistKey, ref wCheckRegistNo, ref wCheckModelCode, ref wCheckSeqCode, ref wCheckMacAddress);
                                            // If wCheckModelCode is still null or is not
                                            // hexadecimal, int.Parse throws and the whole scan
                                            // ends in the outer catch with false.
                                            int wCheckModel = int.Parse(wCheckModelCode, NumberStyles.HexNumber);
                                            if (wCheckModel != 0x0405 && wCheckModel != 0x4001 && wCheckModel != 0x0406)
                                            {
                                                continue;
                                            }
                                        }

                                        // When the installation model code is 0x0235, accepted
                                        // options are neither added nor counted. The return value
                                        // then comes from the placeholder step after the loop.
                                        if (Convert.ToInt32(_instrallationInfo.ModelCode, 16) != 0x0235)
                                        {
                                            // 登録区分(すでに登録済)
                                            registKeyInfo.RegistrationExistence = 1;
                                            // リストに追加
                                            lRegistKeyInfoOption.Add(registKeyInfo);

                                            #region [マルチチャンネル再生]は同時に登録できない
                                            if (registKeyInfo.Function == (int)OptionFunc.MultiChannelPlayBack)
                                            {
                                                existOption = true; // どこかに登録されていることをチェック。
                                            }

											#endregion

											// Set only together with an actual Add to the list.
											wResult2 = true;
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }
                #region [マルチチャンネル再生]を未登録していたら強制登録
                // Runs when no accepted MultiChannelPlayBack option was added, including when the
                // count is 0. The placeholder has Category 1 and the function set, with every
                // other field left at its default. After a completed scan, callers therefore
                // always find a MultiChannelPlayBack entry in the list.
                if (!existOption)
                {
                    RegistKeyInfoOption regInfo = new RegistKeyInfoOption();
                    regInfo.Category = 1;
                    regInfo.Function = (int)OptionFunc.MultiChannelPlayBack;

                    lRegistKeyInfoOption.Add(regInfo);
                    wResult2 = true;
                }
                #endregion

                // Reached only when the loop and the placeholder step have finished without an
                // exception.
                this._registryAccessReady = true;
            }
            catch
            {
                // On failure the flag is cleared, but options added before the exception stay in
                // the caller's list.
                _registryAccessReady = false;
                wResult2 = false;
            }

            return wResult2;
        }

        /**
        * @brief	登録キー情報読込(オプション)
        * @param	なし
        * @return	true:成功、false:失敗
        */
        private bool GetRegistKeyInfoOptionDirect(ref List<RegistKeyInfoOption> lRegistKeyInfoOption)
        {
            // Performs the same option scan as GetRegistKeyInfoOption, but always through
            // ReadRegistryKey. It has no model-code exclusions, no gate on the main Category, no
            // 0x0235 check and no placeholder entry, and it leaves _registryAccessReady unchanged.
            // It returns true only when at least one option was appended. A count of 0, no
            // accepted entries, or an exception all return false; after an exception, anything
            // already appended stays in the list.
            string wResultString = String.Empty;
            string wResultString1 = string.Empty;
            string wRegistrationNo = string.Empty;
            string wRegistrationDateStr = string.Empty;
            string wRegistrationType = string.Empty;
            int wOptionCount = 0;
            bool wResult2 = false;
            bool wResult3 = false;
            try
            {
                // オプション件数取得
                if (this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, _setupKey, ref wResultString, true))
                {
                    if (!string.IsNullOrEmpty(wResultString))
                    {
                        int wLicenceIntNum = 0;
                        if (int.TryParse(wResultString, out wLicenceIntNum))
                        {
                            wOptionCount = wLicenceIntNum;
                        }
                    }
                }

                // Declared outside the loop but replaced with a new instance at each index, so
                // each list element is a separate object.
                RegistKeyInfoOption wRegistKeyInfoOption;

                // オプションキー情報読込
                for (int i = 1; i <= wOptionCount; i++)
                {
                    wResult3 = false;
                    wRegistKeyInfoOption = new RegistKeyInfoOption();
                    wResultString = string.Empty;
                    wResultString1 = string.Empty;
                    wRegistrationNo = string.Empty;
                    wRegistrationDateStr = string.Empty;
                    wRegistrationType = string.Empty;

                    // 登録No
                    if (this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString, true))
                    {
                        //分割
                        if (!string.IsNullOrEmpty(wResultString) && wResultString.Length > 12)
                        {
                            // Same 12-character split as in the other scans; a value of 12
                            // characters or fewer leaves the entry incomplete, so it is skipped.
                            wRegistrationNo = wResultString.Substring(0, 12);
                            wRegistrationType = wResultString.Substring(12, (wResultString.Length - 12));
                        }

                        // 登録日
                        if (this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString1, true))
                        {
                            if (!string.IsNullOrEmpty(wResultString1))
                            {
                                wRegistrationDateStr = wResultString1;
                            }
                        }

                        // All three parts must be present, otherwise this index is skipped with no
                        // effect on the result.
                        if (!string.IsNullOrEmpty(wRegistrationNo) && !string.IsNullOrEmpty(wRegistrationDateStr) && !string.IsNullOrEmpty(wRegistrationType))
                        {
                            #region 該当オプション確認（整合性チェック）

                            // キー情報取得(登録No)
                            string wRegistKey = string.Empty;
                            if (this.GetRegistKeyFromRegistrationNo(wRegistrationNo, ref wRegistKey))
                            {
                                wRegistKeyInfoOption.RegistKey = wRegistKey;
                            }
                            else
                            {
                                wRegistKeyInfoOption.RegistKey = string.Empty;
                            }
                            // 登録No
                            wRegistKeyInfoOption.RegistrationNo = wRegistrationNo;

                            // 機種コード
                            string wModelCode = string.Empty;
                            // The model code is passed to GetOptionInfoFromModelCode without first
                            // being parsed as hexadecimal as in GetRegistKeyInfoOption.
                            if (this.GetModelCodeFromRegistrationNo(wRegistrationNo, ref wModelCode))
                            {
                                #region オプション情報取得

                                string wProductNo = string.Empty;
                                int wCategory = 0;
                                int wFunction = 0;
                                int wSoftCategory = 0;
                                if (this.GetOptionInfoFromModelCode(wModelCode, ref wProductNo, ref wCategory, ref wFunction, ref wSoftCategory))
                                {
                                    wRegistKeyInfoOption.ProductNo = wProductNo;
                                    wRegistKeyInfoOption.Category = wCategory;
                                    wRegistKeyInfoOption.Function = wFunction;

                                    #endregion

                                    #region 目的/体験版判別

                                    // 体験用又は特別適用
                                    if (wRegistrationType == PRODUCT_VALUE)
                                    {
                                        // 特別適用の場合
                                        if (wRegistKeyInfoOption.Category == 2)
                                        {
                                            // The acceptance rule matches the main entry. The
                                            // PRODUCT_VALUE suffix rejects only Category 2; any
                                            // other suffix needs a date that can be parsed and
                                            // then rejects only Category 1.
                                            wResult3 = false;
                                        }
                                        else
                                        {
                                            wResult3 = true;
                                        }
                                    }
                                    else
                                    {
                                        DateTime wDate;
                                        if (DateTime.TryParse(wRegistrationDateStr, out wDate))
                                        {
                                            wRegistKeyInfoOption.RegistrationDate = wDate;

                                            // 体験版の場合
                                            if (wRegistKeyInfoOption.Category == 1)
                                            {
                                                wResult3 = false;
                                            }
                                            else
                                            {
                                                wResult3 = true;
                                            }
                                        }
                                    }

                                    #endregion

                                    if (wResult3)
                                    {
                                        // 登録区分(すでに登録済)
                                        wRegistKeyInfoOption.RegistrationExistence = 1;
                                        // リストに追加
                                        lRegistKeyInfoOption.Add(wRegistKeyInfoOption);
                                        // Becomes true on the first accepted option and is never
                                        // reset, so entries rejected later do not change the
                                        // result.
                                        wResult2 = true;
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                wResult2 = false;
            }

            return wResult2;
        }

        /**
        * @brief	登録キー情報のオプション一番削除
        * @param	なし
        * @return	true:成功、false:失敗
        */
        private bool DeleteRegistKeyInfoOption(string deleteRegistKey, string deleteRegistDate)
        {
            // Walks the numbered option entries like the scans above. It deletes both the PASS_NO
            // and the PASS_DAY value of the first entry whose RegistKey and date text match the
            // arguments, then stops. The return value is the acceptance verdict of the last entry
            // examined, not whether a deletion happened. A count of 0 returns false, and an
            // exception returns false and clears _registryAccessReady.
            string wResultString = String.Empty;
            string wResultString1 = string.Empty;
            string wRegistrationNo = string.Empty;
            string wRegistrationDateStr = string.Empty;
            string wRegistrationType = string.Empty;
            int wOptionCount = 0;
            bool wResult = false;
            bool wResult2 = false;
            try
            {
                // オプション件数取得
                if (_local)
                {
                    // _local chooses between direct registry access and msg, here and for every
                    // read and delete below.
                    wResult = this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, _setupKey, ref wResultString, true);
                }
                else
                {
                    wResult = this.msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME, _setupKey, ref wResultString, true);
                }

                if (wResult && !string.IsNullOrEmpty(wResultString))
                {
                    int wLicenceIntNum = 0;
                    if (int.TryParse(wResultString, out wLicenceIntNum))
                    {
                        wOptionCount = wLicenceIntNum;
                    }
                }

                RegistKeyInfoOption wRegistKeyInfoOption;

                // オプションキー情報読込
                for (int i = 1; i <= wOptionCount; i++)
                {
                    // A new entry is made for each index. It is used only for matching and is
                    // never returned to the caller.
                    wRegistKeyInfoOption = new RegistKeyInfoOption();
                    wResultString = string.Empty;
                    wResultString1 = string.Empty;
                    wRegistrationNo = string.Empty;
                    wRegistrationDateStr = string.Empty;
                    wRegistrationType = string.Empty;


                    if (_local)
                    {
                        // 登録No
                        wResult = this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString, true);
                    }else
                    {
                        wResult = this.msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString, true);
                    }

                    if (wResult)
                    {
                        //分割
                        if (!string.IsNullOrEmpty(wResultString) && wResultString.Length > 12)
                        {
                            wRegistrationNo = wResultString.Substring(0, 12);
                            wRegistrationType = wResultString.Substring(12, (wResultString.Length - 12));
                        }


                        if (_local)
                        {
                            // 登録日
                            wResult = this.ReadRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString1, true);
                        }
                        else
                        {
                            wResult = this.msg.ReadKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString1, true);
                        }

                        if (wResult)
                        {
                            if (!string.IsNullOrEmpty(wResultString1))
                            {
                                wRegistrationDateStr = wResultString1;
                            }
                        }

                        if (!string.IsNullOrEmpty(wRegistrationNo) && !string.IsNullOrEmpty(wRegistrationDateStr) && !string.IsNullOrEmpty(wRegistrationType))
                        {
                            #region 該当オプション確認（整合性チェック）

                            // キー情報取得(登録No)
                            string wRegistKey = string.Empty;
                            if (this.GetRegistKeyFromRegistrationNo(wRegistrationNo, ref wRegistKey))
                            {
                                wRegistKeyInfoOption.RegistKey = wRegistKey;
                            }
                            else
                            {
                                wRegistKeyInfoOption.RegistKey = string.Empty;
                            }
                            // 登録No
                            wRegistKeyInfoOption.RegistrationNo = wRegistrationNo;

                            // 機種コード
                            string wModelCode = string.Empty;
                            if (this.GetModelCodeFromRegistrationNo(wRegistrationNo, ref wModelCode))
                            {
                                #region オプション情報取得

                                string wProductNo = string.Empty;
                                int wCategory = 0;
                                int wFunction = 0;
                                int wSoftCategory = 0;
                                // When this lookup fails, wResult2 is set false, but the type
                                // rules below still run and overwrite it. They then use whatever
                                // Category the new entry was created with.
                                if (this.GetOptionInfoFromModelCode(wModelCode, ref wProductNo, ref wCategory, ref wFunction, ref wSoftCategory))
                                {
                                    wRegistKeyInfoOption.ProductNo = wProductNo;
                                    wRegistKeyInfoOption.Category = wCategory;
                                    wRegistKeyInfoOption.Function = wFunction;
                                }
                                else
                                {
                                    wResult2 = false;
                                }

                                #endregion

                                #region 目的/体験版判別

                                // 体験用又は特別適用
                                if (wRegistrationType == PRODUCT_VALUE)
                                {
                                    // 特別適用の場合
                                    if (wRegistKeyInfoOption.Category == 2)
                                    {
                                        // Same rule as in the scans. On the other branch, a date
                                        // that cannot be parsed leaves wResult2 at its previous
                                        // value, which may come from an earlier index.
                                        wResult2 = false;
                                    }
                                    else
                                    {
                                        wResult2 = true;
                                    }
                                }
                                else
                                {
                                    DateTime wDate;
                                    if (DateTime.TryParse(wRegistrationDateStr, out wDate))
                                    {
                                        wRegistKeyInfoOption.RegistrationDate = wDate;

                                        // 体験版の場合
                                        if (wRegistKeyInfoOption.Category == 1)
                                        {
                                            wResult2 = false;
                                        }
                                        else
                                        {
                                            wResult2 = true;
                                        }
                                    }
                                }

                                #endregion

                                // Only entries that pass the type rule are candidates for
                                // deletion.
                                if (wResult2)
                                {
                                    // The date argument is compared with the ToString text of the
                                    // entry's RegistrationDate, so the caller must pass exactly
                                    // the text that call produces. For an entry with the
                                    // PRODUCT_VALUE suffix, RegistrationDate is not set from the
                                    // registry in this method.
                                    if (deleteRegistKey == wRegistKeyInfoOption.RegistKey
                                        && deleteRegistDate == wRegistKeyInfoOption.RegistrationDate.ToString())
                                    {

                                        // Both values for index i are deleted, while the count
                                        // value and the other indexes stay unchanged. Later scans
                                        // therefore find nothing at index i. Through the standard
                                        // registry path, ReadRegistryKey returns false for it and
                                        // that index is skipped.
                                        if (_local) {
                                            // 削除
                                            this.DeleteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString, true);
                                            this.DeleteRegistryKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString1, true);
                                        }
                                        else
                                        {
                                            this.msg.DeleteKey(_SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString, true);
                                            this.msg.DeleteKey(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString(), _setupKey, ref wResultString1, true);
                                        }
                                        // Stops after the first match, so a duplicate entry with
                                        // the same key and date at a higher index is left in
                                        // place.
                                        break;
                                    }
                                }

                                #endregion
                            }
                        }
                    }
                }
                // Set only when the walk finishes without an exception, whether or not anything
                // was deleted.
                this._registryAccessReady = true;
            }catch
            {
                _registryAccessReady = false;
                wResult2 = false;
            }

            return wResult2;
        }

        private bool ReadRegistryKey( string pass, string name, string key, ref string resultString, bool selectKey)
        {
            // Reads one string value and, when key is non-empty, decodes it with
            // TdesConverter.Decode before passing it back. Returns true only when a non-empty
            // value was found. selectKey false reads from HKEY_CURRENT_USER. selectKey true reads
            // from HKEY_LOCAL_MACHINE, or from the RegHide store when the path contains either of
            // two marker names. Only the path and the value name are logged, never the value.
            APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() pass=" + pass + @", name=" + name);

            // resultString is written only on success, so a caller that gets false still holds
            // whatever it passed in.
            bool ret = false;
            RegistryKey regKey = null;
            IntPtr regKey2 = System.IntPtr.Zero;
            try
            {
                if (selectKey)
                {
                    if (pass.Contains(@"Marnosys") || pass.Contains(@"ClientsInfo"))
                    {
                        // For the RegHide store the SOFTWARE and Wow6432Node segments are
                        // stripped; for example, SOFTWARE\Wow6432Node\X\Y is opened as X\Y.
                        // Replace removes every occurrence of each segment, not only a leading
                        // one.
                        pass = pass.Replace(@"SOFTWARE\", "");
                        pass = pass.Replace(@"Wow6432Node\", "");
                        regKey2 = RegHideOpen(pass);
                    }
                    else
                    {
                        // Opened read-only, with the path passed as given.
                        regKey = Registry.LocalMachine.OpenSubKey(pass);
                    }
                }
                else
                {
                    regKey = Registry.CurrentUser.OpenSubKey(pass);
                }
                if (regKey != null)
                {
                    // A missing value makes GetValue return null, so ToString throws and the catch
                    // below returns false. An empty string value returns false without an
                    // exception.
                    string result = regKey.GetValue(name).ToString();
                    if (!string.IsNullOrEmpty(result))
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            // Decode receives the raw stored text; any exception it throws is
                            // logged and turns into false.
                            resultString = TdesConverter.Decode(key, result);
                            ret = true;
                            APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() 復号化成功(通常)");
                        }
                        else
                        {
                            resultString = result;
                            ret = true;
                            APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() 成功(通常)");
                        }
                    }
                    else
                    {
                        APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() 値なし(通常)");
                    }
                }
                else if (regKey2 != System.IntPtr.Zero)
                {
                    // The RegHide query fills a StringBuilder created with capacity 128; an empty
                    // result counts as no value.
                    StringBuilder result = new StringBuilder(128);
                    RegHideQuery(regKey2, name, result);
                    string str = result.ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            resultString = TdesConverter.Decode(key, str);
                            ret = true;
                            APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() 復号化成功(RegHide)");
                        }
                        else
                        {
                            resultString = str;
                            ret = true;
                            APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() 成功(RegHide)");
                        }
                    }
                    else
                    {
                        APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() 値なし(RegHide)");
                    }
                }
                else
                {
                    // Neither a registry key nor a RegHide handle could be obtained, so false is
                    // returned.
                    APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() キーなし");
                }
            }
            catch (Exception ex)
            {
                APLog.Print("TRACE", APLog.LogLevel.Debug, @"ReadRegistryKey() 失敗 ex=" + ex.ToString());

                ret = false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return ret;
        }
        private bool WriteRegistryKey(string pass, string name, string value, string key, bool selectKey)
        {
            // Stores value as a REG_SZ string, encoding it first with TdesConverter.Encode when
            // key is non-empty, and returns true once the set call returns. The store is chosen as
            // in ReadRegistryKey. A missing key is created instead of failing: CreateSubKey for
            // HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER, and RegHideCreate for the RegHide store.
            APLog.Print("TRACE", APLog.LogLevel.Debug, @"WriteRegistryKey() pass=" + pass + @", name=" + name);

            bool ret = false;
            RegistryKey regKey = null;
            IntPtr regKey2 = System.IntPtr.Zero;
            try
            {
                if (selectKey)
                {
                    if (pass.Contains(@"Marnosys") || pass.Contains(@"ClientsInfo"))
                    {
                        pass = pass.Replace(@"SOFTWARE\", "");
                        pass = pass.Replace(@"Wow6432Node\", "");

                        regKey2 = RegHideOpen(pass);
                        // A RegHide handle of zero means the path could not be opened, so it is
                        // created; if creation also gives zero, the final branch logs that no key
                        // exists.
                        if (regKey2 == IntPtr.Zero)
                        {
                            regKey2 = RegHideCreate(pass);
                        }
                    }
                    else
                    {
                        pass = pass.Replace(@"Wow6432Node\", "");
                        // The Wow6432Node segment is removed first. The second argument opens the
                        // key writable, which SetValue needs; on a read-only key SetValue would
                        // throw.
                        regKey = Registry.LocalMachine.OpenSubKey(pass, true);
                        if (regKey == null)
                        {
                            APLog.Print("TRACE", APLog.LogLevel.Debug, @"WriteRegistryKey() キー新規作成");

                            // CreateSubKey opens or creates the key. Missing rights make it throw,
                            // and the catch turns that into false.
                            regKey = Registry.LocalMachine.CreateSubKey(pass);
                        }
                    }
                }
                else
                {
                    pass = pass.Replace(@"Wow6432Node\", "");
                    regKey = Registry.CurrentUser.OpenSubKey(pass, true);
                    if (regKey == null)
                    {
                        APLog.Print("TRACE", APLog.LogLevel.Debug, @"WriteRegistryKey() キー新規作成");

                        regKey = Registry.CurrentUser.CreateSubKey(pass);
                    }
                }

                if (regKey != null)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        // With a non-empty key only the encoded form is stored, so ReadRegistryKey
                        // must be called with the same key to get the plain text back.
                        regKey.SetValue(name, TdesConverter.Encode(key, value), RegistryValueKind.String);
                        ret = true;
                    }
                    else
                    {
                        regKey.SetValue(name, value, RegistryValueKind.String);
                        ret = true;
                    }
                    APLog.Print("TRACE", APLog.LogLevel.Debug, @"WriteRegistryKey() 成功(通常)");
                }
                else if (regKey2 != IntPtr.Zero)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        // ret becomes true once RegHideSet returns without throwing.
                        RegHideSet(regKey2, name, TdesConverter.Encode(key, value));
                        ret = true;
                    }
                    else
                    {
                        RegHideSet(regKey2, name, value);
                        ret = true;
                    }
                    APLog.Print("TRACE", APLog.LogLevel.Debug, @"WriteRegistryKey() 成功(RegHide)");
                }
                else
                {
                    APLog.Print("TRACE", APLog.LogLevel.Debug, @"WriteRegistryKey() キーなし");
                }
            }
            catch (Exception ex)
            {
                APLog.Print("TRACE", APLog.LogLevel.Debug, @"WriteRegistryKey() 失敗 ex=" + ex.ToString());

                ret = false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return ret;
        }

        private bool DeleteRegistryKey(string pass, string name, string key, ref string resultString, bool selectKey)
        {
            // Removes one named value, not a whole key, from the store chosen as in
            // ReadRegistryKey. Returns true once the delete call returns, and false when no key
            // could be opened or an exception occurred.
            APLog.Print("TRACE", APLog.LogLevel.Debug, @"DeleteRegistryKey() pass=" + pass + @", name=" + name);

            bool ret = false;
            RegistryKey regKey = null;
            IntPtr regKey2 = System.IntPtr.Zero;
            try
            {
                if (selectKey)
                {
                    if (pass.Contains(@"Marnosys") || pass.Contains(@"ClientsInfo"))
                    {
                        pass = pass.Replace(@"SOFTWARE\", "");
                        pass = pass.Replace(@"Wow6432Node\", "");

                        regKey2 = RegHideOpen(pass);
                    }
                    else
                    {
                        pass = pass.Replace(@"Wow6432Node\", "");
                        // Opened writable, because DeleteValue on a read-only key throws.
                        regKey = Registry.LocalMachine.OpenSubKey(pass, true);
                    }
                }
                else
                {
                    pass = pass.Replace(@"Wow6432Node\", "");
                    regKey = Registry.CurrentUser.OpenSubKey(pass, true);
                }
                if (regKey != null)
                {
                    // DeleteValue(name) throws ArgumentException when the value does not exist, so
                    // deleting an absent value returns false through the catch.
                    regKey.DeleteValue(name);
                    ret = true;
                }
                else if (regKey2 != IntPtr.Zero)
                {
                    // ret becomes true once RegHideDeleteValue returns without throwing.
                    RegHideDeleteValue(regKey2, name);
                    ret = true;
                }
                else
                {
                    APLog.Print("TRACE", APLog.LogLevel.Debug, @"DeleteRegistryKey() キーなし");
                }
            }
            catch (Exception ex)
            {
                APLog.Print("TRACE", APLog.LogLevel.Debug, @"DeleteRegistryKey() 失敗 ex=" + ex.ToString());

                ret = false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return ret;
        }

        /**
        * @brief	登録No⇒機種コード取得
        * @param	文字列
        * @return	真偽
        */
        private bool GetModelCodeFromRegistrationNo(string strRegistrationNo, ref string strModelCode)
        {
            // Builds a four-character model code from characters 8, 3, 9 and 2 of a 12-character
            // registration number, in that order. For example, 'ABCDEFGHIJKL' gives 'IDJC'. Any
            // other length returns false and leaves strModelCode unchanged. A null input throws
            // NullReferenceException inside the try and also yields false.
            bool wResult = false;
            string s0 = string.Empty;
            string s1 = string.Empty;
            string s2 = string.Empty;
            string s3 = string.Empty;
            try
            {
                if (strRegistrationNo.Length != 12)
                {
                    return false;
                }
                s0 = strRegistrationNo.Substring(8, 1);
                s1 = strRegistrationNo.Substring(3, 1);
                s2 = strRegistrationNo.Substring(9, 1);
                s3 = strRegistrationNo.Substring(2, 1);

                // The order of concatenation matters, because callers parse this code as
                // hexadecimal; '0311' and '1103' are different codes.
                strModelCode = s0 + s1 + s2 + s3;

                wResult = true;
            }
            catch { wResult = false; }

            return wResult;
        }

        /**
        * @brief	登録No⇒シーケンスコード取得
        * @param	文字列
        * @return	真偽
        */
        private bool GetSeqCodeFromRegistrationNo(string strRegistrationNo, ref string strSeqCode)
        {
            // Uses the same scheme with characters 11, 10, 1 and 6; for example, 'ABCDEFGHIJKL'
            // gives 'LKBG'. The output is written only on success, and any length other than 12
            // returns false.
            bool wResult = false;
            string s0 = string.Empty;
            string s1 = string.Empty;
            string s2 = string.Empty;
            string s3 = string.Empty;
            try
            {
                if (strRegistrationNo.Length != 12)
                {
                    return false;
                }
                s0 = strRegistrationNo.Substring(11, 1);
                s1 = strRegistrationNo.Substring(10, 1);
                s2 = strRegistrationNo.Substring(1, 1);
                s3 = strRegistrationNo.Substring(6, 1);

                strSeqCode = s0 + s1 + s2 + s3;

                wResult = true;
            }
            catch { wResult = false; }

            return wResult;
        }

        /**
        * @brief	登録No⇒MACアドレス取得
        * @param	文字列
        * @return	真偽
        */
        private bool GetMacAddressFromRegistrationNo(string strRegistrationNo, ref string strMacAddress)
        {
            // Combines characters 5, 4, 7 and 0; for example, 'ABCDEFGHIJKL' gives 'FEHA'.
            // Together with the model-code and sequence-code getters, this uses each index from 0
            // to 11 exactly once. Any length other than 12 returns false and leaves strMacAddress
            // unchanged.
            bool wResult = false;
            string s0 = string.Empty;
            string s1 = string.Empty;
            string s2 = string.Empty;
            string s3 = string.Empty;
            try
            {
                if (strRegistrationNo.Length != 12)
                {
                    return false;
                }
                s0 = strRegistrationNo.Substring(5, 1);
                s1 = strRegistrationNo.Substring(4, 1);
                s2 = strRegistrationNo.Substring(7, 1);
                s3 = strRegistrationNo.Substring(0, 1);

                strMacAddress = s0 + s1 + s2 + s3;

                wResult = true;
            }
            catch { wResult = false; }

            return wResult;
        }
    }
}
