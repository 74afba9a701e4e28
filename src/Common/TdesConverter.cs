/*
 * Encrypts strings with Triple DES into lowercase hex text and decrypts that text back, deriving
 * both the key and the IV from one caller-supplied string. Encode turns the UTF-16 bytes of the
 * text into cipher bytes and then into hex. Decode parses the hex pairs and reverses the cipher,
 * so the same key string must be used for both.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Globalization;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// triple-des暗号化/復号化クラス
    /// </summary>
    public sealed class TdesConverter
    {
        //（non-public static）
        private TdesConverter()
        {
        }

        /// <summary>
        /// プレーンテキストを暗号化する
        /// </summary>
        /// <param name="key">暗号化キー</param>
        /// <param name="plaintext">プレーンテキスト</param>
        public static string Encode(string key, string plaintext)
        {

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (plaintext == null)
            {
                throw new ArgumentNullException("plaintext");
            }

            byte[] encrypt = Encrypt(plaintext, key);

            StringBuilder encryptedText = new StringBuilder();
            // Each byte becomes two lowercase hex digits, so the output is twice the cipher
            // length; for example bytes 0x0A, 0xFF give 0aff.
            for (int i = 0; i < encrypt.Length; i++)
            {
                // 2桁の16進数に変換
                encryptedText.Append(string.Format(null, "{0:x2}", Convert.ToInt16(encrypt[i])));
            }

            return encryptedText.ToString();
        }

        /// <summary>
        /// 暗号文を復号化する
        /// </summary>
        /// <param name="key">復号化キー</param>
        /// <param name="encryptedText">暗号文</param>
        public static string Decode(string key, string encryptedText)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (encryptedText == null)
            {
                throw new ArgumentNullException("encryptedText");
            }
            
            // Odd-length input drops its last character, and a pair that is not hex makes
            // byte.Parse throw.
            byte[] decrypt = new byte[encryptedText.Length / 2];

            int destIndex = 0;

            for (int i = 0; i < decrypt.Length; i++)
            {
                string buf = encryptedText.Substring(destIndex, 2);
                destIndex += 2;
                decrypt[i] = byte.Parse(buf, NumberStyles.HexNumber, null);
            }

            return Decrypt(decrypt, key);
        }

        private static byte[] Encrypt(string plaintext, string key)
        {
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            // The provider's default sizes set the lengths: 24 key bytes and 8 IV bytes, both
            // derived from the same string.
            tdes.Key = GenerateKey(key, tdes.Key.Length);
            tdes.IV = GenerateKey(key, tdes.IV.Length);
            // The text is encoded as UTF-16 (Encoding.Unicode), and Decrypt decodes it the same
            // way.
            byte[] plain = Encoding.Unicode.GetBytes(plaintext);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, tdes.CreateEncryptor(tdes.Key, tdes.IV), CryptoStreamMode.Write);
            cryptoStream.Write(plain, 0, plain.Length);
            // Closing the CryptoStream flushes the final padded block into memoryStream; reading
            // before Close would miss it.
            cryptoStream.Close();
            byte[] result = memoryStream.ToArray();
            memoryStream.Close();

            return result;
        }

        private static string Decrypt(byte[] cryptData, string key)
        {
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = GenerateKey(key, tdes.Key.Length);
            tdes.IV = GenerateKey(key, tdes.IV.Length);

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, tdes.CreateDecryptor(tdes.Key, tdes.IV), CryptoStreamMode.Write);
            cryptoStream.Write(cryptData, 0, cryptData.Length);
            // Close also checks the padding, so a wrong key or damaged cipher text usually throws
            // CryptographicException here.
            cryptoStream.Close();
            byte[] result = memoryStream.ToArray();
            memoryStream.Close();
            return Encoding.Unicode.GetString(result);
        }

        /// <summary>
        /// キー生成
        /// </summary>
        /// <param name="keyString">キー源文字列</param>
        /// <param name="len">キー長</param>
        /// <returns>キー</returns>
        private static byte[] GenerateKey(string keyString, int len)
        {
            byte[] result = new byte[len];

            for (int i = 0; i < len; i++)
            {
                // Byte i is the key character at position i modulo the key length, plus i,
                // truncated to 8 bits; for key ab and len 3 this gives 97, 99, 99. The key must be
                // non-empty, since positions are taken modulo its length.
                result[i] = (byte)(keyString[i % keyString.Length] + i);
            }

            return result;
        }
    }
}
