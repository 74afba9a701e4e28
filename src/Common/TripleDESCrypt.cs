/*
 * Encrypts text with Triple DES in CBC mode with PKCS7 padding and returns the cipher bytes
 * URL-encoded; decrypts raw cipher bytes back to UTF-8 text. The key is recomputed on every access
 * by hashing a fixed text plus the current year and month with SHA-256. Decode therefore recovers
 * text only when run in the same month as Encode. The two private hex helpers convert between byte
 * arrays and lowercase hex strings.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Web;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// TripleDESアルゴリズムの共通暗号化/復号化クラス
    /// </summary>
    public sealed class TripleDESCrypt
    {
        private TripleDESCrypt()
        { }

        /// <summary>暗号化キー</summary>
        public static byte[] ENCRYPT_KEY
        {
            get
            {
                // The yyyyMM suffix uses local time, so the derived key changes at each local
                // month boundary.
                byte[] bKEY = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER" + System.DateTime.Now.ToString("yyyyMM"));

                // 正規のDESのキー長は56BIT
                // bKeyは24BYTEということはキー長は192BIT
                byte[] result = new byte[24];

                SHA256Managed sha = new SHA256Managed();
                // SHA-256 yields 32 bytes; the first 24 become the 192-bit key.
                byte[] bIV = sha.ComputeHash(bKEY);

                for (int idx = 0; idx < 24; idx++)
                {
                    result[idx] = bIV[idx];
                }

                return result;
            }
        }

        /// <summary>暗号化IVキー</summary>
        /// <remarks>必ず8byte</remarks>
        public static byte[] ENCRYPT_IV
        {
            get
            {
                // Eight ASCII bytes, matching the 64-bit Triple DES block that the IV must fill.
                return System.Text.Encoding.ASCII.GetBytes("12345678");
            }
        }

        /// <summary>
        /// 暗号化処理
        /// </summary>
        /// <param name="plaintext">変換対象文字</param>
        /// <returns>暗号化文字</returns>
        public static string Encode(string plaintext)
        {
            // Null and empty input both return an empty string without encrypting.
            if (String.IsNullOrEmpty(plaintext))
            {
                return "";
            }

            // 暗号化したい文字をbyte配列に格納
            byte[] clearData = System.Text.Encoding.UTF8.GetBytes(plaintext);

            // 3DESオブジェクトを作る
            System.Security.Cryptography.TripleDESCryptoServiceProvider des =
                new TripleDESCryptoServiceProvider();

            // キーのブロック長
            des.BlockSize = 64;

            //キーの長さ
            des.KeySize = 192;

            //暗号モード
            des.Mode = CipherMode.CBC;

            //パディング形式
            des.Padding = PaddingMode.PKCS7;

            // 暗号化されたデータを書き込む為のメモリーストリームを作る
            System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream();

            //暗号化のストリーム作る
            System.Security.Cryptography.CryptoStream csEncrypt =
                new System.Security.Cryptography.CryptoStream(msEncrypt,
                des.CreateEncryptor(ENCRYPT_KEY, ENCRYPT_IV),
                System.Security.Cryptography.CryptoStreamMode.Write);

            // 暗号したいデータをストリーム暗号化
            csEncrypt.Write(clearData, 0, clearData.Length);

            // Close flushes the final padded block; calling ToArray before it would miss that
            // block.
            csEncrypt.Close();

            //byte配列　暗号化されたデータを取り出す
            byte[] encryptData = msEncrypt.ToArray();
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            string s = enc.GetString(encryptData);
            msEncrypt.Close();

            //URL用にエンコードする
            string extStr = HttpUtility.UrlEncode(encryptData);
            // UrlEncode works on the raw cipher bytes, so bytes outside the URL-safe set become
            // percent escapes; this text must be turned back into bytes before it is passed to
            // Decode.
            return extStr;
        }



        /// <summary>
        /// 復号化処理
        /// </summary>
        /// <param name="cryptData">変換対象データ</param>
        /// <returns>復号化文字</returns>
        public static string Decode(Byte[] cryptData)
        {

            // Decode takes raw cipher bytes, not the encoded string Encode returns; null or empty
            // input gives an empty string.
            if (cryptData == null || cryptData.Length == 0)
            {
                return "";
            }

            // 3DESオブジェクトを作る
            System.Security.Cryptography.TripleDESCryptoServiceProvider des = 
                new System.Security.Cryptography.TripleDESCryptoServiceProvider();

            // 復号化されたデータを書き込む為のメモリーストリームを作る
            System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream();

            // 復号化のストリーム作る
            System.Security.Cryptography.CryptoStream csDecrypt =
                new System.Security.Cryptography.CryptoStream(msDecrypt,
                    des.CreateDecryptor(ENCRYPT_KEY, ENCRYPT_IV),
                    System.Security.Cryptography.CryptoStreamMode.Write);

            //キーのブロック長
            des.BlockSize = 64;

            //キーの長さ
            des.KeySize = 192;

            //暗号モード
            des.Mode = CipherMode.CBC;
            //パディング形式
            des.Padding = PaddingMode.PKCS7;

            //復号化したいデータをストリームに書き込む
            csDecrypt.Write(cryptData, 0, cryptData.Length);

            // Close decrypts and removes the padding; a key from another month or damaged data
            // typically throws CryptographicException here.
            csDecrypt.Close();

            //byte配列　復号化されたデータを取り出す
            byte[] decryptData = msDecrypt.ToArray();
            msDecrypt.Close();

            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            // The plain bytes are decoded as UTF-8, the encoding Encode used.
            return enc.GetString(decryptData);

        }

        private static string ArrayToHexString(byte[] aryQuery)
        {
            if (aryQuery == null || aryQuery.Length == 0)
            {
                return "";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Two lowercase hex digits per byte, so bytes 0x0A and 0xFF give 0aff.
            for (int i = 0; i < aryQuery.Length; ++i)
            {
                sb.Append(String.Format("{0:x2}", aryQuery[i]));
            }
            return sb.ToString();

        }

        private static byte[] HexStringToArray(string sCryptData)
        {
            if (String.IsNullOrEmpty(sCryptData))
            {
                // Null or empty text yields an empty array.
                return new byte[] { };
            }


            //16進数文字列を変換してbyte配列で帰す
            byte[] bCryptData = new byte[sCryptData.Length / 2];
            // Reads characters in pairs, so 0aff gives 0x0A, 0xFF; an odd trailing character is
            // ignored, and a pair that is not hex makes byte.Parse throw.
            for (int i = 0; i < bCryptData.Length; i++)
            {
                string hexByte = sCryptData.Substring(i * 2, 2);
                bCryptData[i] = byte.Parse(hexByte, System.Globalization.NumberStyles.HexNumber);
            }
            return bCryptData;
        }
    }
}
