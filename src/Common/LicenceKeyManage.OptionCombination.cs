/*
 * Checks the option licence keys in _lRegistKeyInfoOption as one set, through ordered stages that
 * each return as soon as one of them finds a problem. Exact duplicate keys are checked first.
 * Next, keys whose code is in a per-model list are counted against the RecorderLicense constant.
 * Rules then tie each key's category and decoded code to the model code and to the category of the
 * registered main key. Last, keys are sorted into code families, split into new and registered,
 * and families that would hold more than one key are rejected. Offending keys return through
 * errorRegistKey, while new AS_PRO keys beside a registered key of their family go into
 * delRegistKey and the result stays Key_Ok.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


namespace Lorvolin.Bus.Asx.FW.Common
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// ライセンス管理処理クラス
    /// </summary>
    /// --------------------------------------------------------------------------------
    public partial class LicenceKeyManage
    {
        //-----------------------------------------------------------------------------
        #region Public Method

        //--------------------------------------------------------------
        /// <summary>
        /// 登録キー情報 組み合わせチェック処理
        /// </summary>
        /// <returns>
        /// 処理結果
        /// <list type="table">
        /// <item>0: 正常</item>
        /// <item>1: 重複・超過</item>
        /// <item>2: ライセンス数超過・組み合わせ不可</item>
        /// <item>3, 5, 6, 7: 組み合わせ不可</item>
        /// <item>4: 例外</item>
        /// </list>
        /// </returns>
        /// <param name="errorRegistKey">エラー登録キー</param>
        /// <param name="delRegistKey">削除対象登録キー</param>
        /// <param name="regAse204NoCheck">未登録の VA_END キーをチェック対象外とするか</param>
        //--------------------------------------------------------------
        public int CheckRegistKeyCombinationOption(ref List<RegistKeyInfoOption> errorRegistKey, ref List<RegistKeyInfoOption> delRegistKey, bool regAse204NoCheck)
        {
            // The licence limit is read before the try block. A failure inside ConstantManager
            // therefore reaches the caller as an exception, not as the Exception result code that
            // every later failure in this method produces.
            int licenseCount = ConstantManager.Instance.GetAsInt("RecorderLicense");

            // Any exception inside this block maps to RegistKeyCheck.Exception, for example a code
            // that is not valid hexadecimal or a null reference. Entries already put into
            // errorRegistKey or delRegistKey before the throw stay in those lists.
            try
            {
                // GetCheckRegistKeyInfo fills these four for the key being checked, and every loop
                // below reuses them. Only registCode is read afterwards, and it is always parsed
                // as hexadecimal.
                String registKey = null;
                String registCode = null;
                String lan0Mac = null;
                String IBH_IP = null;

                // The model code is read as hexadecimal, so a ModelCode of "201" becomes 0x201.
                // Every model comparison below uses this value.
                int asVal3 = int.Parse(this._instrallationInfo.ModelCode, NumberStyles.HexNumber);
                int iASProVal;

                // Buckets for keys not yet registered, one per code family, filled only in the
                // final stage. Each name carries the first code of its family, and a key's family
                // is decided by its decoded code, not by its function.
                List<RegistKeyInfoOption> addList311 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList331 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList412 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList9001 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList421 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList341 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList405 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList423 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList413 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList353 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> addList409 = new List<RegistKeyInfoOption>();

                // Matching buckets for keys already registered, filled in the same final pass so
                // each family can compare its new and registered keys side by side.
                List<RegistKeyInfoOption> registedList311 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList331 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList412 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList9001 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList421 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList341 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList405 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList423 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList413 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList353 = new List<RegistKeyInfoOption>();
                List<RegistKeyInfoOption> registedList409 = new List<RegistKeyInfoOption>();

                // Placeholders that hold the last new AS_MAX key seen in each family. A
                // placeholder whose RegistKey is still null or empty means no such key was found,
                // and that is how the final rules test whether one is present.
                RegistKeyInfoOption addMax311 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax331 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax412 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax9001 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax421 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax341 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax405 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax423 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax413 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax353 = new RegistKeyInfoOption();
                RegistKeyInfoOption addMax409 = new RegistKeyInfoOption();

                // The same placeholders for new AS_PRO keys. Family 353 has none, so an AS_PRO key
                // with that code is only counted in its bucket.
                RegistKeyInfoOption addPro311 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro331 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro412 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro9001 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro421 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro341 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro405 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro423 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro413 = new RegistKeyInfoOption();
                RegistKeyInfoOption addPro409 = new RegistKeyInfoOption();

                // Stage one finds exact duplicate key strings. registKeyList records the first
                // sight of each string and errorlist records each repeated string once, so three
                // copies of one key still give a single errorlist entry.
                List<String> registKeyList = new List<string>();
                List<String> errorlist = new List<string>();
                foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                {
                    if (registKeyList.Contains(item.RegistKey))
                    {
                        if (!errorlist.Contains(item.RegistKey))
                        {
                            errorlist.Add(item.RegistKey);
                        }
                    }
                    else
                    {
                        registKeyList.Add(item.RegistKey);
                    }
                }
                // Every item whose string was repeated is reported, including the first copy. Two
                // identical keys therefore put both items into errorRegistKey.
                if (errorlist.Count > 0)
                {
                    foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                    {
                        if (errorlist.Contains(item.RegistKey))
                        {
                            // The Contains test keeps each item in errorRegistKey at most once,
                            // even when the list already held it.
                            if (!errorRegistKey.Contains(item))
                            {
                                errorRegistKey.Add(item);
                            }
                        }
                    }
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                #region
                // Stage two counts keys whose decoded code is in _lASE203Code. The list is cleared
                // and rebuilt from the model code on every call, so it never carries codes from an
                // earlier model. A model not named here leaves it empty, and then nothing is
                // counted.
                int licenceUSbCount = 0;
                this._lASE203Code.Clear();

                // For model 0x201 only the codes 0x321, 0x326 and 0x327 count toward the limit.
                // For models 0x204, 0x232 and 0x292 only 0x324 counts.
                if (asVal3 == 0x201)
                {
                    _lASE203Code.Add(0x321);
                    _lASE203Code.Add(0x326);
                    _lASE203Code.Add(0x327);
                }
                else if (asVal3 == 0x206 || asVal3 == 0x231 || asVal3 == 0x241 || asVal3 == 0x242 || asVal3 == 0x291)
                {
                    _lASE203Code.Add(0x321);
                    _lASE203Code.Add(0x326);
                    _lASE203Code.Add(0x322);
                    _lASE203Code.Add(0x325);
                    _lASE203Code.Add(0x323);
                    _lASE203Code.Add(0x327);
                }
                else if (asVal3 == 0x202 || asVal3 == 0x205 || asVal3 == 0x233 || asVal3 == 0x234)
                {
                    _lASE203Code.Add(0x326);
                    _lASE203Code.Add(0x322);
                    _lASE203Code.Add(0x325);
                }
                else if (asVal3 == 0x203)
                {
                    _lASE203Code.Add(0x326);
                    _lASE203Code.Add(0x323);
                }
                else if (asVal3 == 0x204 || asVal3 == 0x232 || asVal3 == 0x292)
                {
                    _lASE203Code.Add(0x324);
                }

                // The only items skipped are GUID entries with a null key. Every later loop
                // repeats this filter, so all stages look at the same items.
                foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                {
                    if (item.Function != FUNCTION_ID.GUID || item.RegistKey != null)
                    {
                        // A key that GetCheckRegistKeyInfo cannot read is reported and skipped.
                        // Any report makes the method return right after this loop, so later
                        // stages run only when every filtered key was readable, and that is why
                        // they ignore the result of the same call.
                        if (!GetCheckRegistKeyInfo(item.RegistKey, ref registKey, ref registCode, ref lan0Mac, ref IBH_IP))
                        {
                            if (!errorRegistKey.Contains(item))
                            {
                                errorRegistKey.Add(item);
                            }
                            continue;
                        }

                        // The break lets a code match at most once, so each key adds zero or one
                        // to the running count.
                        iASProVal = int.Parse(registCode, NumberStyles.HexNumber);
                        foreach (int asPro in _lASE203Code)
                        {
                            if (iASProVal == asPro)
                            {
                                licenceUSbCount++;
                                break;
                            }
                        }
                        // The test uses the running count. With a limit of 2 and three counted
                        // keys, the third key is reported. Once the count has passed the limit,
                        // every later item that reaches this line is reported too, whether or not
                        // its own code was counted.
                        if (licenceUSbCount > licenseCount)
                        {
                            errorRegistKey.Add(item);
                        }

                    }
                }

                // Any entry in errorRegistKey returns here, including entries the caller put in
                // the list before the call, so the stages below run only when the caller passed an
                // empty list.
                if (errorRegistKey.Count > 0)
                {
                    return (int)RegistKeyCheck.Key_Combination_Count;
                }

                // Stage three reads the category of the registered main key once. Each flag comes
                // from its own equality test on the same Category value, so when the CATEGORY
                // values differ at most one flag is true. A main category outside these five
                // leaves every flag false.
                bool bMain = false;
                bool bAse100 = false;
                bool bAse101 = false;
                bool bAse102 = false;
                bool bAse103 = false;
                // A null main key info throws on Category and produces the Exception result.
                RegistKeyInfoMain registKeyInfoMain = this.RegistKeyInfoMainRegisted;
                if (registKeyInfoMain.Category == (int)CATEGORY.AS_MAX)
                {
                    bMain = true;
                }
                else if (registKeyInfoMain.Category == (int)CATEGORY.AS_PRO)
                {
                    bAse100 = true;
                }
                if (registKeyInfoMain.Category == (int)CATEGORY.AS_VA)
                {
                    bAse101 = true;
                }
                if (registKeyInfoMain.Category == (int)CATEGORY.AS_VA2)
                {
                    bAse102 = true;
                }
                if (registKeyInfoMain.Category == (int)CATEGORY.AS_VA_SE)
                {
                    bAse103 = true;
                }


                // This loop applies model-wide rules to each key's own category. Models 0x211,
                // 0x212, 0x235 and 0x236 accept any option key only when the main key is AS_MAX.
                // The other listed models accept an AS_PRO key under any of the five main
                // categories, and an AS_MAX key under every main category except AS_PRO. Any other
                // option category, or any model code not listed, fails the key.
                foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                {
                    if (item.Function != FUNCTION_ID.GUID || item.RegistKey != null)
                    {
                        bool bRes = false;
                        GetCheckRegistKeyInfo(item.RegistKey, ref registKey, ref registCode, ref lan0Mac, ref IBH_IP);
                        int iASResVal = int.Parse(registCode, NumberStyles.HexNumber);
                        if (asVal3 == 0x211 || asVal3 == 0x212 || asVal3 == 0x235 || asVal3 == 0x236)
                        {
                            if (bMain)
                            {
                                bRes = true;
                            }
                            else
                            {
                                bRes = false;
                            }
                        }
                        else if ((asVal3 >= 0x201 && asVal3 <= 0x206) || (asVal3 >= 0x231 && asVal3 <= 0x234)
                            || asVal3 == 0x241 || asVal3 == 0x242)
                        {
                            // Example: for model 0x203 with an AS_PRO main key, an AS_PRO option
                            // key passes, but an AS_MAX option key fails at the next test because
                            // bAse100 is not part of it.
                            if (item.Category == (int)CATEGORY.AS_PRO)
                            {
                                if (bAse100 || bMain || bAse101 || bAse102 || bAse103)
                                {
                                    bRes = true;
                                }
                                else
                                {
                                    bRes = false;
                                }
                            }
                            else if (item.Category == (int)CATEGORY.AS_MAX)
                            {
                                if (bMain || bAse101 || bAse102 || bAse103)
                                {
                                    bRes = true;
                                }
                                else
                                {
                                    bRes = false;
                                }
                            }
                            else
                            {
                                bRes = false;
                            }
                        }
                        else
                        {
                            bRes = false;
                        }
                        if (!bRes)
                        {
                            if (!errorRegistKey.Contains(item))
                            {
                                errorRegistKey.Add(item);
                            }
                        }

                    }
                }
                // Failures in this stage share the Key_Combination_Count result with the licence
                // count stage.
                if (errorRegistKey.Count > 0)
                {
                    return (int)RegistKeyCheck.Key_Combination_Count;
                }
                // Stage four runs only for the AS_VA2 and AS_VA_SE main categories. An AS_MAX
                // option key must decode to 0x405 or 0x406, and a key of any other category must
                // decode to 0x4001. For example, an AS_PRO key with code 0x405 fails here because
                // its code is not 0x4001.
                if (bAse102 || bAse103)
                {
                    foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                    {
                        if (item.Function != FUNCTION_ID.GUID || item.RegistKey != null)
                        {
                            bool bRes = true;
                            GetCheckRegistKeyInfo(item.RegistKey, ref registKey, ref registCode, ref lan0Mac, ref IBH_IP);
                            iASProVal = int.Parse(registCode, NumberStyles.HexNumber);
                            if (item.Category == (int)CATEGORY.AS_MAX)
                            {
                                if (iASProVal != 0x405 && iASProVal != 0x406)
                                {
                                    bRes = false;
                                }
                            }
                            else
                            {
                                if (iASProVal != 0x4001)
                                {
                                    bRes = false;
                                }
                            }
                            if (!bRes)
                            {
                                if (!errorRegistKey.Contains(item))
                                {
                                    errorRegistKey.Add(item);
                                }
                            }

                        }
                    }
                    if (errorRegistKey.Count > 0)
                    {
                        return (int)RegistKeyCheck.Key_Combination_OVER;
                    }
                }
                // Stage five runs for an AS_VA main key. It checks each decoded code against a
                // per-model table with three outcomes: always allowed, allowed only when bMain is
                // set, or refused.
                if (bAse101)
                {
                    bool isASE204Error = false;
                    foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                    {
                        // With regAse204NoCheck set, new VA_END keys are left out of this stage
                        // only. They have already passed the earlier stages and are still sorted
                        // into families later.
                        if (regAse204NoCheck && item.Function == FUNCTION_ID.VA_END && item.RegistrationExistence == (int)REGISTRATIONEXISTENCE.NOTREGISTERED)
                        {
                            continue;
                        }
                        if (item.Function != FUNCTION_ID.GUID || item.RegistKey != null)
                        {
                            bool bRes = true;
                            GetCheckRegistKeyInfo(item.RegistKey, ref registKey, ref registCode, ref lan0Mac, ref IBH_IP);
                            int iASResVal = int.Parse(registCode, NumberStyles.HexNumber);
                            // When an AS_MAX key's code is refused outright on a listed model,
                            // isASE204Error is set, and that flag later selects the result code. A
                            // model outside the listed ones refuses the key without setting the
                            // flag.
                            if (item.Category == (int)CATEGORY.AS_MAX)
                            {
                                if (asVal3 == 0x201)
                                {
                                    if (iASResVal == 0x311 || iASResVal == 0x316 || iASResVal == 0x321 || iASResVal == 0x326
                                        || iASResVal == 0x351 || iASResVal == 0x352 || iASResVal == 0x405 || iASResVal == 0x413
                                        || iASResVal == 0x421)
                                    {
                                        bRes = true;
                                    }
                                    else if (iASResVal == 0x331 || iASResVal == 0x336 || iASResVal == 0x412 || iASResVal == 0x9001)
                                    {
                                        // Codes in this second tier pass only when the main key is
                                        // AS_MAX, through the bMain flag set above.
                                        bRes = bMain;
                                    }
                                    else
                                    {
                                        bRes = false;
                                        isASE204Error = true;
                                    }
                                }
                                else if (asVal3 == 0x206 || asVal3 == 0x231 || asVal3 == 0x241 || asVal3 == 0x242)
                                {
                                    if (iASResVal == 0x311 || iASResVal == 0x312 || iASResVal == 0x313 || iASResVal == 0x315
                                        || iASResVal == 0x316 || iASResVal == 0x317 || iASResVal == 0x321 || iASResVal == 0x322
                                        || iASResVal == 0x323 || iASResVal == 0x325 || iASResVal == 0x326 || iASResVal == 0x327
                                        || iASResVal == 0x341 || iASResVal == 0x343 || iASResVal == 0x344 || iASResVal == 0x405
                                        || iASResVal == 0x413 || iASResVal == 0x421 || iASResVal == 0x422 || iASResVal == 0x423)
                                    {
                                        bRes = true;
                                    }
                                    else if (iASResVal == 0x331 || iASResVal == 0x332 || iASResVal == 0x333 || iASResVal == 0x335
                                        || iASResVal == 0x336 || iASResVal == 0x351 || iASResVal == 0x352 || iASResVal == 0x412
                                        || iASResVal == 0x9001)
                                    {
                                        bRes = bMain;
                                    }
                                    else
                                    {
                                        bRes = false;
                                        isASE204Error = true;
                                    }
                                }
                                else if (asVal3 == 0x202 || asVal3 == 0x205 || asVal3 == 0x233 || asVal3 == 0x234)
                                {
                                    if (iASResVal == 0x312 || iASResVal == 0x315 || iASResVal == 0x316 || iASResVal == 0x322
                                        || iASResVal == 0x325 || iASResVal == 0x326 || iASResVal == 0x405 || iASResVal == 0x413
                                        || iASResVal == 0x421)
                                    {
                                        bRes = true;
                                    }
                                    else if (iASResVal == 0x332 || iASResVal == 0x335 || iASResVal == 0x336
                                        || iASResVal == 0x351 || iASResVal == 0x352)
                                    {
                                        bRes = bMain;
                                    }
                                    else
                                    {
                                        bRes = false;
                                        isASE204Error = true;
                                    }
                                }
                                else if (asVal3 == 0x203)
                                {
                                    if (iASResVal == 0x313 || iASResVal == 0x316 || iASResVal == 0x323 || iASResVal == 0x326
                                        || iASResVal == 0x405 || iASResVal == 0x413 || iASResVal == 0x421)
                                    {
                                        bRes = true;
                                    }
                                    else if (iASResVal == 0x333 || iASResVal == 0x336 || iASResVal == 0x351 || iASResVal == 0x352)
                                    {
                                        bRes = bMain;
                                    }
                                    else
                                    {
                                        bRes = false;
                                        isASE204Error = true;
                                    }
                                }
                                else if (asVal3 == 0x204 || asVal3 == 0x232)
                                {
                                    if (iASResVal == 0x314 || iASResVal == 0x324 || iASResVal == 0x342
                                        || iASResVal == 0x406 || iASResVal == 0x421)
                                    {
                                        bRes = true;
                                    }
                                    else if (iASResVal == 0x334 || iASResVal == 0x351)
                                    {
                                        bRes = bMain;
                                    }
                                    else
                                    {
                                        bRes = false;
                                        isASE204Error = true;
                                    }
                                }
                                else
                                {
                                    bRes = false;
                                }
                            }
                            else
                            {
                                // Keys of any other category use one table that does not depend on
                                // the model, and refusing them never sets isASE204Error. For
                                // example, code 0x3004 passes only with bMain, and 0x4050, which
                                // the table for other main categories accepts, is refused here.
                                if (iASResVal == 0x3002 || iASResVal == 0x3005 || iASResVal == 0x4001 || iASResVal == 0x4002
                                    || iASResVal == 0x4051 || iASResVal == 0x9009)
                                {
                                    bRes = true;
                                }
                                else if (iASResVal == 0x3004 || iASResVal == 0x9001)
                                {
                                    bRes = bMain;
                                }
                                else
                                {
                                    bRes = false;
                                }
                            }
                            if (!bRes)
                            {
                                if (!errorRegistKey.Contains(item))
                                {
                                    errorRegistKey.Add(item);
                                }
                            }

                        }
                    }
                    // isASE204Error gives Key_Combination_VA when at least one AS_MAX key had a
                    // code outside its model's table. Otherwise every failure came from a
                    // bMain-only code, an unlisted model or a key of another category, and the
                    // result is Key_Combination_GUID_NG_AS_VA.
                    if (errorRegistKey.Count > 0)
                    {
                        if (isASE204Error)
                            return (int)RegistKeyCheck.Key_Combination_VA;
                        else
                            return (int)RegistKeyCheck.Key_Combination_GUID_NG_AS_VA;
                    }
                }
                else
                {
                    // For every main category other than AS_VA, the tables have no bMain-only
                    // tier: a code is either in the model's list or the key fails. bRes starts
                    // true, so only a code missing from the list clears it.
                    foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                    {
                        if (item.Function != FUNCTION_ID.GUID || item.RegistKey != null)
                        {
                            bool bRes = true;
                            GetCheckRegistKeyInfo(item.RegistKey, ref registKey, ref registCode, ref lan0Mac, ref IBH_IP);
                            int iASResVal = int.Parse(registCode, NumberStyles.HexNumber);
                            if (item.Category == (int)CATEGORY.AS_MAX)
                            {
                                if (asVal3 == 0x201)
                                {
                                    // For model 0x201, codes such as 0x331 and 0x9001, which need
                                    // bMain under an AS_VA main key, are simply allowed here.
                                    if (!(iASResVal == 0x311 || iASResVal == 0x316 || iASResVal == 0x321 || iASResVal == 0x326
                                        || iASResVal == 0x331 || iASResVal == 0x336 || iASResVal == 0x351 || iASResVal == 0x352
                                        || iASResVal == 0x405 || iASResVal == 0x412 || iASResVal == 0x413 || iASResVal == 0x421
                                        || iASResVal == 0x9001))
                                    {
                                        bRes = false;
                                    }
                                }
                                else if (asVal3 == 0x202 || asVal3 == 0x205 || asVal3 == 0x233 || asVal3 == 0x234)
                                {
                                    // Code 0x409 is accepted only for model 0x234. The other three
                                    // models in this group refuse it.
                                    if (!(iASResVal == 0x312 || iASResVal == 0x315 || iASResVal == 0x316 || iASResVal == 0x322
                                        || iASResVal == 0x325 || iASResVal == 0x326 || iASResVal == 0x332 || iASResVal == 0x335
                                        || iASResVal == 0x336 || iASResVal == 0x351 || iASResVal == 0x352 || iASResVal == 0x405
                                        || iASResVal == 0x413 || iASResVal == 0x421
                                        || (asVal3 == 0x234 && iASResVal == 0x409)))
                                    {
                                        bRes = false;
                                    }
                                }
                                else if (asVal3 == 0x203)
                                {
                                    if (!(iASResVal == 0x313 || iASResVal == 0x316 || iASResVal == 0x323 || iASResVal == 0x326
                                        || iASResVal == 0x333 || iASResVal == 0x336 || iASResVal == 0x351 || iASResVal == 0x352
                                        || iASResVal == 0x405 || iASResVal == 0x413 || iASResVal == 0x421))
                                    {
                                        bRes = false;
                                    }
                                }
                                else if (asVal3 == 0x204 || asVal3 == 0x232)
                                {
                                    if (!(iASResVal == 0x314 || iASResVal == 0x324 || iASResVal == 0x334 || iASResVal == 0x342
                                        || iASResVal == 0x351 || iASResVal == 0x406 || iASResVal == 0x421))
                                    {
                                        bRes = false;
                                    }
                                }
                                else if (asVal3 == 0x206 || asVal3 == 0x231 || asVal3 == 0x241 || asVal3 == 0x242)
                                {
                                    if (!(iASResVal == 0x311 || iASResVal == 0x312 || iASResVal == 0x313 || iASResVal == 0x315
                                        || iASResVal == 0x316 || iASResVal == 0x317 || iASResVal == 0x321 || iASResVal == 0x322
                                        || iASResVal == 0x323 || iASResVal == 0x325 || iASResVal == 0x326 || iASResVal == 0x327
                                        || iASResVal == 0x331 || iASResVal == 0x332 || iASResVal == 0x333 || iASResVal == 0x335
                                        || iASResVal == 0x336 || iASResVal == 0x341 || iASResVal == 0x343 || iASResVal == 0x344
                                        || iASResVal == 0x351 || iASResVal == 0x352 || iASResVal == 0x353 || iASResVal == 0x405
                                        || iASResVal == 0x409 || iASResVal == 0x412 || iASResVal == 0x413 || iASResVal == 0x421
                                        || iASResVal == 0x422 || iASResVal == 0x423 || iASResVal == 0x9001))
                                    {
                                        bRes = false;
                                    }
                                }
                                else if (asVal3 == 0x211)
                                {
                                    // Model 0x211 accepts any code on an AS_MAX key, while models
                                    // not listed above refuse every AS_MAX key.
                                    bRes = true;
                                }
                                else
                                {
                                    bRes = false;
                                }
                            }
                            else
                            {
                                // For models 0x211, 0x212, 0x235 and 0x236, keys of any category
                                // other than AS_MAX fail whatever their code.
                                if (asVal3 == 0x211 || asVal3 == 0x212 || asVal3 == 0x235 || asVal3 == 0x236)
                                {
                                    bRes = false;
                                }
                                else if (!(iASResVal == 0x3002 || iASResVal == 0x3004 || iASResVal == 0x3005 || iASResVal == 0x4001
                                    || iASResVal == 0x4002 || iASResVal == 0x4050 || iASResVal == 0x4051 || iASResVal == 0x9001
                                    || iASResVal == 0x9009))
                                {
                                    bRes = false;
                                }
                            }
                            if (!bRes)
                            {
                                if (!errorRegistKey.Contains(item))
                                {
                                    errorRegistKey.Add(item);
                                }
                            }

                        }
                    }
                    // The result code depends only on the model: 0x211 reports
                    // Key_Combination_ALLView, and every other model reports
                    // Key_Combination_VARemotePlay.
                    if (errorRegistKey.Count > 0)
                    {
                        if (asVal3 == 0x211)
                        {
                            return (int)RegistKeyCheck.Key_Combination_ALLView;
                        }
                        else
                        {
                            return (int)RegistKeyCheck.Key_Combination_VARemotePlay;
                        }
                    }
                }
                #endregion

                // Stage six sorts each key into a code family by its decoded code, and then by
                // whether it is new. For example, a new AS_MAX key with code 0x314 goes into
                // addList311 and becomes addMax311. Codes outside every family, such as 0x321 or
                // 0x351, are not sorted and take no part in the rules below.
                foreach (RegistKeyInfoOption item in this._lRegistKeyInfoOption)
                {
                    if (item.Function != FUNCTION_ID.GUID || item.RegistKey != null)
                    {
                        GetCheckRegistKeyInfo(item.RegistKey, ref registKey, ref registCode, ref lan0Mac, ref IBH_IP);
                        int iASResVal = int.Parse(registCode, NumberStyles.HexNumber);
                        // Only NOTREGISTERED counts as new. Any other RegistrationExistence value
                        // puts the key into the registered bucket.
                        bool bNotRegistered = item.RegistrationExistence == (int)REGISTRATIONEXISTENCE.NOTREGISTERED;
                        if ((iASResVal >= 0x311 && iASResVal <= 0x317) || iASResVal == 0x3002)
                        {
                            if (bNotRegistered)
                            {
                                addList311.Add(item);
                                // When several new keys of one category share a family, the later
                                // key overwrites the placeholder. The two-or-more rule below
                                // reports that case before any placeholder is used.
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax311 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro311 = item;
                                }
                            }
                            else
                            {
                                registedList311.Add(item);
                            }
                        }
                        else if ((iASResVal >= 0x331 && iASResVal <= 0x336) || iASResVal == 0x3004)
                        {
                            if (bNotRegistered)
                            {
                                addList331.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax331 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro331 = item;
                                }
                            }
                            else
                            {
                                registedList331.Add(item);
                            }
                        }
                        else if (iASResVal == 0x412 || iASResVal == 0x4050)
                        {
                            if (bNotRegistered)
                            {
                                addList412.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax412 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro412 = item;
                                }
                            }
                            else
                            {
                                registedList412.Add(item);
                            }
                        }
                        else if (iASResVal == 0x9001)
                        {
                            if (bNotRegistered)
                            {
                                addList9001.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax9001 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro9001 = item;
                                }
                            }
                            else
                            {
                                registedList9001.Add(item);
                            }
                        }
                        else if (iASResVal == 0x421 || iASResVal == 0x422 || iASResVal == 0x9009)
                        {
                            if (bNotRegistered)
                            {
                                addList421.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax421 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro421 = item;
                                }
                            }
                            else
                            {
                                registedList421.Add(item);
                            }
                        }
                        else if ((iASResVal >= 0x341 && iASResVal <= 0x344) || iASResVal == 0x3005)
                        {
                            if (bNotRegistered)
                            {
                                addList341.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax341 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro341 = item;
                                }
                            }
                            else
                            {
                                registedList341.Add(item);
                            }
                        }
                        else if (iASResVal == 0x405 || iASResVal == 0x406 || iASResVal == 0x4001)
                        {
                            if (bNotRegistered)
                            {
                                addList405.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax405 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro405 = item;
                                }
                            }
                            else
                            {
                                registedList405.Add(item);
                            }
                        }
                        else if (iASResVal == 0x409)
                        {
                            if (bNotRegistered)
                            {
                                addList409.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax409 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro409 = item;
                                }
                            }
                            else
                            {
                                registedList409.Add(item);
                            }
                        }
                        else if (iASResVal == 0x423 || iASResVal == 0x4002)
                        {
                            if (bNotRegistered)
                            {
                                addList423.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax423 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro423 = item;
                                }
                            }
                            else
                            {
                                registedList423.Add(item);
                            }
                        }
                        else if (iASResVal == 0x413 || iASResVal == 0x4051)
                        {
                            if (bNotRegistered)
                            {
                                addList413.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax413 = item;
                                }
                                else if (item.Category == (int)CATEGORY.AS_PRO)
                                {
                                    addPro413 = item;
                                }
                            }
                            else
                            {
                                registedList413.Add(item);
                            }
                        }
                        else if (iASResVal == 0x353)
                        {
                            if (bNotRegistered)
                            {
                                addList353.Add(item);
                                if (item.Category == (int)CATEGORY.AS_MAX)
                                {
                                    addMax353 = item;
                                }
                            }
                            else
                            {
                                registedList353.Add(item);
                            }
                        }
                    }
                }
                // Each family applies the same three rules in order: two or more new keys, two or
                // more registered keys, or a new AS_MAX key beside any registered key. The first
                // rule that fails ends the call. Because errorRegistKey is passed by ref, the
                // caller's variable is replaced by the bucket list itself rather than filled.
                // Families are checked in a fixed order, so only the first conflicting family is
                // reported.
                if (addList311.Count >= 2)
                {
                    errorRegistKey = addList311;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList311.Count >= 2)
                {
                    errorRegistKey = registedList311;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                // The registered keys are reported here, not the new AS_MAX key. For example, one
                // registered 0x312 key and a new AS_MAX 0x316 key return registedList311.
                if (!string.IsNullOrEmpty(addMax311.RegistKey) && registedList311.Count >= 1)
                {
                    errorRegistKey = registedList311;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList331.Count >= 2)
                {
                    errorRegistKey = addList331;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList331.Count >= 2)
                {
                    errorRegistKey = registedList331;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax331.RegistKey) && registedList331.Count >= 1)
                {
                    errorRegistKey = registedList331;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList412.Count >= 2)
                {
                    errorRegistKey = addList412;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList412.Count >= 2)
                {
                    errorRegistKey = registedList412;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax412.RegistKey) && registedList412.Count >= 1)
                {
                    errorRegistKey = registedList412;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                // Families 412 and 353 exclude each other for registered keys. When both are
                // registered, both lists are appended to the existing errorRegistKey instead of
                // replacing it. A registered 412 key beside a new 353 key reports only the 412
                // key.
                if (registedList412.Count >= 1)
                {
                    if (registedList353.Count >= 1)
                    {
                        errorRegistKey.AddRange(registedList412);
                        errorRegistKey.AddRange(registedList353);
                        return (int)RegistKeyCheck.Key_Combination_OVER;
                    }
                    if (addList353.Count >= 1)
                    {
                        errorRegistKey = registedList412;
                        return (int)RegistKeyCheck.Key_Combination_OVER;
                    }
                }
                if (addList9001.Count >= 2)
                {
                    errorRegistKey = addList9001;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList9001.Count >= 2)
                {
                    errorRegistKey = registedList9001;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax9001.RegistKey) && registedList9001.Count >= 1)
                {
                    errorRegistKey = registedList9001;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList421.Count >= 2)
                {
                    errorRegistKey = addList421;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList421.Count >= 2)
                {
                    errorRegistKey = registedList421;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax421.RegistKey) && registedList421.Count >= 1)
                {
                    errorRegistKey = registedList421;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList341.Count >= 2)
                {
                    errorRegistKey = addList341;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList341.Count >= 2)
                {
                    errorRegistKey = registedList341;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax341.RegistKey) && registedList341.Count >= 1)
                {
                    errorRegistKey = registedList341;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList405.Count >= 2)
                {
                    errorRegistKey = addList405;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList405.Count >= 2)
                {
                    errorRegistKey = registedList405;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax405.RegistKey) && registedList405.Count >= 1)
                {
                    errorRegistKey = registedList405;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList409.Count >= 2)
                {
                    errorRegistKey = addList409;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList409.Count >= 2)
                {
                    errorRegistKey = registedList409;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax409.RegistKey) && registedList409.Count >= 1)
                {
                    errorRegistKey = registedList409;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                // Families 409 and 331 also exclude each other. A new 409 key beside a registered
                // 331 key reports the 331 key, a new 331 key beside a registered 409 key reports
                // the 409 key, and both registered reports the 409 key. New keys of both families
                // together pass this rule.
                if (addList409.Count >= 1 && registedList331.Count >= 1)
                {
                    errorRegistKey = registedList331;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList331.Count >= 1 && registedList409.Count >= 1)
                {
                    errorRegistKey = registedList409;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList331.Count >= 1 && registedList409.Count >= 1)
                {
                    errorRegistKey = registedList409;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList423.Count >= 2)
                {
                    errorRegistKey = addList423;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList423.Count >= 2)
                {
                    errorRegistKey = registedList423;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax423.RegistKey) && registedList423.Count >= 1)
                {
                    errorRegistKey = registedList423;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList413.Count >= 2)
                {
                    errorRegistKey = addList413;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList413.Count >= 2)
                {
                    errorRegistKey = registedList413;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax413.RegistKey) && registedList413.Count >= 1)
                {
                    errorRegistKey = registedList413;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (addList353.Count >= 2)
                {
                    errorRegistKey = addList353;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (registedList353.Count >= 2)
                {
                    errorRegistKey = registedList353;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                if (!string.IsNullOrEmpty(addMax353.RegistKey) && registedList353.Count >= 1)
                {
                    errorRegistKey = registedList353;
                    return (int)RegistKeyCheck.Key_Combination_OVER;
                }
                // Once past all error rules, a new AS_PRO key whose family already has a
                // registered key is not an error. It is added to delRegistKey and the call still
                // returns Key_Ok. The case of a new AS_MAX key in the same position has already
                // returned above.
                if (!string.IsNullOrEmpty(addPro311.RegistKey) && registedList311.Count >= 1)
                {
                    delRegistKey.Add(addPro311);
                }
                if (!string.IsNullOrEmpty(addPro331.RegistKey) && registedList331.Count >= 1)
                {
                    delRegistKey.Add(addPro331);
                }
                if (!string.IsNullOrEmpty(addPro412.RegistKey) && registedList412.Count >= 1)
                {
                    delRegistKey.Add(addPro412);
                }
                // A new 412 key beside a registered 353 key is marked for deletion too, for AS_PRO
                // and AS_MAX alike. Registered 412 and 353 keys together already returned above,
                // so addPro412 enters delRegistKey at most once.
                if (!string.IsNullOrEmpty(addPro412.RegistKey) && registedList353.Count >= 1)
                {
                    delRegistKey.Add(addPro412);
                }
                if (!string.IsNullOrEmpty(addMax412.RegistKey) && registedList353.Count >= 1)
                {
                    delRegistKey.Add(addMax412);
                }
                if (!string.IsNullOrEmpty(addPro9001.RegistKey) && registedList9001.Count >= 1)
                {
                    delRegistKey.Add(addPro9001);
                }
                if (!string.IsNullOrEmpty(addPro421.RegistKey) && registedList421.Count >= 1)
                {
                    delRegistKey.Add(addPro421);
                }
                if (!string.IsNullOrEmpty(addPro341.RegistKey) && registedList341.Count >= 1)
                {
                    delRegistKey.Add(addPro341);
                }
                if (!string.IsNullOrEmpty(addPro405.RegistKey) && registedList405.Count >= 1)
                {
                    delRegistKey.Add(addPro405);
                }
                if (!string.IsNullOrEmpty(addPro409.RegistKey) && registedList409.Count >= 1)
                {
                    delRegistKey.Add(addPro409);
                }
                if (!string.IsNullOrEmpty(addPro423.RegistKey) && registedList423.Count >= 1)
                {
                    delRegistKey.Add(addPro423);
                }
                if (!string.IsNullOrEmpty(addPro413.RegistKey) && registedList413.Count >= 1)
                {
                    delRegistKey.Add(addPro413);
                }
                // delRegistKey is only appended to, so entries the caller put there before the
                // call stay alongside any marked here.
                return (int)RegistKeyCheck.Key_Ok;
            }
            catch
            {
                // Any exception from hexadecimal parsing or a null reference in the stages above
                // ends here.
                return (int)RegistKeyCheck.Exception;
            }
        }
        #endregion

    }
}
