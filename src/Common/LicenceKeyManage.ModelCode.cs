/*
 * Converts hexadecimal licence model codes into a product number, a licence category, a software
 * or function category and a destinations value, and decides from registry state whether a licence
 * backup or restore is allowed. Each of the three lookups parses the code text as base 16,
 * switches on the number, and writes its results through ref parameters inside a matched branch,
 * returning true. Unknown codes, unrecognised installation destinations and any exception all
 * return false. Several codes depend on shared installation state: the DestinationsCode of
 * _instrallationInfo picks between regional variants, and the main lookup also reads the installed
 * model code from Instance.InstallationInfo. CheckLicense does not use the lookups; it combines
 * two RegHideOpen probes and one normal registry read into a LicenseStatus.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// IASUライセンス管理
    /// </summary>
    public partial class LicenceKeyManage
    {
        /// <summary>
        /// モデルコードからリテールの製品情報を取得
        /// </summary>
        /// <param name="strModelCode">モデルコード</param>
        /// <param name="strProductNo"></param>
        /// <param name="intCategory">製品登録AU数</param>
        /// <param name="intSoftCategory"></param>
        /// <param name="intDestinations">仕向けコード</param>
        /// <returns></returns>
        private bool GetMainInfoFromModelCode(string strModelCode, ref string strProductNo, ref int intCategory, ref int intSoftCategory, ref int intDestinations)
        {
            // Starts false and becomes true only inside a case branch that has filled all four
            // outputs. Any path that leaves the switch without a match returns false and leaves
            // the caller's ref values as they were passed in.
            bool blnRet = false;
            try
            {
                blnRet = false;
                // Convert.ToInt32 with base 16 accepts an optional 0x prefix and reads up to eight
                // hex digits as a 32-bit two's complement pattern, so FFFFFFFF becomes -1 and
                // falls to default. Text with non-hex characters or more than eight digits throws,
                // and the catch turns that into false before any output is written. A null code
                // converts to 0, which has no case.
                int val = Convert.ToInt32(strModelCode, 16);
                // The installed model code is parsed on every call, before the switch, because
                // three licence codes depend on it. int.Parse with HexNumber does not accept a 0x
                // prefix. Such text, null, or a null Instance or InstallationInfo therefore throws
                // here, and the method returns false even for licence codes that never use this
                // value.
                int modelCode = int.Parse(Instance.InstallationInfo.ModelCode, System.Globalization.NumberStyles.HexNumber);

                // Each case maps one licence code to a fixed set of values; for example 0x0211
                // yields category 1, soft category 2 and destinations 0. Codes that share product
                // text, such as 0x0201 and 0x0206, differ only in the destinations value they
                // report.
                switch (val)
                {
                    case 0x0201:
                        strProductNo = "DG-ASM200";
                        intCategory = 1;
                        intSoftCategory = 1;
                        intDestinations = 0;
                        blnRet = true;
                        break;
                    // 0x0211 and 0x0212 both give soft category 2 and differ only in destinations,
                    // 0 versus 6. Among the installation-dependent codes, only 0x2001 reports the
                    // same soft category.
                    case 0x0211:
                        strProductNo = "DG-ASM20";
                        intCategory = 1;
                        intSoftCategory = 2;
                        intDestinations = 0;
                        blnRet = true;
                        break;
                    case 0x0206:
                        strProductNo = "WV-ASM200";
                        intCategory = 1;
                        intSoftCategory = 1;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    // 0x0231 and 0x0242 both give category 1, soft category 3 and destinations 6
                    // unconditionally. This is the same pair that 0x0241 falls back to when the
                    // installed model code is anything other than 0x0232.
                    case 0x0231:
                        strProductNo = "WV-ASM300";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0241:
                        strProductNo = "WV-ASM300UG";
                        intCategory = 1;
                        // For 0x0241 the soft category and destinations are not fixed. When the
                        // installed model code equals 0x0232, they copy the pair that the 0x0232
                        // licence code itself yields; otherwise they are 3 and 6. Example:
                        // installed code text 0232 with licence 0241 gives category 1, soft 5,
                        // destinations 3, while installed 0231 gives 1, 3, 6.
                        if (modelCode == 0x0232)
                        {
                            intSoftCategory = 5;
                            intDestinations = 3;
                        }
                        else
                        {
                            intSoftCategory = 3;
                            intDestinations = 6;
                        }

                        blnRet = true;
                        break;
                    case 0x0242:
                        strProductNo = "WV-ASM300UGW";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0291:
                        // The product number is the name text of a RetailModelCodeGlobal enum
                        // member rather than a literal, so renaming that member changes what
                        // callers receive. In this method, category 3 is reported only for this
                        // code and 0x0292.
                        strProductNo = RetailModelCodeGlobal.WV_ASM201.ToString();
                        intCategory = 3;
                        intSoftCategory = 1;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0212:
                        strProductNo = "WV-ASM20";
                        intCategory = 1;
                        intSoftCategory = 2;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0235:
                        strProductNo = "WV-ASM30";
                        intCategory = 1;
                        intSoftCategory = 4;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    // 0x0408 is the only code here that gives category 4. It uses the same
                    // installed-model-code test as 0x0241, so its category stays 4 while the soft
                    // category and destinations switch between 5 and 3 or 3 and 6.
                    case 0x0408:
                        strProductNo = "WV-ASM300LITE";
                        intCategory = 4;
                        if (modelCode == 0x0232)
                        {
                            intSoftCategory = 5;
                            intDestinations = 3;
                        }
                        else
                        {
                            intSoftCategory = 3;
                            intDestinations = 6;
                        }

                        blnRet = true;
                        break;
                    // 0x1552 gives category 5 and follows the same installed-model-code rule. The
                    // three dependent cases repeat the values of the 0x0232 case rather than
                    // reading them, so they must be edited together if that case changes.
                    case 0x1552:
                        strProductNo = "WJ-NXC05W";
                        intCategory = 5;
                        if (modelCode == 0x0232)
                        {
                            intSoftCategory = 5;
                            intDestinations = 3;
                        }
                        else
                        {
                            intSoftCategory = 3;
                            intDestinations = 6;
                        }

                        blnRet = true;
                        break;

                    //海外向け
                    case 0x0202:
                        // From here through 0x0205 every code reports destinations 1; for example
                        // 0x0233 returns category 1, soft category 3 and destinations 1.
                        strProductNo = "WV-ASM200";
                        intCategory = 1;
                        intSoftCategory = 1;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0233:
                        strProductNo = "WV-ASM300R";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0234:
                        strProductNo = "WV-ASM300W";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0236:
                        strProductNo = "WV-ASM30W";
                        intCategory = 1;
                        intSoftCategory = 4;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0205:
                        strProductNo = "WV-ASM200W";
                        intCategory = 1;
                        intSoftCategory = 1;
                        intDestinations = 1;
                        blnRet = true;
                        break;

                    //中国市場向け
                    case 0x0203:
                        // This group reports destinations 2 or 3: 0x0203 gives 2, while 0x0204,
                        // 0x0232 and 0x0292 give 3.
                        strProductNo = "WV-ASM200E";
                        intCategory = 1;
                        intSoftCategory = 1;
                        intDestinations = 2;
                        blnRet = true;
                        break;
                    case 0x0204:
                        strProductNo = "WV-ASM200/CH";
                        intCategory = 1;
                        intSoftCategory = 1;
                        intDestinations = 3;
                        blnRet = true;
                        break;
                    case 0x0232:
                        strProductNo = "WV-ASM300/CH";
                        intCategory = 1;
                        // 0x0232 is the only unconditional case with soft category 5. It is also
                        // the installed model code value that the 0x0241, 0x0408 and 0x1552
                        // branches compare against.
                        intSoftCategory = 5;
                        intDestinations = 3;
                        blnRet = true;
                        break;

                    case 0x0292:
                        strProductNo = RetailModelCodeChina.WV_ASM201CH.ToString();
                        intCategory = 3;
                        intSoftCategory = 1;
                        intDestinations = 3;
                        blnRet = true;
                        break;

                    //デフォルト
                    case 0x1001:
                        // Codes 0x1001, 0x1002, 0x2001 and 0x2002 all report category 2 and take
                        // their product text and destinations from the installation's
                        // DestinationsCode. A DestinationsCode with no matching branch writes
                        // nothing and leaves the result false, and a null _instrallationInfo
                        // throws here and is caught, also giving false. Example: 0x1001 with
                        // DestinationsCode 2 gives category 2, soft 1, destinations 2.
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASM200";
                            intCategory = 2;
                            intSoftCategory = 1;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASM200";
                            intCategory = 2;
                            intSoftCategory = 1;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "WV-ASM200";
                            intCategory = 2;
                            intSoftCategory = 1;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "WV-ASM200E";
                            intCategory = 2;
                            intSoftCategory = 1;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASM200/CH";
                            intCategory = 2;
                            intSoftCategory = 1;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;
                    // 0x1002 recognises the same five DestinationsCode values as 0x1001 but
                    // reports soft category 3 instead of 1. The exception is the branch for value
                    // 3.
                    case 0x1002:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASM300";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASM300";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "WV-ASM300";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "WV-ASM300E";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASM300/CH";
                            intCategory = 2;
                            // Unlike the other 0x1002 branches, DestinationsCode 3 reports soft
                            // category 5, matching the unconditional 0x0232 case rather than soft
                            // category 3.
                            intSoftCategory = 5;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;
                    // 0x2001 and 0x2002 recognise only DestinationsCode 0 and 6; any other
                    // regional value returns false. Both recognised branches report destinations
                    // 0, so in the 6 branch the output does not echo the installation value.
                    case 0x2001:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASM20";
                            intCategory = 2;
                            intSoftCategory = 2;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASM20";
                            intCategory = 2;
                            intSoftCategory = 2;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        break;
                    case 0x2002:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASM30";
                            intCategory = 2;
                            intSoftCategory = 4;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASM30";
                            intCategory = 2;
                            intSoftCategory = 4;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        break;
                    // Any code not listed ends here and the method returns false. This includes
                    // codes known only to the option lookup, such as 0x0311.
                    default:
                        //blnRet false.
                        break;
                }
            }
            catch
            {
                // Parse failures from either hex conversion and null references on the
                // installation objects all end here. The calls that can throw run before any
                // assignment in their path, so a false result leaves the outputs unchanged.
                blnRet = false;
            }
            // The ref values carry meaning only when this is true; on false they still hold
            // whatever the caller passed in.
            return blnRet;
        }

        /// <summary>
        /// モデルコードからリテールの製品情報を取得
        /// 表題のみの文字列で返す1
        /// </summary>
        /// <param name="strModelCode">モデルコード</param>
        /// <param name="strProductNo"></param>
        /// <param name="intCategory">製品登録AU数</param>
        /// <param name="intSoftCategory"></param>
        /// <param name="intDestinations">仕向けコード</param>
        /// <returns></returns>
        private bool GetMainInfoFromModelCode2(string strModelCode, ref string strProductNo, ref int intCategory, ref int intSoftCategory, ref int intDestinations)
        {
            // Unlike GetMainInfoFromModelCode, this lookup never reads the installed model code,
            // so it cannot fail on that parse. It also answers for only a subset of the codes.
            bool blnRet = false;
            try
            {
                blnRet = false;
                // The base-16 conversion follows the same rules as the main lookup: an optional 0x
                // prefix is accepted, malformed or overlong text throws and becomes false, and
                // null converts to 0, which has no case.
                int val = Convert.ToInt32(strModelCode, 16);

                switch (val)
                {
                    // Listed codes whose case only breaks, such as 0x0201, return false exactly
                    // like unknown codes. The method yields true only for 0x0231, 0x0241, 0x0242,
                    // 0x0235, 0x0408, 0x1552, 0x0233, 0x0234, 0x0236 and 0x0232, and for 0x1002 or
                    // 0x2002 when the destinations code matches.
                    case 0x0201:
                        break;
                    case 0x0231:
                        strProductNo = "WV-ASM300";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0241:
                        // 0x0241 here always gives soft category 3 and destinations 6. The main
                        // lookup switches to 5 and 3 when the installed model code is 0x0232, so
                        // on such an installation the two methods return different values for the
                        // same code.
                        strProductNo = "WV-ASM300UG";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0242:
                        strProductNo = "WV-ASM300UGW";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0235:
                        strProductNo = "WV-ASM30";
                        intCategory = 1;
                        intSoftCategory = 4;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    // 0x0408 and 0x1552 likewise take the fixed pair of soft category 3 and
                    // destinations 6, keeping their categories 4 and 5.
                    case 0x0408:
                        strProductNo = "WV-ASM300LITE";
                        intCategory = 4;
                        intSoftCategory = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x1552:
                        strProductNo = "WJ-NXC05W";
                        intCategory = 5;
                        intSoftCategory = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0206:
                        break;
                    case 0x0211:
                        break;
                    case 0x0291:
                        break;

                    case 0x0202:
                        break;
                    case 0x0233:
                        // Of the codes reporting destinations 1, only 0x0233, 0x0234 and 0x0236
                        // return true here; 0x0202 and 0x0205 break without setting anything.
                        strProductNo = "WV-ASM300R";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0234:
                        strProductNo = "WV-ASM300W";
                        intCategory = 1;
                        intSoftCategory = 3;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0236:
                        strProductNo = "WV-ASM30W";
                        intCategory = 1;
                        intSoftCategory = 4;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0205:
                        break;

                    case 0x0203:
                        break;
                    case 0x0204:
                        break;
                    case 0x0232:
                        // In the group reporting destinations 2 or 3, 0x0232 is the only code that
                        // yields true here, with the same values as in the main lookup.
                        strProductNo = "WV-ASM300/CH";
                        intCategory = 1;
                        intSoftCategory = 5;
                        intDestinations = 3;
                        blnRet = true;
                        break;

                    case 0x0292:
                        break;

                    // 0x1001 has no branch in this method, so it returns false on every
                    // installation; 0x2001 below does the same.
                    case 0x1001:
                        break;
                    case 0x1002:
                        // 0x1002 matches the main lookup for DestinationsCode 0, 6, 1 and 2, but
                        // for 3 it reports soft category 3 instead of 5. Example: DestinationsCode
                        // 3 gives category 2, soft 3, destinations 3 here, and category 2, soft 5,
                        // destinations 3 in GetMainInfoFromModelCode.
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASM300";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASM300";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "WV-ASM300";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "WV-ASM300E";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASM300/CH";
                            intCategory = 2;
                            intSoftCategory = 3;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;
                    case 0x2001:
                        break;
                    case 0x2002:
                        // 0x2002 matches the main lookup: only DestinationsCode 0 and 6 are
                        // recognised, and both report destinations 0.
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASM30";
                            intCategory = 2;
                            intSoftCategory = 4;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASM30";
                            intCategory = 2;
                            intSoftCategory = 4;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        break;
                    default:
                        //blnRet false.
                        break;
                }
            }
            catch
            {
                // Reached on malformed code text, or on a null _instrallationInfo in the 0x1002 or
                // 0x2002 branches.
                blnRet = false;
            }
            return blnRet;
        }

        /// <summary>
        /// モデルコードからオプションモデルの情報取得
        /// </summary>
        /// <param name="strModelCode"></param>
        /// <param name="strProductNo"></param>
        /// <param name="intCategory"></param>
        /// <param name="intFunction"></param>
        /// <param name="intDestinations"></param>
        /// <returns></returns>
        private bool GetOptionInfoFromModelCode(string strModelCode, ref string strProductNo, ref int intCategory, ref int intFunction, ref int intDestinations)
        {
            // The flag becomes true only in a branch that sets all four outputs, so the ref values
            // should be used only when this method returns true.
            bool blnRet = false;

            try
            {
                // Conversion follows the same base-16 rules as the main lookups. The third output
                // is a function value in place of a soft category, and the installed model code is
                // never consulted.
                int val = Convert.ToInt32(strModelCode, 16);
                switch (val)
                {
                    // Codes in the 0x03xx and 0x04xx ranges map unconditionally, always with
                    // category 1. Several codes share one function value; for example 0x0311,
                    // 0x0316, 0x0317 and 0x0315 all report function 2 and differ only in product
                    // text or destinations.
                    case 0x0311:
                        strProductNo = "DG-ASE202";
                        intCategory = 1;
                        intFunction = 2;
                        intDestinations = 0;
                        blnRet = true;
                        break;
                    case 0x0321:
                        strProductNo = "DG-ASE203";
                        intCategory = 1;
                        intFunction = 3;
                        intDestinations = 0;
                        blnRet = true;
                        break;
                    case 0x0331:
                        strProductNo = "DG-ASE204";
                        intCategory = 1;
                        intFunction = 4;
                        intDestinations = 0;
                        blnRet = true;
                        break;
                    case 0x0412:
                        // 0x0412 reports destinations 0 unconditionally. The conditional 0x4050,
                        // which yields the same product text, answers only when DestinationsCode
                        // is 0.
                        strProductNo = "Z-ASE250";
                        intCategory = 1;
                        intFunction = 5;
                        intDestinations = 0;
                        blnRet = true;
                        break;
                    case 0x0316:
                        strProductNo = "WV-ASE202";
                        intCategory = 1;
                        intFunction = 2;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0326:
                        strProductNo = "WV-ASE203";
                        intCategory = 1;
                        intFunction = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0336:
                        strProductNo = "WV-ASE204";
                        intCategory = 1;
                        intFunction = 4;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0421:
                        strProductNo = "WV-ASE231";
                        intCategory = 1;
                        intFunction = 8;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    // 0x0341, 0x0343 and 0x0344 share function 9 and destinations 6. The other
                    // codes that report function 9 are 0x0342 and the conditional 0x3005.
                    case 0x0341:
                        strProductNo = "WV-ASE205";
                        intCategory = 1;
                        intFunction = 9;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0343:
                        strProductNo = "WV-ASE205W";
                        intCategory = 1;
                        intFunction = 9;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0344:
                        strProductNo = "WV-ASE205JW";
                        intCategory = 1;
                        intFunction = 9;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0317:
                        strProductNo = "WV-ASE202JW";
                        intCategory = 1;
                        intFunction = 2;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0327:
                        strProductNo = "WV-ASE203JW";
                        intCategory = 1;
                        intFunction = 3;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0422:
                        strProductNo = "WV-ASE231W";
                        intCategory = 1;
                        intFunction = 8;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0405:
                        // The product text is the name of a RetailModelCodeGlobal enum member, so
                        // it follows that enum's spelling rather than a literal. 0x0409 below
                        // works the same way, and 0x0406 takes its name from RetailModelCodeChina.
                        strProductNo = RetailModelCodeGlobal.WV_HEATMAP.ToString();
                        intCategory = 1;
                        intFunction = 10;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0423:
                        strProductNo = "WV-ASE232W";
                        intCategory = 1;
                        intFunction = 11;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0413:
                        strProductNo = "Z-ASE251W";
                        intCategory = 1;
                        intFunction = 12;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    // 0x0351 and 0x0352 share function 13, while 0x0353 alone gives function 14.
                    case 0x0351:
                        strProductNo = "WV-ASE306";
                        intCategory = 1;
                        intFunction = 13;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0352:
                        strProductNo = "WV-ASE306W";
                        intCategory = 1;
                        intFunction = 13;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    case 0x0353:
                        strProductNo = "WV-ASE307";
                        intCategory = 1;
                        intFunction = 14;
                        intDestinations = 6;
                        blnRet = true;
                        break;
                    // As with 0x0405, the product text is an enum member name; function 15 appears
                    // only for this code.
                    case 0x0409:
                        strProductNo = RetailModelCodeGlobal.WV_GXD300.ToString();
                        intCategory = 1;
                        intFunction = 15;
                        intDestinations = 6;
                        blnRet = true;
                        break;

                    //海外
                    case 0x0312:
                        // From here through 0x0335 every code reports destinations 1. In the block
                        // from 0x0313 to 0x0406 that follows, codes ending in 3 report
                        // destinations 2 and the rest report 3.
                        strProductNo = "WV-ASE202";
                        intCategory = 1;
                        intFunction = 2;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0322:
                        strProductNo = "WV-ASE203";
                        intCategory = 1;
                        intFunction = 3;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0332:
                        strProductNo = "WV-ASE204";
                        intCategory = 1;
                        intFunction = 4;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0315:
                        strProductNo = "WV-ASE202W";
                        intCategory = 1;
                        intFunction = 2;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0325:
                        strProductNo = "WV-ASE203W";
                        intCategory = 1;
                        intFunction = 3;
                        intDestinations = 1;
                        blnRet = true;
                        break;
                    case 0x0335:
                        strProductNo = "WV-ASE204W";
                        intCategory = 1;
                        intFunction = 4;
                        intDestinations = 1;
                        blnRet = true;
                        break;

                    //中国市場
                    case 0x0313:
                        strProductNo = "WV-ASE202E";
                        intCategory = 1;
                        intFunction = 2;
                        intDestinations = 2;
                        blnRet = true;
                        break;
                    case 0x0323:
                        strProductNo = "WV-ASE203E";
                        intCategory = 1;
                        intFunction = 3;
                        intDestinations = 2;
                        blnRet = true;
                        break;
                    case 0x0333:
                        strProductNo = "WV-ASE204E";
                        intCategory = 1;
                        intFunction = 4;
                        intDestinations = 2;
                        blnRet = true;
                        break;
                    case 0x0314:
                        strProductNo = "WV-ASE202/CH";
                        intCategory = 1;
                        intFunction = 2;
                        intDestinations = 3;
                        blnRet = true;
                        break;
                    case 0x0324:
                        strProductNo = "WV-ASE203/CH";
                        intCategory = 1;
                        intFunction = 3;
                        intDestinations = 3;
                        blnRet = true;
                        break;
                    case 0x0334:
                        strProductNo = "WV-ASE204/CH";
                        intCategory = 1;
                        intFunction = 4;
                        intDestinations = 3;
                        blnRet = true;
                        break;
                    case 0x0342:
                        // 0x0342 is the only code that reports function 9 with destinations 3
                        // unconditionally; 0x3005 reaches the same values when DestinationsCode is
                        // 3.
                        strProductNo = "WV-ASE205/CH";
                        intCategory = 1;
                        intFunction = 9;
                        intDestinations = 3;
                        blnRet = true;
                        break;
                    case 0x0406:
                        strProductNo = RetailModelCodeChina.WV_HEATMAPCH.ToString();
                        intCategory = 1;
                        intFunction = 10;
                        intDestinations = 3;
                        blnRet = true;
                        break;

                    // The 0x3xxx, 0x4xxx and 0x9xxx codes depend on the installation's
                    // DestinationsCode, and most report category 2. For 0x3002 the recognised
                    // values 0, 6, 1, 2 and 3 choose the product text, and the reported
                    // destinations equals the matched value; for example DestinationsCode 1 gives
                    // category 2, function 2, destinations 1.
                    case 0x3002:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASE202";
                            intCategory = 2;
                            intFunction = 2;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASE202";
                            intCategory = 2;
                            intFunction = 2;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "WV-ASE202";
                            intCategory = 2;
                            intFunction = 2;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "WV-ASE202E";
                            intCategory = 2;
                            intFunction = 2;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASE202/CH";
                            intCategory = 2;
                            intFunction = 2;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;
                    case 0x3004:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "DG-ASE204";
                            intCategory = 2;
                            intFunction = 4;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASE204";
                            intCategory = 2;
                            intFunction = 4;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "WV-ASE204";
                            intCategory = 2;
                            intFunction = 4;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "WV-ASE204E";
                            intCategory = 2;
                            intFunction = 4;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASE204/CH";
                            intCategory = 2;
                            intFunction = 4;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;
                    case 0x4050:
                        // 0x4050 recognises only DestinationsCode 0; every other installation gets
                        // false for this code.
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "Z-ASE250";
                            intCategory = 2;
                            intFunction = 5;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        break;
                    // 0x9001 reports the same product text for all five recognised destinations.
                    // Unlike the other installation-dependent option codes, it reports category 1.
                    // A DestinationsCode outside 0, 1, 2, 3 and 6 returns false.
                    case 0x9001:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "ZENTELIX";
                            intCategory = 1;
                            intFunction = 6;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "ZENTELIX";
                            intCategory = 1;
                            intFunction = 6;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "ZENTELIX";
                            intCategory = 1;
                            intFunction = 6;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "ZENTELIX";
                            intCategory = 1;
                            intFunction = 6;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "ZENTELIX";
                            intCategory = 1;
                            intFunction = 6;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        break;
                    // 0x9009 reports function 8, the same as the unconditional 0x0421 and 0x0422,
                    // but with category 2 and product text that does not vary with destinations.
                    case 0x9009:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "WV-ASE231";
                            intCategory = 2;
                            intFunction = 8;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASE231";
                            intCategory = 2;
                            intFunction = 8;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "WV-ASE231";
                            intCategory = 2;
                            intFunction = 8;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "WV-ASE231";
                            intCategory = 2;
                            intFunction = 8;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASE231";
                            intCategory = 2;
                            intFunction = 8;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;
                    // 0x3005 recognises only DestinationsCode 6 and 3, so installations with 0, 1
                    // or 2 get false.
                    case 0x3005:
                        if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASE205";
                            intCategory = 2;
                            intFunction = 9;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASE205/CH";
                            intCategory = 2;
                            intFunction = 9;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;

                    // Unlike the other installation-dependent codes, 0x4001 has no
                    // DestinationsCode check. It copies the installation value straight into
                    // intDestinations, so a DestinationsCode of 4, for example, is reported as 4.
                    // Its product text is the name of a DemoModelCodeCommon member.
                    case 0x4001:
                        strProductNo = DemoModelCodeCommon.HEATMAP.ToString();
                        intCategory = 2;
                        intFunction = 10;
                        intDestinations = _instrallationInfo.DestinationsCode;
                        blnRet = true;
                        break;

                    // 0x4002 gives the same product text, category 2 and function 11 for every
                    // recognised DestinationsCode; the branches differ only in the destinations
                    // value they return.
                    case 0x4002:
                        if (_instrallationInfo.DestinationsCode == 0)
                        {
                            strProductNo = "WV-ASE232W";
                            intCategory = 2;
                            intFunction = 11;
                            intDestinations = 0;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "WV-ASE232W";
                            intCategory = 2;
                            intFunction = 11;
                            intDestinations = 6;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 1)
                        {
                            strProductNo = "WV-ASE232W";
                            intCategory = 2;
                            intFunction = 11;
                            intDestinations = 1;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "WV-ASE232W";
                            intCategory = 2;
                            intFunction = 11;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 3)
                        {
                            strProductNo = "WV-ASE232W";
                            intCategory = 2;
                            intFunction = 11;
                            intDestinations = 3;
                            blnRet = true;
                        }
                        break;

                    case 0x4051:
                        if (_instrallationInfo.DestinationsCode == 6)
                        {
                            strProductNo = "Z-ASE251W";
                            intCategory = 2;
                            intFunction = 12;
                            // The installation value is copied here rather than written as a
                            // literal; the condition above has just tested it as 6. 0x4051
                            // recognises only 6 and 2.
                            intDestinations = _instrallationInfo.DestinationsCode;
                            blnRet = true;
                        }
                        else if (_instrallationInfo.DestinationsCode == 2)
                        {
                            strProductNo = "Z-ASE251W";
                            intCategory = 2;
                            intFunction = 12;
                            intDestinations = 2;
                            blnRet = true;
                        }
                        break;

                    // Unknown option codes return false here, including every code that the main
                    // lookups handle.
                    default:
                        //blnRet false.
                        break;
                }
            }
            catch
            {
                // Malformed code text, or a null _instrallationInfo for an installation-dependent
                // code, ends here with false.
                blnRet = false;
            }
            return blnRet;
        }

        /// <summary>
        /// All three registry probes run before any decision. The normal registry value must be
        /// present for either positive status, and the two RegHideOpen results then choose between
        /// backup and restore.
        /// </summary>
        public LicenseStatus CheckLicense()
        {
            // Every SOFTWARE\ and Wow6432Node\ segment is removed from the combined path before it
            // is passed on. Replace is case-sensitive, so segments in a different case stay in the
            // path.
            var softPtr = RegHideOpen((_SoftwarePass + PRODUCT_TYPE_PASS_NO).Replace(@"SOFTWARE\", @"").Replace(@"Wow6432Node\", @""));

            // This second probe uses the same prefix and stripping as the first and differs only
            // in the appended constant. Either probe returning IntPtr.Zero is treated below as
            // absent.
            var userPtr = RegHideOpen((_SoftwarePass + PRODUCT_TYPE_PASS_DAY).Replace(@"SOFTWARE\", @"").Replace(@"Wow6432Node\", @""));

            // This read uses the full path without the segment stripping applied to the two
            // RegHideOpen calls. Its result is only ever compared with null.
            var lic = ReadNormalRegistry(_SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME);

            // Backup requires all three conditions: both RegHideOpen results non-zero and the
            // normal value present.
            if (softPtr != IntPtr.Zero && userPtr != IntPtr.Zero && lic != null)
            {
                APLog.Print("TRACE", APLog.LogLevel.Debug, "CheckLicense バックアップ可");
                return LicenseStatus.BackupAllowed;
            }

            // Reached only after the backup test has failed. With the value present, a zero from
            // either probe means restore; for example softPtr non-zero, userPtr zero and lic
            // present gives RecoveryAllowed.
            if ((softPtr == IntPtr.Zero || userPtr == IntPtr.Zero) && lic != null)
            {
                APLog.Print("TRACE", APLog.LogLevel.Debug, "CheckLicense 復元可");
                return LicenseStatus.RecoveryAllowed;
            }

            // A missing normal value gives None whatever the two probes returned, because both
            // earlier tests require lic to be non-null.
            APLog.Print("TRACE", APLog.LogLevel.Debug, "CheckLicense バックアップも復元も不可");
            return LicenseStatus.None;
        }
    }
}
