/*
 * Decides whether the permanent ("retail") key and the time-limited ("retail300") key registered
 * on a workstation may be combined with a requested model code, and reports the outcome through a
 * CombinationType. CheckRegistKeyCombination first stops early if an authorisation flag already
 * exists. Otherwise it turns both keys into hexadecimal model codes and requires the installed
 * product and the requested model to map to the same SoftCategory via CheckAsmType. It then looks
 * up the key codes in a table chosen by the requested model. CheckRegistKeyAsmType uses the same
 * mapping to classify a single registration number.
 */
using System.Windows.Forms;

namespace Lorvolin.Bus.Asx.FW.Common
{
    public partial class LicenceKeyManage 
    {
        /// <summary>
        /// Writes its result only through the ref combinationType. Every path that returns or
        /// breaks has assigned it, so the caller's incoming value is never left in place. The flow
        /// is: an existing flag, then the SoftCategory check, then the pattern chosen by modelCode.
        /// Within a pattern, the permanent key is checked before the time-limited key.
        /// </summary>
        public void CheckRegistKeyCombination(string strRegistedRetail, string strRegistedRetail300, int modelCode, int registrationExistence, ref LicenceKeyManage.CombinationType combinationType)
        {
            // These model codes stay 0 when a key is null or its fields cannot be extracted. 0
            // appears in no case list below, so such a key always ends up as ERR in the key
            // switches.
            int regisKeyCodeRetail300 = 0;
            int registedRetail = 0;
            string strRegistedRetailToken = null;
            string strRegistedRetailModelCode = null;
            string strRegistedRetailSerial = null;
            string strRegistedRetailInspection = null;
            string strRegistedRetail300Token = null;
            string strRegistedRetail300ModelCode = null;
            string strRegistedRetail300Serial = null;
            string strRegistedRetail300Inspection = null;
            bool r2Exists = false;
            // asmTypeR2 receives the installed product's category and is later passed as
            // installType. That is why the installed product must be classified before the
            // requested model.
            LicenceKeyManage.SoftCategory asmTypeR2 = LicenceKeyManage.SoftCategory.None;
            LicenceKeyManage.SoftCategory regisKeyAsmType = LicenceKeyManage.SoftCategory.None;
            // 既に認証フラグが存在している場合は認証OK
            if (registrationExistence == 1)
            {
                // Returning here skips all key parsing and table checks. Only the exact value 1
                // counts; any other value, including 0 or a negative, goes on to the full check.
                combinationType = LicenceKeyManage.CombinationType.OK;
                return;
            }

            // 登録キーのモデルコードを数値変換
            if ((strRegistedRetail != null) && this.GetCheckRegistKeyInfo(strRegistedRetail, ref strRegistedRetailToken, ref strRegistedRetailModelCode, ref strRegistedRetailSerial, ref strRegistedRetailInspection))
            {
                // The model-code field is read as hexadecimal, so a field of "1002" becomes 0x1002
                // (4098) and matches the case labels below. A field with non-hex characters makes
                // int.Parse throw a FormatException out of this method.
                registedRetail = int.Parse(strRegistedRetailModelCode, System.Globalization.NumberStyles.HexNumber);
            }

            if ((strRegistedRetail300 != null) && this.GetCheckRegistKeyInfo(strRegistedRetail300, ref strRegistedRetail300Token, ref strRegistedRetail300ModelCode, ref strRegistedRetail300Serial, ref strRegistedRetail300Inspection))
            {
                // Same parsing for the time-limited key. Its result is only read when
                // strRegistedRetail300 is non-null, and then only in the period switches.
                regisKeyCodeRetail300 = int.Parse(strRegistedRetail300ModelCode, System.Globalization.NumberStyles.HexNumber);
            }

            // インストールファイルのASMの種類の取得と指定モデルのASMの種類の取得。
            r2Exists = this.CheckAsmType(int.Parse(_instrallationInfo.ModelCode, System.Globalization.NumberStyles.HexNumber), LicenceKeyManage.SoftCategory.None, ref asmTypeR2);
            // Both category lookups run before the && is judged, because r2Exists is the
            // right-hand operand. The installed code is classified with installType None, so codes
            // such as 0x408 give Asm300 for it. For example, installed 0x232 gives Asm300CH, and
            // requested 0x408 then also gives Asm300CH, so they match. Installed 0x235 gives
            // Asm30, while requested 0x408 gives Asm300, so the request is rejected.
            if (this.CheckAsmType(modelCode, asmTypeR2, ref regisKeyAsmType) && r2Exists)
            {
                // 指定モデルのASMの種類とインストールファイルのASMの種類が異なる場合は認証NG
                if (asmTypeR2 != regisKeyAsmType)
                {
                    // Setting ERR and returning here means no key table is consulted when the
                    // product families differ, even if the keys themselves would be accepted.
                    combinationType = LicenceKeyManage.CombinationType.ERR;
                    return;
                }
            }
            else
            {
                // ASMの種類が取得できなかった場合も認証NG。
                combinationType = LicenceKeyManage.CombinationType.ERR;
                // Reached when either model code is outside CheckAsmType's table, for example an
                // unparsable installed code mapped to None.
                return;
            }

            // Each region handles one group of requested model codes. A region's permanent-key
            // switch may set a value that its time-limited switch then replaces. When both keys
            // exist, the returned value therefore comes from the time-limited key alone.
            switch (modelCode)
            {
                #region パターン1

                // For 0x1002 and 0x2002, a missing pair of keys is accepted. A permanent key in
                // the listed set gives OK. A time-limited key must itself carry 0x1002 or 0x2002
                // to give PERIOD300.
                case 0x1002:
                case 0x2002:
                    // 登録キーがない場合は認証OK
                    if ((strRegistedRetail == null) && (strRegistedRetail300 == null))
                    {
                        combinationType = LicenceKeyManage.CombinationType.OK;
                        return;
                    }

                    if (strRegistedRetail != null)
                    {
                        // This permanent-key list includes 0x2001. Patterns 2 and 3 leave it out,
                        // so a permanent key 0x2001 gives OK here but ERR for requested 0x408 or
                        // 0x1552.
                        switch (registedRetail)
                        {
                            case 0x201:
                            case 0x202:
                            case 0x203:
                            case 0x204:
                            case 0x205:
                            case 0x206:
                            case 0x211:
                            case 0x212:
                            case 0x291:
                            case 0x292:
                            case 0x1001:
                            case 0x2001:
                                combinationType = LicenceKeyManage.CombinationType.OK;
                                break;
                            default:
                                combinationType = LicenceKeyManage.CombinationType.ERR;
                                break;
                        }
                    }

                    if (strRegistedRetail300 == null)
                    {
                        // Returning here keeps the value from the permanent-key switch as the
                        // final answer when no time-limited key is registered.
                        return;
                    }

                    //periodの登録キー
                    switch (regisKeyCodeRetail300)
                    {
                        // Any other time-limited code, including the 0 left by a failed parse,
                        // turns the result into ERR, even if the permanent key was accepted above.
                        case 0x1002:
                        case 0x2002:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300;
                            break;
                        default:
                            combinationType = LicenceKeyManage.CombinationType.ERR;
                            break;
                    }
                    break;

                #endregion

                #region パターン2

                // Requested 0x408 uses the same rules as pattern 1 except for the lists. The
                // permanent list omits 0x2001, and the time-limited key chooses between two
                // distinct upgrade results instead of plain PERIOD300.
                case 0x408:
                    // 登録キーがない場合は認証OK
                    if ((strRegistedRetail == null) && (strRegistedRetail300 == null))
                    {
                        combinationType = LicenceKeyManage.CombinationType.OK;
                        return;
                    }

                    if (strRegistedRetail != null)
                    {
                        // Example: a permanent key with field "2001" parses to 0x2001. That value
                        // is not listed here, so combinationType becomes ERR. A later time-limited
                        // switch can still replace that ERR.
                        switch (registedRetail)
                        {
                            case 0x201:
                            case 0x202:
                            case 0x203:
                            case 0x204:
                            case 0x205:
                            case 0x206:
                            case 0x211:
                            case 0x212:
                            case 0x291:
                            case 0x292:
                            case 0x1001:
                                combinationType = LicenceKeyManage.CombinationType.OK;
                                break;
                            default:
                                combinationType = LicenceKeyManage.CombinationType.ERR;
                                break;
                        }
                    }

                    if (strRegistedRetail300 == null)
                    {
                        return;
                    }

                    //periodの登録キー
                    switch (regisKeyCodeRetail300)
                    {
                        // The time-limited code decides which variant is reported. 0x1002 gives
                        // PERIOD300_DEMO_TO_LITE and 0x1552 gives PERIOD300_CAL. A key carrying
                        // 0x408 itself is not accepted here.
                        case 0x1002:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300_DEMO_TO_LITE;
                            break;
                        case 0x1552:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300_CAL;
                            break;
                        default:
                            combinationType = LicenceKeyManage.CombinationType.ERR;
                            break;
                    }
                    break;

                #endregion

                #region パターン3

                // Requested 0x1552 mirrors pattern 2, with the roles of 0x408 and 0x1552 swapped
                // in the time-limited table.
                case 0x1552:
                    // 登録キーがない場合は認証OK
                    if ((strRegistedRetail == null) && (strRegistedRetail300 == null))
                    {
                        combinationType = LicenceKeyManage.CombinationType.OK;
                        return;
                    }

                    if (strRegistedRetail != null)
                    {
                        switch (registedRetail)
                        {
                            case 0x201:
                            case 0x202:
                            case 0x203:
                            case 0x204:
                            case 0x205:
                            case 0x206:
                            case 0x211:
                            case 0x212:
                            case 0x291:
                            case 0x292:
                            case 0x1001:
                                combinationType = LicenceKeyManage.CombinationType.OK;
                                break;
                            default:
                                combinationType = LicenceKeyManage.CombinationType.ERR;
                                break;
                        }
                    }

                    if (strRegistedRetail300 == null)
                    {
                        return;
                    }

                    //periodの登録キー
                    switch (regisKeyCodeRetail300)
                    {
                        // 0x1002 gives PERIOD300_DEMO_TO_CAL and 0x408 gives PERIOD300_LITE. A
                        // time-limited key of 0x1552 falls to default and gives ERR.
                        case 0x1002:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300_DEMO_TO_CAL;
                            break;
                        case 0x408:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300_LITE;
                            break;
                        default:
                            combinationType = LicenceKeyManage.CombinationType.ERR;
                            break;
                    }
                    break;

                #endregion

                #region パターン4

                // For 0x231 to 0x234, the permanent list is the same as pattern 1. The
                // time-limited list is broad and includes every code from 0x231 to 0x242 plus
                // 0x408, 0x1002, 0x1552 and 0x2002.
                case 0x231:
                case 0x232:
                case 0x233:
                case 0x234:
                    // 登録キーがない場合は認証OK
                    if ((strRegistedRetail == null) && (strRegistedRetail300 == null))
                    {
                        combinationType = LicenceKeyManage.CombinationType.OK;
                        return;
                    }

                    if (strRegistedRetail != null)
                    {
                        switch (registedRetail)
                        {
                            case 0x201:
                            case 0x202:
                            case 0x203:
                            case 0x204:
                            case 0x205:
                            case 0x206:
                            case 0x211:
                            case 0x212:
                            case 0x291:
                            case 0x292:
                            case 0x1001:
                            case 0x2001:
                                combinationType = LicenceKeyManage.CombinationType.OK;
                                break;
                            default:
                                combinationType = LicenceKeyManage.CombinationType.ERR;
                                break;
                        }
                    }

                    if (strRegistedRetail300 == null)
                    {
                        return;
                    }

                    //periodの登録キー
                    switch (regisKeyCodeRetail300)
                    {
                        // All accepted time-limited codes map to the single result PERIOD300. No
                        // upgrade variant is distinguished for this group.
                        case 0x231:
                        case 0x232:
                        case 0x233:
                        case 0x234:
                        case 0x235:
                        case 0x236:
                        case 0x241:
                        case 0x242:
                        case 0x408:
                        case 0x1002:
                        case 0x1552:
                        case 0x2002:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300;
                            break;
                        default:
                            combinationType = LicenceKeyManage.CombinationType.ERR;
                            break;
                    }
                    break;

                #endregion

                #region パターン5

                // Requested 0x235 behaves like pattern 4, except that its time-limited table drops
                // 0x236.
                case 0x235:
                    // 登録キーがない場合は認証OK
                    if ((strRegistedRetail == null) && (strRegistedRetail300 == null))
                    {
                        combinationType = LicenceKeyManage.CombinationType.OK;
                        return;
                    }

                    if (strRegistedRetail != null)
                    {
                        switch (registedRetail)
                        {
                            case 0x201:
                            case 0x202:
                            case 0x203:
                            case 0x204:
                            case 0x205:
                            case 0x206:
                            case 0x211:
                            case 0x212:
                            case 0x291:
                            case 0x292:
                            case 0x1001:
                            case 0x2001:
                                combinationType = LicenceKeyManage.CombinationType.OK;
                                break;
                            default:
                                combinationType = LicenceKeyManage.CombinationType.ERR;
                                break;
                        }
                    }

                    if (strRegistedRetail300 == null)
                    {
                        return;
                    }

                    //periodの登録キー
                    switch (regisKeyCodeRetail300)
                    {
                        // Example: a time-limited key of 0x236 is not listed, so the request for
                        // 0x235 ends as ERR. A time-limited key of 0x235 gives PERIOD300.
                        case 0x231:
                        case 0x232:
                        case 0x233:
                        case 0x234:
                        case 0x235:
                        case 0x241:
                        case 0x242:
                        case 0x408:
                        case 0x1002:
                        case 0x1552:
                        case 0x2002:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300;
                            break;
                        default:
                            combinationType = LicenceKeyManage.CombinationType.ERR;
                            break;
                    }
                    break;

                #endregion

                #region パターン6

                // Requested 0x236 is the counterpart of pattern 5. Its time-limited table keeps
                // 0x236 and drops 0x235.
                case 0x236:
                    // 登録キーがない場合は認証OK
                    if ((strRegistedRetail == null) && (strRegistedRetail300 == null))
                    {
                        combinationType = LicenceKeyManage.CombinationType.OK;
                        return;
                    }

                    if (strRegistedRetail != null)
                    {
                        switch (registedRetail)
                        {
                            case 0x201:
                            case 0x202:
                            case 0x203:
                            case 0x204:
                            case 0x205:
                            case 0x206:
                            case 0x211:
                            case 0x212:
                            case 0x291:
                            case 0x292:
                            case 0x1001:
                            case 0x2001:
                                combinationType = LicenceKeyManage.CombinationType.OK;
                                break;
                            default:
                                combinationType = LicenceKeyManage.CombinationType.ERR;
                                break;
                        }
                    }

                    if (strRegistedRetail300 == null)
                    {
                        return;
                    }

                    //periodの登録キー
                    switch (regisKeyCodeRetail300)
                    {
                        // Example: a time-limited key of 0x235 gives ERR here, while the same key
                        // gives PERIOD300 under pattern 5.
                        case 0x231:
                        case 0x232:
                        case 0x233:
                        case 0x234:
                        case 0x236:
                        case 0x241:
                        case 0x242:
                        case 0x408:
                        case 0x1002:
                        case 0x1552:
                        case 0x2002:
                            combinationType = LicenceKeyManage.CombinationType.PERIOD300;
                            break;
                        default:
                            combinationType = LicenceKeyManage.CombinationType.ERR;
                            break;
                    }
                    break;

                #endregion

                #region パターン7

                // For 0x241 and 0x242 the rules invert. Having no key at all is rejected, and only
                // a permanent key can succeed.
                case 0x241:
                case 0x242:
                    // 登録キーがない場合は認証NG
                    if ((strRegistedRetail == null) && (strRegistedRetail300 == null))
                    {
                        combinationType = LicenceKeyManage.CombinationType.ERR;
                        return;
                    }

                    if (strRegistedRetail != null)
                    {
                        switch (registedRetail)
                        {
                            // The accepted permanent codes here omit 0x211, 0x212, 0x1001 and
                            // 0x2001, which the other patterns allow. A match yields PERIOD200
                            // rather than OK.
                            case 0x201:
                            case 0x202:
                            case 0x203:
                            case 0x204:
                            case 0x205:
                            case 0x206:
                            case 0x291:
                            case 0x292:
                                combinationType = LicenceKeyManage.CombinationType.PERIOD200;
                                break;
                            default:
                                combinationType = LicenceKeyManage.CombinationType.ERR;
                                break;
                        }
                        // Returning right after the permanent-key switch means a time-limited key
                        // registered alongside it is never examined for this group.
                        return;
                    }

                    // periodの登録キーのみの場合は認証NG
                    combinationType = LicenceKeyManage.CombinationType.ERR;
                    // The ERR set just above is final for this group, because no later step
                    // replaces it.
                    break;

                #endregion

                #region 上記以外エラー
                // Requested codes outside every region give ERR. Because of the category check
                // above, this default is only reached for codes that CheckAsmType maps but no
                // region lists, such as 0x201.
                default:
                    combinationType = LicenceKeyManage.CombinationType.ERR;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// 指定したモデルコードに応じたアセンブリの種類を取得します。
        /// </summary>
        /// <param name="modelCode">モデルコード</param>
        /// <param name="installType">インストールされているアセンブリの種類</param>
        /// <param name="asmType">アセンブリの種類</param>
        /// <returns>種類を取得できたか</returns>
        public bool CheckAsmType(int modelCode, LicenceKeyManage.SoftCategory installType, ref LicenceKeyManage.SoftCategory asmType)
        {
            // result only becomes true in a listed case. The ref asmType is assigned on every
            // path, with None in the default case, so callers always get a defined value.
            bool result = false;

            // アセンブリの種類を取得
            switch (modelCode)
            {
                // These codes give Asm300 whatever installType is passed.
                case 0x231:
                case 0x233:
                case 0x234:
                case 0x242:
                    asmType = LicenceKeyManage.SoftCategory.Asm300;
                    result = true;
                    break;
                case 0x241:
                case 0x408:
                case 0x1002:
                case 0x1552:
                { 
                    // For 0x241, 0x408, 0x1002 and 0x1552, the category follows the installed
                    // product. Only an installType of Asm300CH gives Asm300CH; None and every
                    // other value give Asm300. This lets those shared codes match both Asm300 and
                    // Asm300CH installations in CheckRegistKeyCombination.
                    if(installType == LicenceKeyManage.SoftCategory.Asm300CH)
                    {
                        asmType = LicenceKeyManage.SoftCategory.Asm300CH;
                    }
                    else
                    {
                        asmType = LicenceKeyManage.SoftCategory.Asm300;
                    }            
                    result = true;
                    break;
                }
                // 0x232 always gives Asm300CH. When it is the installed code, it is what drives
                // the shared codes above into Asm300CH.
                case 0x232:
                    asmType = LicenceKeyManage.SoftCategory.Asm300CH;
                    result = true;
                    break;
                // Asm30 is a separate category from Asm300. Installed 0x235 with requested 0x231
                // therefore mismatches, and CheckRegistKeyCombination returns ERR.
                case 0x235:
                case 0x236:
                case 0x2002:
                    asmType = LicenceKeyManage.SoftCategory.Asm30;
                    result = true;
                    break;
                // 0x292 is absent from this list and from the Asm20 list. As a model code it
                // reaches the default case and yields None and false, although the key tables
                // above accept it as a registered permanent code.
                case 0x201:
                case 0x202:
                case 0x203:
                case 0x204:
                case 0x205:
                case 0x206:
                case 0x291:
                case 0x1001:
                    asmType = LicenceKeyManage.SoftCategory.Asm200;
                    result = true;
                    break;                
                case 0x211:
                case 0x212:
                case 0x2001:
                    asmType = LicenceKeyManage.SoftCategory.Asm20;
                    result = true;
                    break;
                // An unknown code yields None with false. Callers treat false as "category cannot
                // be determined".
                default:
                    asmType = LicenceKeyManage.SoftCategory.None;
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 指定した 登録キーに応じたアセンブリの種類を返します。
        /// </summary>
        /// <param name="strRegistrationNo">登録No.</param>
        /// <param name="asmType">アセンブリの種類</param>
        /// <returns>種類を取得できたか</returns>
        public bool CheckRegistKeyAsmType(string strRegistrationNo, ref LicenceKeyManage.SoftCategory asmType)
        {
            // Extracts the model code from a registration number and classifies it with
            // installType None. The shared codes 0x241, 0x408, 0x1002 and 0x1552 therefore always
            // report Asm300 here, never Asm300CH.
            bool result = false;

            string strModelCode = string.Empty;
            // When the extraction fails, result stays false and the ref asmType is left exactly as
            // the caller passed it. The caller must check the return value before reading it.
            if (this.GetModelCodeFromRegistrationNo(strRegistrationNo, ref strModelCode))
            {
                // 指定の登録キーからモデルコードを抜き出す
                int modelCode = int.Parse(strModelCode, System.Globalization.NumberStyles.HexNumber);

                // The extracted text is read as hexadecimal before classification, as in
                // CheckRegistKeyCombination. Text "231" becomes 0x231 (561), which maps to Asm300
                // with a return of true.
                result = this.CheckAsmType(modelCode, LicenceKeyManage.SoftCategory.None, ref asmType);
            }

            // The result is true only when both the extraction and the category lookup succeed.
            return result;
        }
    }
}
