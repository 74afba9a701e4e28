/*
 * Validates licence registration keys and the combination of keys stored in _lRegistKeyInfoMain
 * and _lRegistKeyInfoOption. GetCheckRegistKeyInfo turns a 16-digit key into a 12-character
 * certificate number, except for fixed demo keys, and extracts model, sequence and board parts
 * through helper methods. CheckRegistKeyIntegrity matches the board part against _strMPRIDInfo and
 * classifies the model as main or option, using the language returned by getInstallLanguage.
 * CheckRegistKeyCombinationMain decodes every stored main entry, resolves which entries win or
 * fail, may ask the user through a message box, and reports an integer code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Timers;
using System.Runtime.Remoting.Contexts;
using System.Data;
using System.Data.Common;
using System.Web;
using Microsoft.VisualBasic;
using Lorvolin.Bus.Asx.FW.APLogLib;

using Lorvolin.Bus.Asx.Logic.LicenceRemoteObject;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;


namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// ライセンス鍵生成管理クラス
    /// </summary>
    public partial class LicenceKeyManage
    {
        #region 登録キー発行取込機能

        /// <summary>
        /// 登録キーから情報を取得
        /// </summary>
        /// <param name="strRegistKey">登録キー</param>
        /// <param name="RegistrationNo">証書番号　登録キーに問題がない場合は必ず値が入る</param>
        /// <returns>true:正常終了、false:異常終了</returns>
        public bool GetCheckRegistKeyInfo(string strRegistKey, ref string RegistrationNo, ref string strModelCode, ref string strSeqCode, ref string strMacAddress)
        {
            
            // Fixed demo keys skip the checksum and bit decoding. Each case sets a fixed
            // certificate number and model code, takes the board part from characters 12 to 15 of
            // _strMPRIDInfo and leaves strSeqCode unchanged. A _strMPRIDInfo shorter than 16
            // characters throws inside the try and ends in false.
            try
            {
                //生成表時サンプル用登録キーの場合は特別処理
                switch (strRegistKey)
                {
                    case DEMO_REGISTKEY_ASM200:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASM200;
                        // X4 writes the number as four uppercase hex digits. For example, 4097
                        // becomes 1001 and 4098 becomes 1002, the value of
                        // SoftModelCode.ASM300_JP.
                        strModelCode = 4097.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASM20:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASM20;
                        strModelCode = 8193.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASM300:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASM300;
                        strModelCode = 4098.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASM30:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASM30;
                        strModelCode = 8194.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASE202:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASE202;
                        strModelCode = 12290.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASE203:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASE203;
                        strModelCode = 12291.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASE204:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASE204;
                        strModelCode = 12292.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASE250:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASE250;
                        strModelCode = 16464.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ZENTELIX:
                        RegistrationNo = DEMO_REGISTRATIONNO_ZENTELIX;
                        strModelCode = 36865.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_FACESEARCH:
                        RegistrationNo = DEMO_REGISTRATIONNO_FACESEARCH;
                        strModelCode = 36873.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASE205:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASE205;
                        strModelCode = 12293.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_HEATMAP:
                        RegistrationNo = DEMO_REGISTRATIONNO_HEATMAP;
                        strModelCode = 16385.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_POS:
                        RegistrationNo = DEMO_REGISTRATIONNO_POS;
                        strModelCode = 16386.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    case DEMO_REGISTKEY_ASE251:
                        RegistrationNo = DEMO_REGISTRATIONNO_ASE251;
                        strModelCode = 16465.ToString("X4");
                        strMacAddress = this._strMPRIDInfo.Substring(12, 4);
                        return true;
                    // Any other key falls through to decoding. A null key also falls through and
                    // then throws on Length, which the catch turns into false.
                    default:
                        break;
                }

                #region 登録キー照合

                //登録キー16桁チェック
                if (strRegistKey.Length != 16)
                {
                    //処理を切る
                    return false;
                }
                //----登録キー確認用コードを求める
                //末尾6桁を1桁ずつ取り出す
                string str1 = strRegistKey.Substring(10, 1);
                string str2 = strRegistKey.Substring(11, 1);
                string str3 = strRegistKey.Substring(12, 1);
                string str4 = strRegistKey.Substring(13, 1);
                string str5 = strRegistKey.Substring(14, 1);
                string str6 = strRegistKey.Substring(15, 1);

                // Each trailing character is one digit, so the sum lies between 0 and 54 (six
                // times 9), the range checked below. For example, trailing 123456 sums to 21.
                int num1 = 0;
                int num2 = 0;
                int num3 = 0;
                int num4 = 0;
                int num5 = 0;
                int num6 = 0;
                int numTotal = 0;

                //全て数値ならば足し合わせる
                if (int.TryParse(str1, out num1) && int.TryParse(str2, out num2) && int.TryParse(str3, out num3)
                    && int.TryParse(str4, out num4) && int.TryParse(str5, out num5) && int.TryParse(str6, out num6))
                {
                    //足し合わせる
                    numTotal = num1 + num2 + num3 + num4 + num5 + num6;
                }

                //想定値以上な場合戻す
                if (numTotal < 0 || numTotal > 54)
                {
                    //処理を切る
                    return false;
                }

                //----登録キー確認用コードをマイナスして戻す
                string str67Keta = strRegistKey.Substring(8, 2);

                // Characters 8 and 9 hold a two-digit value with the checksum added, and
                // subtracting the sum restores the original pair. For example, 30 minus 21 gives
                // 9, which is written back as 09; a negative result rejects the key.
                int num67Keta = 0;
                int num67KetaMain = 0;

                if (int.TryParse(str67Keta, out num67Keta))
                {
                    num67KetaMain = num67Keta - numTotal;
                }

                //範囲外の場合
                if (num67KetaMain < 0 || num67KetaMain > 99)
                {
                    //処理を切る
                    return false;
                }


                //--登録キー確認用コードを求める処理に使った登録キー作り直し
                string strRegistKeyMain = strRegistKey.Substring(0, 8) + num67KetaMain.ToString("00", null) + strRegistKey.Substring(10, 6);

                // 登録キーを8桁ずつに分割
                string strOption1 = strRegistKeyMain.Substring(0, 8);
                // The restored 16 characters are read as two 8-digit decimal numbers. Any
                // non-digit makes Convert.ToInt32 throw, which the catch turns into false.
                string strOption2 = strRegistKeyMain.Substring(8, 8);

                int iNum1 = Convert.ToInt32(strOption1, 10);
                int iNum2 = Convert.ToInt32(strOption2, 10);

                if (iNum1 < 0 || iNum1 > 99999999 || iNum2 < 0 || iNum2 > 99999999)
                {
                    //登録キー内容異常
                    return false;
                }

                // Padding to 24 binary digits lets each loop below read three 8-bit groups from
                // the left. For example, 1 becomes 23 zeros followed by 1.
                string strBin1 = Convert.ToString(iNum1, 2).PadLeft(24, '0');
                string strBin2 = Convert.ToString(iNum2, 2).PadLeft(24, '0');

                string strDecodeRegistNo = string.Empty;
                int iCount = 0;

                // Each 8-bit group is rotated left by one bit and written as two hex digits, one
                // per 4-bit half, so the loop adds exactly six characters. For example, group
                // 10000001 becomes 00000011 and adds 03.
                for (int ii = 0; ii < 3; ii++)
                {
                    string strTemp = strBin1.Substring(iCount, 8);
                    string strCheckBin = strTemp.Substring(1, 7) + strTemp.Substring(0, 1);

                    //16進数に変更する
                    string strUpBin = strCheckBin.Substring(0, 4);
                    string strDownBin = strCheckBin.Substring(4, 4);
                    string strUpHex = Convert.ToString(Convert.ToInt32(strUpBin, 2), 16);
                    string strDownHex = Convert.ToString(Convert.ToInt32(strDownBin, 2), 16);

                    strDecodeRegistNo += strUpHex + strDownHex;
                    iCount += 8;
                }

                int iCount2 = 0;

                // Applies the same transformation to the second half and appends it after the
                // first six characters. This gives a 12-character certificate number, which is
                // then uppercased.
                for (int ii = 0; ii < 3; ii++)
                {
                    string strTemp = strBin2.Substring(iCount2, 8);
                    string strCheckBin = strTemp.Substring(1, 7) + strTemp.Substring(0, 1);

                    //16進数に変更する
                    string strUpBin = strCheckBin.Substring(0, 4);
                    string strDownBin = strCheckBin.Substring(4, 4);
                    string strUpHex = Convert.ToString(Convert.ToInt32(strUpBin, 2), 16);
                    string strDownHex = Convert.ToString(Convert.ToInt32(strDownBin, 2), 16);

                    strDecodeRegistNo += strUpHex + strDownHex;
                    iCount2 += 8;
                }

                //証書番号を作成
                RegistrationNo = strDecodeRegistNo.ToUpper();

                // Model, sequence and board parts come from GetModelCodeFromRegistrationNo,
                // GetSeqCodeFromRegistrationNo and GetMacAddressFromRegistrationNo. Each ref
                // argument is overwritten only when its helper returns true; otherwise the
                // caller's value stays.
                string strModelCodeTmp = string.Empty;
                string strSeqCodeTmp = string.Empty;
                string strMacAddressTmp = string.Empty;
                if (GetModelCodeFromRegistrationNo(RegistrationNo, ref strModelCodeTmp))
                {
                    strModelCode = strModelCodeTmp;
                }
                if (GetSeqCodeFromRegistrationNo(RegistrationNo, ref strSeqCodeTmp))
                {
                    strSeqCode = strSeqCodeTmp;
                }
                if (GetMacAddressFromRegistrationNo(RegistrationNo, ref strMacAddressTmp))
                {
                    strMacAddress = strMacAddressTmp;
                }

                #endregion

            }
            catch
            {
                //処理を切る
                return false;
            }

            // True only means the key decoded to a certificate number. A failed helper above does
            // not change the result.
            return true;
        }

        #region ライセンス整合性チェック

        /// <summary>
        /// 対象ソフトのライセンス認証の必要性をチェック
        /// </summary>
        /// <param name="strModelCode">証書番号から取得したモデルコード</param>
        /// <param name="strMacAddress">証書番号から取得したマザーボードID</param>
        /// <param name="CheckLicence">本体の場合true、オプションの場合falseをセット</param>
        /// <param name="category">セット区分 1:本体、2:オプション、3:本体でオプションをセットしている</param>
        /// <returns>本体またはオプションと確認できた場合はtrue、その他はfalse</returns>
        public bool CheckRegistKeyIntegrity(string strModelCode, string strMacAddress, ref bool CheckLicence, ref int category)
        {
            // The board part must equal characters 12 to 15 of a 16-character _strMPRIDInfo. An
            // empty, null or differently sized value fails before any model lookup.
            try
            {
                //本体ライセンスチェック
                if (!string.IsNullOrEmpty(this._strMPRIDInfo))
                {
                    if (this._strMPRIDInfo.Length == 16)
                    {
                        if (strMacAddress != this._strMPRIDInfo.Substring(12, 4))
                        {
                            //証書でマザーボードIDが異なる
                            return false;
                        }
                    }
                    else
                    {
                        //マザーボードIDの桁数が異常
                        return false;
                    }
                }
                else
                {
                    //マザーボードIDが異常
                    return false;
                }



                //本体かチェック
                string strSoftName = string.Empty;
                int iCategory = 0;
                int iScreenId = 0;
                int iLicense = 0;

                // A model known as a main product returns here unless the language is empty or ja
                // and the model is one of the four SoftModelCode values. For example, model 1002
                // parses to 0x1002, which is ASM300_JP, so under ja it skips this return and is
                // tried as an option below.
                if (GetMainInfoFromModelCode2(strModelCode, ref strSoftName, ref iCategory, ref iScreenId, ref iLicense))
                {
                    //---多言語切り替え対応に伴い、登録キーのジャンル + 言語確認
                    string strLcId = getInstallLanguage();

                    if (strLcId == "" || strLcId == "ja")
                    {
                        if (int.Parse(strModelCode, System.Globalization.NumberStyles.HexNumber) != (int)SoftModelCode.ASM300_JP && int.Parse(strModelCode, System.Globalization.NumberStyles.HexNumber) != (int)SoftModelCode.ASM30_JP &&
                            int.Parse(strModelCode, System.Globalization.NumberStyles.HexNumber) != (int)SoftModelCode.ASE202_JP && int.Parse(strModelCode, System.Globalization.NumberStyles.HexNumber) != (int)SoftModelCode.ASE204_JP)
                        {
                            //各言語の場合ライセンスチェックスルー
                            CheckLicence = true;
                            category = iCategory;
                            return true;
                        }
                    }
                    else
                    {
                        //各言語の場合ライセンスチェックスルー
                        CheckLicence = true;
                        category = iCategory;
                        return true;
                    }
                }


                //オプションかチェック
                string strOptionName = string.Empty;
                int iCategoryOption = 0;
                int iScreenIdOption = 0;
                int iLicenseOption = 0;

                // An option model sets CheckLicence to false and reports the option table's
                // category. A model found in neither table reaches the final return false, and
                // parse errors end there through the catch.
                if (GetOptionInfoFromModelCode(strModelCode, ref strOptionName, ref iCategoryOption, ref iScreenIdOption, ref iLicenseOption))
                {
                    //オプション
                    CheckLicence = false;
                    category = iCategoryOption;
                    return true;
                }
            }
            catch
            {
                //本体か確認できない商品コード
                return false;
            }
            return false;
        }

        /// <summary>
        /// インストール言語をレジストリから取得
        /// </summary>
        /// <returns>言語コード（取得できない場合は空文字）</returns>
        private string getInstallLanguage()
        {
            // Returns empty when the key is missing, the value is empty or the read fails.
            // CheckRegistKeyIntegrity treats that empty result the same as ja.
            string strLanguage = "";
            Microsoft.Win32.RegistryKey regKey = null;

            try
            {
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Lorvolin\\ASM300");
                if (regKey != null)
                {
                    // GetValue returns null for a missing value, so ToString throws and the catch
                    // logs the exception and leaves the result empty.
                    string strValue = regKey.GetValue("LanguageDefault").ToString();
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        strLanguage = strValue;
                        APLog.Print("TRACE", APLog.LogLevel.Debug, "ReadRegistryKey() 成功(通常)");
                    }
                    else
                    {
                        APLog.Print("TRACE", APLog.LogLevel.Debug, "ReadRegistryKey() 値なし(通常)");
                    }
                }
            }
            catch (System.Exception ex)
            {
                APLog.Print("TRACE", APLog.LogLevel.Debug, "ReadRegistryKey() 失敗 ex=" + ex.ToString());
            }
            finally
            {
                // Closing in finally releases the key handle on every path, including exceptions.
                if (regKey != null)
                {
                    regKey.Close();
                }
            }

            return strLanguage;
        }

        #endregion

        #endregion

        #region 登録キー整合性チェック

        /// <summary>
        /// 登録キー整合性チェック
        /// </summary>
        /// <param name="errorRegistKey">チェックでエラーとなった登録キーリスト</param>
        /// <param name="delRegistKey">削除対象の登録キーリスト</param>
        /// <param name="registrationDate">優先する登録日</param>
        /// <param name="delRegistKeyInfoOption">無効化するオプションキー</param>
        /// <param name="exceptAsr500DelMsg">追加の削除確認メッセージ</param>
        /// <param name="dlgMsgList">確認ダイアログ用メッセージリスト</param>
        /// <returns></returns>
        public int CheckRegistKeyCombinationMain(ref List<RegistKeyInfoMain> errorRegistKey, ref List<RegistKeyInfoMain> delRegistKey, ref DateTime registrationDate, ref RegistKeyInfoOption delRegistKeyInfoOption, string exceptAsr500DelMsg, List<string> dlgMsgList)
        {
            // Return codes are: 1 normal, 2 an option key is to be invalidated, 3 to 6 a special
            // period case, 0 a key error or any exception, and -1 the user cancelled. The code is
            // -3 for a duplicated ASM300_JP or ASM30_JP key, or for a free key with an
            // unregistered option among three or more entries. Failing entries are appended to
            // errorRegistKey and entries to delete to delRegistKey, both lists owned by the
            // caller.
            try
            {
                // These slots start as empty objects rather than null, so reading RegistKey or
                // RegistrationDate on an unfilled slot never throws. The date of an unfilled slot
                // is DateTime.MinValue.
                RegistKeyInfoMain rkiMainAsm200 = new RegistKeyInfoMain();
                RegistKeyInfoMain rkiMainAsm300 = new RegistKeyInfoMain();
                RegistKeyInfoMain rkiMainRegist = new RegistKeyInfoMain();
                RegistKeyInfoMain rkiOptionRegist = new RegistKeyInfoMain();
                RegistKeyInfoMain rkiOptionFree = new RegistKeyInfoMain();
                
                //チェック用変数初期化
                string strRegistrationNo = null;
                string ModelCode = null;
                string SeqCode = null;
                string MacAddress = null;
                // These flags are set by the scans below and read only after all entries have been
                // seen.
                bool isDemoExtension = false;
                bool isFreeErr = false;
                bool isAsmErr = false;

                // lMainKey collects each key text once, and lMainKeyErr collects each key seen
                // again, also once. For example, keys A, B, A give lMainKeyErr = [A].
                var lMainKey = new List<string>();
                var lMainKeyErr = new List<string>();

                //本体リストに重複があるか
                foreach (var key in _lRegistKeyInfoMain)
                {
                    if (lMainKey.Contains(key.RegistKey))
                    {
                        // 包含あり、lMainKeyにあり
                        if (!lMainKeyErr.Contains(key.RegistKey))
                        {
                            lMainKeyErr.Add(key.RegistKey);
                        }
                    }
                    else
                    {
                        // 包含なしキー設定
                        lMainKey.Add(key.RegistKey);
                    }
                }

                if (lMainKeyErr.Count > 0)
                {
                    //本体リストが複数同じならエラー
                    foreach (var reg in _lRegistKeyInfoMain)
                    {
                        // Every entry carrying a duplicated key is reported, first occurrence
                        // included. Contains compares references, so two separate entries with
                        // equal fields are both added.
                        if (lMainKeyErr.Contains(reg.RegistKey) && !errorRegistKey.Contains(reg))
                        {
                            errorRegistKey.Add(reg);
                            string chkStrRegistrationNo = "";
                            string chkModelCode = "";
                            string chkSeqCode = "";
                            string chkMacAddress = "";

                            if (GetCheckRegistKeyInfo(reg.RegistKey, ref chkStrRegistrationNo, ref chkModelCode, ref chkSeqCode, ref chkMacAddress))
                            {
                                if (int.Parse(chkModelCode, System.Globalization.NumberStyles.HexNumber) == (int)SoftModelCode.ASM300_JP ||
                                    int.Parse(chkModelCode, System.Globalization.NumberStyles.HexNumber) == (int)SoftModelCode.ASM30_JP)
                                {
                                    isAsmErr = true;
                                }
                            }
                        }
                    }
                    // Duplicates end the check before the other keys are decoded. The result is -3
                    // when one of them decodes to the ASM300_JP or ASM30_JP model code, else 0.
                    return isAsmErr ? -3 : 0;
                }

                // The ref variables are reused for every entry because only pass or fail matters
                // here. Any undecodable key becomes an error.
                foreach (RegistKeyInfoMain reg in _lRegistKeyInfoMain)
                {
                    //本体リストを1キーとして判定
                    if (GetCheckRegistKeyInfo(reg.RegistKey, ref strRegistrationNo, ref ModelCode, ref SeqCode, ref MacAddress) == false && errorRegistKey.Contains(reg) == false)
                    {
                        //キー取得するか検査すると失敗すればエラー
                        errorRegistKey.Add(reg);
                    }
                }

                // A single undecodable key returns 0 before any combination is judged.
                if (errorRegistKey.Count > 0)
                {
                    return 0;
                }

                var isOptionInvalidated = false;
                var isPeriod300DemoTolite = false;
                var isPeriod300Lite = false;
                var isPeriod300Cal = false;
                var isPeriod300DemoToCal = false;

                // Registered entries are sorted into slots by software type and category, and a
                // later entry overwrites an earlier one in the same slot. Slots left unfilled keep
                // the fresh objects with a null RegistKey, which the checks below treat as absent.
                foreach (RegistKeyInfoMain reg in _lRegistKeyInfoMain)
                {
                    if (reg.RegistrationExistence == 1)
                    {
                        //200,300を分離する
                        LicenceKeyManage.SoftCategory temp = LicenceKeyManage.SoftCategory.None;
                        // CheckRegistKeyAsmType works on the stored certificate number. Entries it
                        // cannot type stay out of both ASM slots but are still sorted by category
                        // below.
                        if (CheckRegistKeyAsmType(reg.RegistrationNo, ref temp))
                        {
                            if (temp == LicenceKeyManage.SoftCategory.Asm300 ||
                                temp == LicenceKeyManage.SoftCategory.Asm30 ||
                                temp == LicenceKeyManage.SoftCategory.Asm300CH)
                            {
                                rkiMainAsm300 = reg;
                            }
                            else if (temp == LicenceKeyManage.SoftCategory.Asm200 ||
                                temp == LicenceKeyManage.SoftCategory.Asm20)
                            {
                                rkiMainAsm200 = reg;
                            }
                        }
                        // Category 1 entries fill no extra slot. A registered category 3 sets
                        // isFreeErr and a registered category 2 becomes rkiOptionRegist, while
                        // unregistered category 2 and 3 entries fill rkiOptionFree and set
                        // isDemoExtension.
                        if (reg.Category != 1)
                        {
                            if (reg.Category == 3)
                            {
                                //フリー設定
                                isFreeErr = true;
                            }
                            else if (reg.Category == 2)
                            {
                                //オプション
                                rkiOptionRegist = reg;
                            }
                        }
                    }
                    else
                    {
                        //未登録
                        if (reg.Category == 2)
                        {
                            rkiOptionFree = reg;
                        }
                        if (reg.Category == 3)
                        {
                            isDemoExtension = true;
                        }
                    }
                }

                // Each entry's stored RegistrationNo yields its model code. That code is checked
                // against the ASM200 and ASM300 keys picked above.
                foreach (RegistKeyInfoMain reg in _lRegistKeyInfoMain)
                {
                    //本体リストの組み合わせ確認
                    string ModelStr = string.Empty;

                    if (GetModelCodeFromRegistrationNo(reg.RegistrationNo, ref ModelStr))
                    {
                        // The model text is hex, so for example 2002 parses to 0x2002, which is
                        // 8194.
                        int ModelInt = int.Parse(ModelStr, System.Globalization.NumberStyles.HexNumber);
                        // combinationErr starts as ERR, so unless CheckRegistKeyCombination
                        // assigns it the entry counts as an error. Entries whose certificate
                        // number yields no model code are skipped entirely.
                        LicenceKeyManage.CombinationType combinationErr = LicenceKeyManage.CombinationType.ERR;
                        CheckRegistKeyCombination(rkiMainAsm200.RegistKey, rkiMainAsm300.RegistKey, ModelInt, reg.RegistrationExistence, ref combinationErr);
                        int remainDays = 0;
                        switch (combinationErr)
                        {
                            case LicenceKeyManage.CombinationType.OK:
                                break;
                            // A category 1 entry takes the ASM300 entry without a period check.
                            // Any other entry needs CheckRegistKeyPeriod to pass on the ASM300
                            // date, which then also becomes registrationDate; otherwise the entry
                            // is reported.
                            case LicenceKeyManage.CombinationType.PERIOD300:
                                //本体の場合は300に決定
                                if (reg.Category == 1)
                                {
                                    rkiMainRegist = rkiMainAsm300;
                                }
                                else
                                {
                                    //期限内なら300に決定、期限切れならエラー
                                    if (Instance.CheckRegistKeyPeriod(rkiMainAsm300.RegistrationDate, ref remainDays))
                                    {
                                        rkiMainRegist = rkiMainAsm300;
                                        registrationDate = rkiMainAsm300.RegistrationDate;
                                    }
                                    else
                                    {
                                        if (!errorRegistKey.Contains(reg))
                                        {
                                            errorRegistKey.Add(reg);
                                        }
                                    }
                                }
                                break;
                            // This case and the four lite and cal cases choose the first stored
                            // entry, whichever entry triggered them.
                            case LicenceKeyManage.CombinationType.PERIOD200:
                                rkiMainRegist = _lRegistKeyInfoMain[0];
                                break;
                            // Applies the same period rule as above to the ASM200 entry's date.
                            case LicenceKeyManage.CombinationType.PERIOD200_DEMO:
                                if (Instance.CheckRegistKeyPeriod(rkiMainAsm200.RegistrationDate, ref remainDays))
                                {
                                    rkiMainRegist = rkiMainAsm200;
                                    registrationDate = rkiMainAsm200.RegistrationDate;
                                }
                                else
                                {
                                    if (!errorRegistKey.Contains(reg))
                                    {
                                        errorRegistKey.Add(reg);
                                    }
                                }
                                break;
                            case LicenceKeyManage.CombinationType.PERIOD300_DEMO_TO_LITE:
                                rkiMainRegist = _lRegistKeyInfoMain[0];
                                // These flags only select the return code at the end, and later
                                // entries can set further flags.
                                isPeriod300DemoTolite = true;
                                break;
                            case LicenceKeyManage.CombinationType.PERIOD300_LITE:
                                rkiMainRegist = _lRegistKeyInfoMain[0];
                                isPeriod300Lite = true;
                                break;
                            case LicenceKeyManage.CombinationType.PERIOD300_CAL:
                                rkiMainRegist = _lRegistKeyInfoMain[0];
                                isPeriod300Cal = true;
                                break;
                            case LicenceKeyManage.CombinationType.PERIOD300_DEMO_TO_CAL:
                                rkiMainRegist = _lRegistKeyInfoMain[0];
                                isPeriod300DemoToCal = true;
                                break;
                            // An incompatible combination reports this entry. The loop still
                            // checks the rest, so all failing entries are collected.
                            case LicenceKeyManage.CombinationType.ERR:
                                if (!errorRegistKey.Contains(reg))
                                {
                                    errorRegistKey.Add(reg);
                                }
                                break;
                        }
                    }
                }


                if (errorRegistKey.Count > 0)
                {
                    return 0;
                }

                //本体リストが3つ+オプション含む場合
                if (_lRegistKeyInfoMain.Count >= 3 && isFreeErr && string.IsNullOrEmpty(rkiOptionFree.RegistKey) == false)
                {
                    // OPがフリーのためエラーとして措置用エラー区分-3
                    errorRegistKey = _lRegistKeyInfoMain;
                    return -3;
                }

                //本体リストが3つ+OP含む場合の判定
                if (_lRegistKeyInfoMain.Count >= 3 && string.IsNullOrEmpty(rkiOptionRegist.RegistKey) == false)
                {
                    delRegistKey.Add(rkiOptionRegist);
                    if (string.IsNullOrEmpty(rkiOptionFree.RegistKey) == false)
                    {
                        //フリー＋オプションの削除対象に計測実行権限が含まれたのでその期限優先
                        //優先期限は、この本体が切れてる場合を考慮し日付を引っ張る
                        registrationDate = rkiOptionRegist.RegistrationDate;
                    }
                }

                //体験版期限延長した場合の期限切れオプションキー一旦無効の判定
                if (isDemoExtension)
                {
                    //無効化されるオプションキー(種別)とメッセージを保存する変数
                    string delMsgOption = "";
                    RegistKeyInfoOption delRegistKeyInfoOptionTmp = new RegistKeyInfoOption();

                    // Looks for the first registered option whose Function is 4, the same value as
                    // FUNCTION_ID.VA_END. Every language branch breaks, so at most one option is
                    // selected.
                    foreach (var optInfo in _lRegistKeyInfoOption)
                    {
                        if (optInfo.Function == 4 && optInfo.RegistrationExistence == 1)
                        {
                            string lang = string.Empty;
                            //LicenceKeyManageがFw.Commonにあるため、DBインスタンスの利用不可。そのため、Logicレイヤに統一する必要あり（多少の影響が出るため現状は対処せず）
                            //lang_file：動画分析サーバ（licenceService）なので↓の処理を通す必要あり。
                            if (instance != null)
                            {
                                lang = RegistryRemoteObjectManager.Instance.ASDB.GetStringRegistry("ASM300_Setting", "LanguageSetting");
                            }
                            else
                            {
                                lang = GetStringRegistry("ASM300_Setting", "LanguageSetting");
                            }
                            // ja appends dlgMsgList[1] after the product number, and zh-CN uses a
                            // built-in Chinese sentence. Any other language, including an empty
                            // one, puts dlgMsgList[1] before the product number.
                            if (lang == "ja")
                            {
                                delMsgOption = "・" + optInfo.ProductNo + dlgMsgList[1];
                                delRegistKeyInfoOptionTmp = optInfo;
                                break;
                            }
                            else if (lang == "zh-CN")
                            {
                                delMsgOption = "・删除" + optInfo.ProductNo + "的试用版。\n"; 
                                delRegistKeyInfoOptionTmp = optInfo;

                                break;
                            }
                            else
                            {
                                delMsgOption = "・" + dlgMsgList[1] + optInfo.ProductNo + ".\n";
                                delRegistKeyInfoOptionTmp = optInfo;

                                break;
                            }
                        }
                    }
                    // The dialog appears when there is an option to report or exceptAsr500DelMsg
                    // is non-empty. dlgMsgList[0] opens the text, [2] closes it and [3] is the
                    // caption, so the list needs at least four items here.
                    if (!string.IsNullOrEmpty(delMsgOption) || !string.IsNullOrEmpty(exceptAsr500DelMsg))
                    {
                        //確認メッセージを作成して表示
                        string msg = dlgMsgList[0];
                        if (!string.IsNullOrEmpty(delMsgOption))
                        {
                            msg += delMsgOption;
                        }
                        if (!string.IsNullOrEmpty(exceptAsr500DelMsg))
                        {
                            msg += exceptAsr500DelMsg;
                        }
                        msg += dlgMsgList[2];

                        // Button2 makes Cancel the default button, so pressing Enter cancels.
                        DialogResult dlr = MessageBox.Show(msg, dlgMsgList[3], MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        // Cancelling returns -1 at once, and a registered option added to
                        // delRegistKey above stays in the caller's list.
                        if (dlr == DialogResult.Cancel)
                        {
                            return -1;
                        }

                        // Only on OK is the chosen option handed back and isOptionInvalidated set.
                        // If no option matched, delRegistKeyInfoOption receives a fresh empty
                        // object.
                        delRegistKeyInfoOption = delRegistKeyInfoOptionTmp;
                        isOptionInvalidated = true;
                    }
                }

                //削除対象の本体を追加
                if (string.IsNullOrEmpty(rkiMainRegist.RegistKey) == false)
                {
                    // The chosen main entry is queued after any option. It stays empty when every
                    // combination result was OK.
                    delRegistKey.Add(rkiMainRegist);
                }

                // When several flags are set, the precedence is 3 (demo to lite), then 4 (demo to
                // cal), 5 (lite) and 6 (cal). After those comes 2 for an invalidated option, else
                // 1.
                if (isPeriod300DemoTolite)
                {
                    return 3;
                }
                if (isPeriod300DemoToCal)
                {
                    return 4;
                }
                if (isPeriod300Lite)
                {
                    return 5;
                }
                if (isPeriod300Cal)
                {
                    return 6;
                }

                //OPが無効化のみなら
                if (isOptionInvalidated)
                {
                    return 2;
                }
                
                return 1;
            }
            catch
            {
                // Any exception, including an index error from a dlgMsgList that is too short,
                // gives 0, the same code as a key error.
                return 0;
            }
        }

        #endregion
    }
}
