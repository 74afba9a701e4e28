/*
 * Declares the data carriers and constant sets used by the licence key checks. These are two
 * classes for main and option key entries, a struct for installation details, and enums and
 * constants for categories, check results and model codes. Both entry types are classes without an
 * Equals override, so List.Contains on them compares references.
 */
using System;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// 本体ライセンスキー情報
    /// </summary>
    public class RegistKeyInfoMain
    {
        /// <summary>登録キー</summary>
        public string RegistKey;
        /// <summary>登録番号</summary>
        public string RegistrationNo;
        /// <summary>製品型式</summary>
        public string ProductNo;
        /// <summary>カテゴリ</summary>
        public int Category;
        /// <summary>ソフトカテゴリ</summary>
        public int SoftCategory;
        /// <summary>仕向地</summary>
        public int Destinations;
        /// <summary>登録区分(0:未登録 1:登録済)</summary>
        public int RegistrationExistence;
        /// <summary>登録日</summary>
        public DateTime RegistrationDate;
    }

    /// <summary>
    /// オプションライセンスキー情報
    /// </summary>
    public class RegistKeyInfoOption
    {
        /// <summary>登録キー</summary>
        public string RegistKey;
        /// <summary>登録番号</summary>
        public string RegistrationNo;
        /// <summary>製品型式</summary>
        public string ProductNo;
        /// <summary>カテゴリ</summary>
        public int Category;
        /// <summary>機能(LicenceKeyManage.OptionFunction の値)</summary>
        public int Function;
        /// <summary>登録区分(0:未登録 1:登録済)</summary>
        public int RegistrationExistence;
        /// <summary>登録日</summary>
        public DateTime RegistrationDate;
    }

    /// <summary>
    /// インストール情報
    /// </summary>
    public struct InstallationInfo
    {
        /// <summary>暗号化バージョン</summary>
        public string EncryptedVersion;
        /// <summary>製品カテゴリ</summary>
        public string ProductCategory;
        /// <summary>機種コード(16進4桁)</summary>
        public string ModelCode;
        /// <summary>仕向地コード</summary>
        public int DestinationsCode;
    }

    /// <summary>
    /// 登録キー組み合わせチェック結果
    /// </summary>
    public enum RegistKeyCheck
    {
        /// <summary>
        /// Explicit values keep each result's integer fixed even if members are reordered or added.
        /// </summary>
        Key_Ok = 0,
        Key_Combination_OVER = 1,
        Key_Combination_Count = 2,
        Key_Combination_VA = 3,
        Exception = 4,
        Key_Combination_GUID_NG_AS_VA = 5,
        Key_Combination_ALLView = 6,
        Key_Combination_VARemotePlay = 7,
    }

    /// <summary>
    /// ライセンスキーのカテゴリ
    /// </summary>
    public enum CATEGORY
    {
        /// <summary>
        /// Values start at 1, so a default 0 matches no category. ModelInfo below follows the same
        /// rule.
        /// </summary>
        AS_MAX = 1,
        AS_PRO = 2,
        AS_VA = 3,
        AS_VA2 = 4,
        AS_VA_SE = 5,
    }

    /// <summary>
    /// オプションの機能ID
    /// </summary>
    public static class FUNCTION_ID
    {
        /// <summary>強制登録されるキーなしのエントリ(どの機能も許可しない値)</summary>
        public const int GUID = (int)OptionFunc.MultiChannelPlayBack;
        /// <summary>ASE204</summary>
        public const int VA_END = 4;
    }

    /// <summary>
    /// 登録区分
    /// </summary>
    public enum REGISTRATIONEXISTENCE
    {
        NOTREGISTERED = 0,
    }

    /// <summary>
    /// ライセンス状態
    /// </summary>
    public enum LicenceStatus
    {
        Normal = 1,
    }

    /// <summary>
    /// 機種情報(カテゴリ)
    /// </summary>
    public enum ModelInfo
    {
        Demo = 1,
        Native = 2,
    }

    /// <summary>
    /// オプション機能(キーなしで強制登録される機能)
    /// </summary>
    public enum OptionFunc
    {
        /// <summary>
        /// FUNCTION_ID.GUID is derived from this member, so it equals -1.
        /// </summary>
        MultiChannelPlayBack = -1,
    }

    /// <summary>
    /// 日本向けソフトのモデルコード
    /// </summary>
    public enum SoftModelCode
    {
        /// <summary>
        /// The model codes are written in hex to match four-digit hex model strings. For example,
        /// ASM300_JP is 0x1002, or 4098, which is what "1002" parses to with
        /// NumberStyles.HexNumber.
        /// </summary>
        ASM300_JP = 0x1002,
        ASM30_JP = 0x2002,
        ASE202_JP = 0x0311,
        ASE204_JP = 0x0331,
    }
}
