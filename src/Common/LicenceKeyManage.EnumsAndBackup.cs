/*
 * Saves the licence values kept in the hidden registry to a nested tag-length-value file. It
 * restores them after checking that the file matches this installation's registry value.
 * WriteBackupLicenseInfo builds the file from ReadNormalRegistry, ReadRegHideRegistry and the
 * Get...Info helpers, encoding every length with SetByteLength. TryRecoverLicense walks the same
 * layout with GetBytesData in the same order, so the two methods must change together. On restore,
 * _setupKey is replaced by the licence key taken from the file, and every later decode depends on
 * it. The enums hold the model codes, categories and option kinds used by the licence code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;

using Lorvolin.Bus.Asx.Logic.LicenceRemoteObject;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Lorvolin.Bus.Asx.FW.RegistryLib;
namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// ライセンス管理クラス
    /// </summary>
    public partial class LicenceKeyManage
    {
        #region 定数・列挙型

        //---------
        // Enum
        //---------
        /// <summary>
        /// ライセンス存在
        /// </summary>
        public enum RegistrationExistence
        {
            None = 0,            // なし
            Registed,            // あり(期限有り)
        }

        /// <summary>ライセンスステータス</summary>
        public enum LicenseStatus
        {
            /// <summary>
            /// The explicit values 0, 1 and 2 keep each status's number fixed if the members are
            /// ever reordered.
            /// </summary>
            BackupAllowed = 0x00,
            RecoveryAllowed = 0x01,
            None = 0x02
        }

        // *****************
        // 文言マスタ
        // *****************
        /// <summary>
        /// リトール用ライセンスキーの分類
        /// </summary>
        public enum RetailModelCodeJapan
        {
            /// <summary>
            /// Each member carries an explicit hexadecimal code, so converting an integer code to
            /// the enum and back keeps it exactly; editing a number changes which code maps to
            /// which model.
            /// </summary>
            DG_ASM200 = 0x0201,     // DG_ASM200 
            DG_ASM20 = 0x0211,      // DG_ASM20
            DG_ASE202 = 0x0311,     // DG_ASE202
            DG_ASE203 = 0x0321,     // DG_ASE203
            DG_ASE204 = 0x0331,     // DG_ASE204
            DG_ASE250 = 0x0412,     // DG_ASE250
        }

        /// <summary>
        /// リトール用ライセンスキーの分類(アメリカ)
        /// </summary>
        public enum RetailModelCodeAmerica
        {
            WV_ASM200P = 0x0202,    // WV_ASM200P
            WV_ASM300R = 0x0233,    // WV_ASM300R
            WV_ASE202P = 0x0312,    // WV_ASE202P
            WV_ASE203P = 0x0322,    // WV_ASE203P
            WV_ASE204P = 0x0332,    // WV_ASE204P
        }

        /// <summary>
        /// リトール用ライセンスキーの分類(アメリカウェブ)
        /// </summary>
        public enum RetailModelCodeAmericaWeb
        {
            WV_ASM200PW = 0x0205,      // WV_ASM200PW 
            WV_ASM300W = 0x0234,      // WV_ASM300W
            WV_ASE202PW = 0x0315,      // WV_ASE202PW
            WV_ASE203PW = 0x0325,      // WV_ASE203PW
            WV_ASE204PW = 0x0335,       // WV_ASE204PW
            WV_ASM30W = 0x0236,      // WV_ASM30W
        }

        /// <summary>
        /// リトール用ライセンスキーの分類(ヨーロッパ)
        /// </summary>
        public enum RetailModelCodeEurope
        {
            WV_ASM200E = 0x0203,    // WV_ASM200E
            WV_ASE202E = 0x0313,    // WV_ASE202E
            WV_ASE203E = 0x0323,    // WV_ASE203E
            WV_ASE204E = 0x0333,    // WV_ASE204E
        }

        /// <summary>
        /// リトール用ライセンスキーの分類(中国)
        /// </summary>
        public enum RetailModelCodeChina
        {
            WV_ASM200CH = 0x0204,    // WV_ASM200CH
            WV_ASM300CH = 0x0232,    // WV_ASM300CH
            WV_ASM201CH = 0x0292,    // WV_ASM201CH
            WV_ASE202CH = 0x0314,    // WV_ASE202CH
            WV_ASE203CH = 0x0324,    // WV_ASE203CH
            WV_ASE204CH = 0x0334,    // WV_ASE204CH
            WV_ASE205CH = 0x0342,   // WV_ASE205CH
            WV_HEATMAPCH = 0x0406,    // WV_HEATMAPCH

        }
        /// <summary>
        /// リトール用ライセンスキーの分類(その他)
        /// </summary>
        public enum RetailModelCodeGlobal
        {
            /// <summary>
            /// WV_ASM300CAL, at 0x1552, is the one retail code here outside the 0x0200–0x04FF span
            /// that all the others fall in.
            /// </summary>
            WV_ASM200 = 0x0206,     // WV_ASM200
            WV_ASM300 = 0x0231,     // WV_ASM300
            WV_ASM300UG = 0x0241,  // WV_ASM300(US Global)
            WV_ASM300UGW = 0x0242,  // WV_ASM300W(US Global)
            WV_ASM300LITE = 0x0408,     // WV_ASM300_LITE
            WV_ASM300CAL = 0x1552,    // WV_ASM300_CAL
            WV_ASM20 = 0x0212,    // WV_ASM20
            WV_ASM30 = 0x0235,   // WV_ASM30
            WV_ASM201 = 0x0291,    // WV_ASM201
            WV_ASE202 = 0x0316,    // WV_ASE202
            WV_ASE202JW = 0x0317,    // WV_ASE202JW
            WV_ASE203 = 0x0326,    // WV_ASE203
            WV_ASE203JW = 0x0327,    // WV_ASE203JW
            WV_ASE204 = 0x0336,    // WV_ASE204
            WV_ASE205 = 0x0341,    // WV_ASE205
            WV_ASE205W = 0x0343,    // WV_ASE205W
            WV_ASE205JW = 0x0344,    // WV_ASE205JW
            WV_HEATMAP = 0x0405,    // WV_HEATMAP
            WV_ASE306 = 0x0351,    // WV_ASE306
            WV_ASE306W = 0x0352,    // WV_ASE306W

            WV_ASE251W = 0x0413,    // WV_ASE251W

            WV_ASE231 = 0x0421,    // WV_ASE231
            WV_ASE231W = 0x0422,   // WV_ASE231W
            WV_ASE232W = 0x0423,   // WV_ASE232W

            WV_ASE307 = 0x0353,    // WV_ASE307

            WV_GXD300 = 0x0409,    // WV_GXD300
        }

        /// <summary>
        /// デモ用ライセンスキーの分類（共通）
        /// </summary>
        public enum DemoModelCodeCommon
        {
            /// <summary>
            /// No demo number here equals any retail number above, so one integer code names a
            /// member of only one of these enums.
            /// </summary>
            ASM200 = 0x1001,     // ASM200(DEMO)
            ASM20 = 0x2001,      // ASM20(DEMO)
            ASM300 = 0x1002,     // ASM300(DEMO)
            ASM30 = 0x2002,     // ASM30(DEMO)
            ASE202 = 0x3002,     // ASE202(DEMO)
            ASE203 = 0x3003,     // ASE203(DEMO)
            ASE204 = 0x3004,     // ASE204(DEMO)
            ASE205 = 0x3005,      // ASE205(DEMO)
            HEATMAP = 0x4001,    // HEATMAP(DEMO)
            ASE232 = 0x4002,    // ASE232(DEMO)
            ASE250 = 0x4050,    // ASE250(DEMO)
            ASE251 = 0x4051,    // ASE251(DEMO)
            MIKAMI = 0x9001,    // 見守り専用
            ASE231 = 0x9009,    // ASE231(DEMO)
        }
        #endregion

        /// <summary>
        /// Softのカテゴリー
        /// </summary>
        public enum SoftCategory
        {
            /// <summary>
            /// None is 0, the enum's default, so an unset field of this type reads as None; the
            /// same holds for Category.
            /// </summary>
            None,
            Asm200,
            Asm20,
            Asm300,
            Asm30,
            Asm300CH
        }

        /// <summary>
        /// カテゴリ
        /// </summary>
        public enum Category
        {
            None,
            Retail,
            Demo,
            OnlyForASR500,
            LITE,
            CAL
        }
        /// <summary>
        /// 登録HKEY
        /// </summary>
        public enum RegistSetting
        {
            /// <summary>
            /// MainRetail is pinned to 0 and the rest follow in declaration order, so SetupKey is 6
            /// and reordering members changes their numbers.
            /// </summary>
            MainRetail = 0,
            MainDemo,
            OptionRetail,
            OptionDemo,
            OptionNum,
            StartDate,
            SetupKey,
        }

        /// <summary>
        /// オプション機能分類
        /// </summary>
        public enum OptionFunction
        {
            /// <summary>
            /// None is 0 and each later function takes the next number, so inserting a member
            /// anywhere but the end renumbers every function after it.
            /// </summary>
            None,
            /// <summary>
            /// Map・マルチモニタ機能
            /// </summary>
            MapMultiMonitor,
            /// <summary>
            /// マルチ画面分割
            /// </summary>
            MultiPicture,
            /// <summary>
            /// チャネルアップ機能
            /// </summary>
            ChannelUp,
            /// <summary>
            /// GXD-4000制御連携機能
            /// </summary>
            GXD400Control,
            /// <summary>
            /// レポート機能
            /// </summary>
            Reporting,
            /// <summary>
            /// 見守り機能
            /// </summary>
            Mikami,
            /// <summary>
            /// 広角レンズ機能
            /// </summary>
            FishEye,
            /// <summary>
            /// 顔検索機能
            /// </summary>
            FaceSearch,
            /// <summary>
            /// 動き・明るさ強調機能
            /// </summary>
            VisibilityEnhancement,
            /// <summary>
            /// Heatmap機能
            /// </summary>
            Heatmap,
            /// <summary>
            /// POS機能
            /// </summary>
            Pos,
            /// <summary>
            /// ペアPC検索機能
            /// </summary>
            PcMor,
            /// <summary>
            /// クライアント仮想サーバー機能
            /// </summary>
            ViServer,
            /// <summary>
            /// リポート2機能
            /// </summary>
            Reporting2,
            /// <summary>
            /// ビューワソフト用GXD300制御ライセンス
            /// </summary>
            GXD300Control

        }

        /// <summary>レジストリ書き込み方法</summary>
        public enum ReloadMethod
        {
            /// <summary>追加</summary>
            Add = 0x00
            /// <summary>もう一度開く</summary>
            ,Reload = 0x01
        }
        /// <summary>
        /// 組み合わせ種別
        /// </summary>
        public enum CombinationType
        {
            /// <summary>
            /// OK is 0 and the other results follow in order, ending with PERIOD300_CAL at 8.
            /// </summary>
            OK = 0,
            PERIOD300,
            PERIOD200,
            PERIOD200_DEMO,
            ERR,
            PERIOD300_DEMO_TO_LITE,
            PERIOD300_LITE,
            PERIOD300_DEMO_TO_CAL,
            PERIOD300_CAL,
        }
        /// <summary>
        /// 対象国
        /// </summary>
        public enum Destinations
        {
            /// <summary>
            /// None is -1 so that Japan starts at 0 and the destinations number 0 to 6 in
            /// declaration order.
            /// </summary>
            None = -1,
            Japan,
            America,
            Europe,
            China,
            AmericaWeb,
            Dummy,
            Global,
        }

        #region リカバリーシステムキー
        /// <summary>
        /// リカバリシステムキー
        /// </summary>
        /// <returns></returns>
        public bool TryRecoverLicense()
        {
            APLogLib.APLog.Print("TRACE", APLogLib.APLog.LogLevel.Debug, "TryRecoverLicense() Start");
            // Collects value-name/value pairs for the PRODUCT_TYPE_PASS_NO and
            // PRODUCT_TYPE_PASS_DAY paths; the final loop writes each pair to its path, and Add
            // throws if one name is added twice to the same path.
            Dictionary<string, Dictionary<string, string>> licenceKeyList = new Dictionary<string, Dictionary<string, string>>();
            licenceKeyList.Add(_SoftwarePass + PRODUCT_TYPE_PASS_NO, new Dictionary<string, string>());
            licenceKeyList.Add(_SoftwarePass + PRODUCT_TYPE_PASS_DAY, new Dictionary<string, string>());

            // index points at the last byte consumed in the outer block, because GetBytesData
            // returns the position of the last byte it read, not the next one; each later read
            // therefore passes index + 1.
            int index = 0;
            int cnt = 0;
            // システム情報の比較
            // システム情報の取得
            FileStream fs = new FileStream(BACKUP_FILE_PATH + "\\SystemInfo.bin", System.IO.FileMode.Open, FileAccess.Read);
            byte[] readByte = new byte[fs.Length];
            fs.Read(readByte, 0, readByte.Length);
            fs.Close();

            int tag;
            List<byte> tagData;
            // Strips the outer 0x20 wrapper written by WriteBackupLicenseInfo, leaving the 0x41,
            // 0x42 and 0x43 entries in tagData; the outer tag itself is not checked.
            this.GetBytesData(readByte, out tag, out tagData);

            List<byte> checkHellowList;
            // The first inner entry is the 0x41 value: the registry value as it was at backup
            // time, stored as UTF-16 bytes so it decodes back to the same string.
            index = this.GetBytesData(tagData.ToArray(), out tag, out checkHellowList, index);
            string checkHellowStr = Encoding.Unicode.GetString(checkHellowList.ToArray());

            // レジストリから取得
            byte[] regValue = this.ReadNormalRegistry(this._SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME);
            string regValueStr = Encoding.Unicode.GetString(regValue);

            List<byte> mprdInfoPass;
            // char数 * 2してBytesに
            index = this.GetBytesData(tagData.ToArray(), out tag, out mprdInfoPass, index + 1);

            int mprdInfoPassIndex = 0;
            List<byte> mprdInfoPassData;
            // The first entry of the 0x42 block is taken as the licence key; at backup the 0x51
            // key entry is written first whenever the key exists.
            mprdInfoPassIndex = this.GetBytesData(mprdInfoPass.ToArray(), out tag, out mprdInfoPassData, 0);

            licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_NO].Add(LICENCE_KEY, Encoding.Unicode.GetString(mprdInfoPassData.ToArray()));

            // 違いをチェック
            bool isOK = false;
            // The file is accepted when the stored value equals the current one. Otherwise it is
            // accepted only if decoding the current value with _setupKey and the stored value with
            // the backed-up licence key gives the same string.
            if (checkHellowStr == regValueStr)
            {
                isOK = true;
            }
            else
            {
                isOK = false;
                // 復号化
                try
                {
                    // Any exception from decoding is swallowed and leaves isOK false, so a value
                    // that cannot be decoded makes the method return false.
                    string setKey = TdesConverter.Decode(_setupKey, regValueStr);
                    string setpassword = TdesConverter.Decode(Encoding.Unicode.GetString(mprdInfoPassData.ToArray()), checkHellowStr);
                    if (setKey == setpassword)
                    {
                        isOK = true;
                    }
                }
                catch (Exception)
                {

                }
            }

            // Only a matching file is restored; on a mismatch nothing is written and false is
            // returned.
            if (isOK)
            {
                #region Setup Key取得
                if (this._setupKey == SETUP_DEFAULT_KEY)
                {
                    // レジストリから取得
                    string setupKey = null;
                    if (this.GetSetupKeyDirect(ref setupKey))
                    {
                        this._setupKey = setupKey;
                    }
                }

                // From here on, every TdesConverter.Decode call uses the licence key read from the
                // file as _setupKey.
                this._setupKey = Encoding.Unicode.GetString(mprdInfoPassData.ToArray());

                #endregion


                #region Marnosys強制
                List<byte> mainList;
                // char数 * 2してBytesに
                mprdInfoPassIndex = this.GetBytesData(mprdInfoPass.ToArray(), out tag, out mainList, mprdInfoPassIndex + 1);

                if (mainList.Count > 0)
                {
                    // Values stay in their stored form inside the file and are decoded here, so
                    // the write loop receives decoded strings.
                    licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_NO].Add(MAIN_TYPE_NAME, TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(mainList.ToArray())));
                }

                // Saves the position so that a missing second main type can be undone. If the next
                // tag is not 0x60, for example 0x52, index returns to tmp and that 0x52 entry is
                // read next as the option count.
                int tmp = mprdInfoPassIndex;
                tag = 0;
                List<byte> main2List;
                // char数 * 2してBytesに
                mprdInfoPassIndex = this.GetBytesData(mprdInfoPass.ToArray(), out tag, out main2List, mprdInfoPassIndex + 1);
                if (tag > 0 && tag == 0x60)
                {
                    if (main2List.Count > 0)
                    {
                        licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_NO].Add(MAIN_TYPE_NAME2, TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(main2List.ToArray())));
                    }
                }
                else
                {
                    mprdInfoPassIndex = tmp;
                }

                List<byte> mprdMainOptionNumList;
                // char数 * 2してBytesに
                mprdInfoPassIndex = this.GetBytesData(mprdInfoPass.ToArray(), out tag, out mprdMainOptionNumList, mprdInfoPassIndex + 1);

                if (mprdMainOptionNumList.Count > 0)
                {
                    licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_NO].Add(OPTION_NUM_NAME, TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(mprdMainOptionNumList.ToArray())));

                    if (int.TryParse(TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(mprdMainOptionNumList.ToArray())), out cnt))
                    {
                        List<List<byte>> demoOptionList = new List<List<byte>>();
                        // Reads exactly cnt option entries in sequence. An entry of length 0 is
                        // restored as an empty string, so every name from OPTION_TYPE_NAME1 to
                        // OPTION_TYPE_NAME plus cnt is written.
                        for (int i = 0; i < cnt; i++)
                        {
                            List<byte> mprdMainOptionList;
                            // char数 * 2してBytesに
                            mprdInfoPassIndex = this.GetBytesData(mprdInfoPass.ToArray(), out tag, out mprdMainOptionList, mprdInfoPassIndex + 1);

                            demoOptionList.Add(mprdMainOptionList);
                            if (mprdMainOptionList.Count > 0)
                            {
                                licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_NO].Add(OPTION_TYPE_NAME + (i + 1), TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(mprdMainOptionList.ToArray())));
                            }
                            else
                            {
                                licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_NO].Add(OPTION_TYPE_NAME + (i + 1), "");
                            }
                        }
                    }
                }
                #endregion

                #region 通常
                List<byte> sysInfoPass;
                // char数 * 2してBytesに
                index = this.GetBytesData(tagData.ToArray(), out tag, out sysInfoPass, index + 1);

                int sysInfoPassIndex = 0;
                List<byte> system_mainList;
                // char数 * 2してBytesに
                sysInfoPassIndex = this.GetBytesData(sysInfoPass.ToArray(), out tag, out system_mainList);

                if (system_mainList.Count > 0)
                {
                    licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_DAY].Add(MAIN_TYPE_NAME, TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(system_mainList.ToArray())));
                }

                // Same rollback as in the individual block, except that the common block marks its
                // second main type with tag 0x80.
                tmp = sysInfoPassIndex;
                tag = 0;
                List<byte> system_main2List;
                // char数 * 2してBytesに
                sysInfoPassIndex = this.GetBytesData(sysInfoPass.ToArray(), out tag, out system_main2List, sysInfoPassIndex + 1);
                if (tag > 0 && tag == 0x80)
                {
                    if (system_main2List.Count > 0)
                    {
                        licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_DAY].Add(MAIN_TYPE_NAME2, TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(system_main2List.ToArray())));
                    }
                }
                else
                {
                    sysInfoPassIndex = tmp;
                }

                List<byte> system_mainOptionNumList;
                // char数 * 2してBytesに
                sysInfoPassIndex = this.GetBytesData(sysInfoPass.ToArray(), out tag, out system_mainOptionNumList, sysInfoPassIndex + 1);

                if (system_mainOptionNumList.Count > 0)
                {
                    licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_DAY].Add(OPTION_NUM_NAME, TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(system_mainOptionNumList.ToArray())));

                    // The backup writes the same 0x52 option count entry into both blocks, so this
                    // count matches the one read for the individual block.
                    if (int.TryParse(TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(system_mainOptionNumList.ToArray())), out cnt))
                    {
                        for (int i = 0; i < cnt; i++)
                        {
                            List<byte> system_mainOptionList;
                            // char数 * 2してBytesに
                            sysInfoPassIndex = this.GetBytesData(sysInfoPass.ToArray(), out tag, out system_mainOptionList, sysInfoPassIndex + 1);

                            if (system_mainOptionList.Count > 0)
                            {
                                licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_DAY].Add(OPTION_TYPE_NAME + (i + 1), TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(system_mainOptionList.ToArray())));
                            }
                            else
                            {
                                licenceKeyList[this._SoftwarePass + PRODUCT_TYPE_PASS_DAY].Add(OPTION_TYPE_NAME + (i + 1), "");
                            }
                        }
                    }
                }
                #endregion
                // Writes every collected pair back to its registry path.
                foreach (KeyValuePair<string, Dictionary<string, string>> path in licenceKeyList)
                {
                    foreach (KeyValuePair<string, string> info in path.Value)
                    {
                        if (path.Key.Contains(MPRD_INFO_USE_PASS))
                        {
                            // ソフト名系は無視
                            continue;
                        }

                        try
                        {
                            // Every value except the licence key is passed with _setupKey as the
                            // extra argument; the licence key gets an empty string.
                            string exceptinfo = this._setupKey;
                            if (info.Key.Contains(LICENCE_KEY))
                            {
                                exceptinfo = string.Empty;
                            }

                            // When _local is false the write goes through msg.Call; otherwise
                            // WriteRegistryKey writes directly. Both receive the same arguments.
                            if (!this._local)
                            {
                                // 復元
                                this.msg.Call(path.Key, info.Key, info.Value, exceptinfo, true);
                            }
                            else
                            {
                                // 復元
                                this.WriteRegistryKey(path.Key, info.Key, info.Value, exceptinfo, true);
                            }

                            this._registryAccessReady = true;
                        }
                        catch (Exception ex)
                        {
                            // A failed write clears _registryAccessReady and stops the remaining
                            // values of this path only. The outer loop still moves on to the next
                            // path, and the method still returns true.
                            this._registryAccessReady = false;
                            Console.WriteLine(ex.Message);
                            break;
                        }


                    }
                }

                APLogLib.APLog.Print("TRACE", APLogLib.APLog.LogLevel.Debug, "TryRecoverLicense() True End");
                return true;
            }
            APLogLib.APLog.Print("TRACE", APLogLib.APLog.LogLevel.Debug, "TryRecoverLicense() False End");
            return false;
        }

        #endregion
        #region バックアップシステムキー
        /// <summary>
        /// バックアップシステムキー
        /// </summary>
        /// <returns></returns>
        public void WriteBackupLicenseInfo()
        {
            APLogLib.APLog.Print("TRACE", APLogLib.APLog.LogLevel.Debug, "WriteBackupLicenseInfo() START");
            // rootList becomes the 0x41 entry: the tag, the length from SetByteLength, then the
            // raw UTF-16 bytes of the normal registry value.
            List<byte> rootList = new List<byte>();
            rootList.Add((byte)0x41);
            // システム情報をレジストリから取得してバックアップしておく
            // レジストリ( HKLM\SOFTWARE\Lorvolin\ASM300	CREATEID )
            byte[] mprdInfoPass = this.ReadNormalRegistry(this._SoftwarePass + MPRD_INFO_USE_PASS, MPRD_INFO_USE_NAME);
            this.SetByteLength(mprdInfoPass, ref rootList);
            foreach (byte bytes in mprdInfoPass)
            {
                rootList.Add(bytes);
            }

            // The 0x52 option count entry is read once from the PRODUCT_TYPE_PASS_DAY path and
            // copied into both blocks; when that value is absent, no 0x52 entry is written at all.
            List<byte> rootOptionNumList = new List<byte>();
            byte[] mprdMainOptionNum = this.ReadRegHideRegistry(this._SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME);
            if (mprdMainOptionNum != null)
            {
                rootOptionNumList.Add((byte)0x52);
                this.SetByteLength(mprdMainOptionNum, ref rootOptionNumList);
                foreach (byte bytes in mprdMainOptionNum)
                {
                    rootOptionNumList.Add(bytes);
                }
            }

            // 個別

            List<byte> individualPassList = new List<byte>();
            // The individual block order is fixed: licence key and main types, then option count,
            // then options. TryRecoverLicense reads in exactly this order.
            List<byte> mainLicenceInfo = this.GetMainLicenceInfo(true);
            List<byte> optionInfo = this.GetOptionLicnceInfo(true);
            foreach (byte bytes in mainLicenceInfo)
            {
                individualPassList.Add(bytes);
            }
            foreach (byte bytes in rootOptionNumList)
            {
                individualPassList.Add(bytes);
            }
            foreach (byte bytes in optionInfo)
            {
                individualPassList.Add(bytes);
            }

            // 共通
            List<byte> commonPassList = new List<byte>();
            // The common block uses the same order, with values read from the
            // PRODUCT_TYPE_PASS_DAY path.
            List<byte> mainLicenceInfoSys = this.GetMainLicenceInfo(false);
            List<byte> optionInfoSys = this.GetOptionLicnceInfo(false);
            foreach (byte bytes in mainLicenceInfoSys)
            {
                commonPassList.Add(bytes);
            }
            foreach (byte bytes in rootOptionNumList)
            {
                commonPassList.Add(bytes);
            }
            foreach (byte bytes in optionInfoSys)
            {
                commonPassList.Add(bytes);
            }

            List<byte> passList = new List<byte>();
            foreach (byte bytes in rootList)
            {
                passList.Add(bytes);
            }
            // 個別
            passList.Add((byte)0x42);
            // Each block is wrapped as tag, length, contents, so the reader can take the whole
            // block as one entry and then walk inside it.
            this.SetByteLength(individualPassList.ToArray(), ref passList);
            foreach (byte bytes in individualPassList)
            {
                passList.Add(bytes);
            }
            // 共通
            passList.Add((byte)0x43);
            this.SetByteLength(commonPassList.ToArray(), ref passList);
            foreach (byte bytes in commonPassList)
            {
                passList.Add(bytes);
            }

            // ############
            // 全体結合
            // ############
            List<byte> gloabalList = new List<byte>();
            // The outermost 0x20 entry wraps everything and is the first thing the reader strips.
            // Example: a 300-byte body is written as 0x20, 0x82, 0x2C, 0x01 and then the body.
            gloabalList.Add(0x20);
            this.SetByteLength(passList.ToArray(), ref gloabalList);
            foreach (byte bytes in passList)
            {
                gloabalList.Add(bytes);
            }

            // Creates the backup folder on first use; CreateDirectory also creates any missing
            // parent folders.
            if (!Directory.Exists(BACKUP_FILE_PATH))
            {
                Directory.CreateDirectory(BACKUP_FILE_PATH);
            }
            byte[] writeBytes = gloabalList.ToArray();
            // ファイル書き込み
            FileStream fs = new FileStream(BACKUP_FILE_PATH + "\\SystemInfo.bin", FileMode.Create, System.IO.FileAccess.Write);
            fs.Write(writeBytes, 0, writeBytes.Length);
            fs.Close();

            APLogLib.APLog.Print("TRACE", APLogLib.APLog.LogLevel.Debug, "WriteBackupLicenseInfo() End");
        }
        /// <summary>
        /// ライセンスキー情報取得
        /// </summary>
        /// <param name="isMarnosys">true:Marnosys.false:通常</param>
        /// <returns>情報ListのList</returns>
        private List<byte> GetMainLicenceInfo(bool isMarnosys)
        {
            // Builds the leading entries of a block. isMarnosys true selects the
            // PRODUCT_TYPE_PASS_NO path and adds the licence key before the two main type entries.
            List<byte> list = new List<byte>();

            // ライセンスキー
            if (isMarnosys)
            {
                // Only the individual block carries the licence key, under tag 0x51, and only when
                // the value exists.
                byte[] mprdMainLicenceKey = this.ReadRegHideRegistry(this._SoftwarePass + PRODUCT_TYPE_PASS_NO, LICENCE_KEY);
                if (mprdMainLicenceKey != null)
                {
                    list.Add((byte)0x51);
                    this.SetByteLength(mprdMainLicenceKey, ref list);
                    foreach (byte bytes in mprdMainLicenceKey)
                    {
                        list.Add(bytes);
                    }
                }
            }

            // 本体情報
            this.GetMainLicenceInfo(isMarnosys, MAIN_TYPE_NAME, ref list);
            this.GetMainLicenceInfo(isMarnosys, MAIN_TYPE_NAME2, ref list);

            return list;
        }

        /// <summary>
        /// ライセンスキー情報取得
        /// </summary>
        /// <param name="isMarnosys">true:Marnosys.false:通常</param>
        /// <returns>情報ListのList</returns>
        private void GetMainLicenceInfo(bool isMarnosys, string typeName, ref List<byte> bytesList)
        {
            // In both branches a missing value still produces a two-byte entry, a tag followed by
            // length 0, so each main type always takes one entry position.
            if (isMarnosys)
            {
                byte[] mprdMainType = this.ReadRegHideRegistry(this._SoftwarePass + PRODUCT_TYPE_PASS_NO, typeName);
                if (mprdMainType != null)
                {
                    bytesList.Add((byte)0x60);
                    this.SetByteLength(mprdMainType, ref bytesList);
                    foreach (byte bytes in mprdMainType)
                    {
                        bytesList.Add(bytes);
                    }
                }
                else
                {
                    bytesList.Add((byte)0x60);
                    bytesList.Add((byte)0x00);
                }
            }
            else
            {
                // Common values come from the PRODUCT_TYPE_PASS_DAY path and are tagged 0x80 when
                // present.
                byte[] mprdMainType = this.ReadRegHideRegistry(this._SoftwarePass + PRODUCT_TYPE_PASS_DAY, typeName);
                if (mprdMainType != null)
                {
                    bytesList.Add((byte)0x80);
                    this.SetByteLength(mprdMainType, ref bytesList);
                    foreach (byte bytes in mprdMainType)
                    {
                        bytesList.Add(bytes);
                    }
                }
                else
                {
                    bytesList.Add((byte)0x60);
                    bytesList.Add((byte)0x00);
                }
            }
        }

        /// <summary>
        /// オプション情報取得
        /// </summary>
        /// <param name="isMarnosys">>true:Marnosys.false:通常</param>
        /// <returns>情報ListのList</returns>
        private List<byte> GetOptionLicnceInfo(bool isMarnosys)
        {
            // The option count is always read from the PRODUCT_TYPE_PASS_DAY path, even for the
            // individual block, and decoded with _setupKey; if it is missing or does not parse,
            // the list stays empty.
            List<byte> mprdOptionInfoList = new List<byte>();

            // オプション情報数
            byte[] mprdOptionNum = this.ReadRegHideRegistry(this._SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_NUM_NAME);
            if (mprdOptionNum != null)
            {
                int cnt = 0;
                if (int.TryParse(TdesConverter.Decode(this._setupKey, Encoding.Unicode.GetString(mprdOptionNum)), out cnt))
                {
                    // Tags count up per option: individual options get 0x60, 0x61 and so on,
                    // common ones 0x80, 0x81 and so on. The byte wraps past 0xFF after 160 or 128
                    // options respectively.
                    byte optionIndex = 0x60;
                    byte option2Index = 0x80;

                    for (int i = 1; i <= cnt; i++)
                    {
                        // Marnosys
                        if (isMarnosys)
                        {
                            byte[] mprdOption = this.ReadRegHideRegistry(this._SoftwarePass + PRODUCT_TYPE_PASS_NO, OPTION_TYPE_NAME + i.ToString());
                            // A missing option is written as its tag plus a zero length byte, so
                            // entry positions stay aligned with the count.
                            mprdOptionInfoList.Add(optionIndex++);
                            if (mprdOption != null)
                            {
                                this.SetByteLength(mprdOption, ref mprdOptionInfoList);
                                foreach (byte bytes in mprdOption)
                                {
                                    mprdOptionInfoList.Add(bytes);
                                }
                            }
                            else
                            {
                                mprdOptionInfoList.Add((byte)0x00);
                            }
                        }
                        else
                        {
                            byte[] mprdOption = this.ReadRegHideRegistry(this._SoftwarePass + PRODUCT_TYPE_PASS_DAY, OPTION_TYPE_NAME + i.ToString());
                            mprdOptionInfoList.Add(option2Index++);
                            if (mprdOption != null)
                            {
                                this.SetByteLength(mprdOption, ref mprdOptionInfoList);
                                foreach (byte bytes in mprdOption)
                                {
                                    mprdOptionInfoList.Add(bytes);
                                }
                            }
                            else
                            {
                                mprdOptionInfoList.Add((byte)0x00);
                            }
                        }
                    }
                }
            }

            return mprdOptionInfoList;
        }

        /// <summary>
        /// レジストリから値を取得する（通常レジストリ用）
        /// </summary>
        /// <param name="pass">レジストリバス</param>
        /// <param name="name">レジストリ名</param>
        /// <returns>Bytes変換された値</returns>
        private byte[] ReadNormalRegistry(string pass, string name)
        {
            byte[] ret = null;
            try
            {
                // Reads under HKEY_LOCAL_MACHINE. A missing key gives null. A missing value makes
                // GetValue return null, so ToString throws, and the empty catch turns that into a
                // null result.
                RegistryKey openKey = Registry.LocalMachine.OpenSubKey(pass);
                if (openKey != null)
                {
                    string str = openKey.GetValue(name).ToString();

                    if (!String.IsNullOrEmpty(str))
                    {
                        // UTF-16 uses two bytes per character, so a 10-character value gives 20
                        // bytes.
                        ret = Encoding.Unicode.GetBytes(str);
                    }
                    else
                    {
                        APLogLib.APLog.Print("TRACE", APLogLib.APLog.LogLevel.Debug, "ReadNormalRegistry() 値なし(通常)");
                    }
                }

            }
            catch
            {

            }
            return ret;
        }

        /// <summary>
        /// レジストリから値を取得する（RegHideレジストリ用）
        /// </summary>
        /// <param name="pass">レジストリバス</param>
        /// <param name="name">レジストリ名</param>
        /// <returns>Bytes変換された値</returns>
        private byte[] ReadRegHideRegistry(string pass, string name)
        {
            byte[] ret = null;

            // Removes every SOFTWARE\ and Wow6432Node\ segment before RegHideOpen, so
            // "SOFTWARE\Wow6432Node\X\Y" and "SOFTWARE\X\Y" both become "X\Y".
            pass = pass.Replace(@"SOFTWARE\", "");
            pass = pass.Replace(@"Wow6432Node\", "");

            //レジストリのハンドル
            IntPtr h = IntPtr.Zero;
            //ハンドルの取得
            h = RegHideOpen(pass);
            //対象となるレジストリが存在する場合はハンドルが帰ってくる
            if (h != IntPtr.Zero)
            {
                APLogLib.APLog.Print("TRACE", APLogLib.APLog.LogLevel.Debug, "ReadRegHideRegistry()");
                // The value is read into a 128-character buffer; an empty result, like a missing
                // key, returns null.
                StringBuilder stringBuilder = new StringBuilder(128);
                RegHideQuery(h, name, stringBuilder);

                string str = stringBuilder.ToString();

                if (!String.IsNullOrEmpty(str))
                {
                    ret = Encoding.Unicode.GetBytes(str);
                }
            }

            return ret;
        }

        /// <summary>
        /// 暗号化されたByteData取得
        /// </summary>
        /// <param name="readData">暗号化されたByteData変換前</param>
        /// <param name="tag">戻りタグ</param>
        /// <param name="data">戻り変換後データ</param>
        /// <param name="index"></param>
        /// <returns></returns>
        private int GetBytesData(byte[] readData, out int tag, out List<byte> data, int index = 0)
        {
            // Reads one entry at index: a tag byte, then a length byte. A length above 0x80 means
            // its low part counts the length bytes that follow. Example: bytes 0x60, 0x82, 0x2C,
            // 0x01 give tag 0x60 and length 300. Past the end of the data it returns tag 0, empty
            // data and index unchanged.
            if (index < readData.Length)
            {
                tag = readData[index];
                index++;
                int cnt = readData[index];

                // Up to four length bytes fill cntBytes. BitConverter.ToInt32 reads them in
                // machine byte order, matching SetByteLength, which produced them with
                // BitConverter.GetBytes.
                if (cnt > 0x80)
                {
                    byte[] cntBytes = new byte[4] { 0x00, 0x00, 0x00, 0x00 };
                    byte byteNum = (byte)(cnt - 0x80);
                    for (byte i = 0; i < byteNum; i++)
                    {
                        index++;
                        cntBytes[i] = readData[index];
                    }
                    cnt = BitConverter.ToInt32(cntBytes, 0);
                }
                data = new List<byte>();
                // The data bytes follow the length; with length 0 nothing is read and index stays
                // on the length byte.
                for (int i = 0; i < cnt; i++)
                {
                    index++;
                    data.Add(readData[index]);
                }
            }
            else
            {
                tag = 0x00;
                data = new List<byte>();
            }

            return index;
        }

        /// <summary>
        /// バイト数取得
        /// </summary>
        /// <param name="bytes">情報</param>
        /// <param name="byteList">情報Listの追加先</param>
        private void SetByteLength(byte[] bytes, ref List<byte> byteList)
        {
            // Writes a length in the form GetBytesData reads. Lengths up to 0x7F take one byte;
            // longer ones take 0x80 plus the count of significant bytes, then those bytes.
            // Example: 200 gives 0x81, 0xC8, and 300 gives 0x82, 0x2C, 0x01.
            byte[] byteSize = BitConverter.GetBytes(bytes.Length);

            int usedLength = byteSize.Length;
            // Drops trailing zero bytes of the four-byte integer but keeps at least one, so length
            // 0 is written as a single 0x00.
            while (usedLength > 1 && byteSize[usedLength - 1] == 0x00)
            {
                usedLength--;
            }

            List<byte> tmpList = new List<byte>();
            for (int i = 0; i < usedLength; i++)
            {
                tmpList.Add(byteSize[i]);
            }

            // The prefix appears only above 0x7F, so a single length byte is always between 0x00
            // and 0x7F and is never read as a prefix.
            if (bytes.Length > 0x7F)
            {
                byte lenTag = (byte)(0x80 + tmpList.Count);
                byteList.Add(lenTag);
            }
            foreach (byte b in tmpList)
            {
                byteList.Add(b);
            }
        }
        #endregion



        /// <summary>
        /// Reads a string value through RegistryFolder.Instance; the catch rethrows, so any
        /// exception reaches the caller unchanged.
        /// </summary>
        private string GetStringRegistry(string keyName, string valueName)
        {
            var value = string.Empty;
            try
            {
                value = RegistryFolder.Instance.GetKey(keyName).GetStringValue(valueName);
            }
            catch (Exception)
            {
                throw;
            }
            return value;
        }
    }
}
