/*
 * Copies plain strings into SecureString instances and back, turning any failure into an empty
 * result instead of an exception.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// 暗号文　セキュア文字(SecureString)の変換クラス
    /// </summary>
    public sealed class SecureStringConverter
    {
        private SecureStringConverter()
        {
        }

        /// <summary>
        /// プレーンテキストを暗号化する
        /// </summary>
        /// <param name="plainText">プレーンテキスト</param>
        public static SecureString Encode(string plainText)
        {
            // A null plainText throws inside the loop, so the catch returns an empty SecureString.
            try
            {
                SecureString encryptedText = new SecureString();
                foreach (char code in plainText)
                {
                    encryptedText.AppendChar(code);
                }
                return encryptedText;
            }
            catch
            {
                return new SecureString();
            }
        }

        /// <summary>
        /// セキュア文字(SecureString)をプレーンテキストに変換する
        /// </summary>
        /// <param name="encryptedText">SecureString文字列</param>
        public static string Decode(SecureString encryptedText)
        {
            IntPtr pData = IntPtr.Zero;

            try
            {
                // The buffer is sized from Length, and exactly that many UTF-16 chars are copied
                // out of the unmanaged copy made by SecureStringToCoTaskMemUnicode.
                char[] chars = new char[encryptedText.Length];
                pData = Marshal.SecureStringToCoTaskMemUnicode(encryptedText);
                Marshal.Copy(pData, chars, 0, chars.Length);
                return new string(chars);
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                // The unmanaged copy is zeroed and freed even when the copy fails; pData stays
                // Zero if marshalling never happened, as with null input.
                if (pData != IntPtr.Zero)
                {
                    Marshal.ZeroFreeCoTaskMemUnicode(pData);
                }
            }
        }
    }
}
