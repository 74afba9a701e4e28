/*
 * Decides per host whether a camera request goes out encrypted, rewrites request URIs to match,
 * and turns response bytes into text. The decision rests on a host table in shared memory under
 * MMF_NAME, guarded by the named mutex MUTEX_NAME. IsEnCrypt looks a host up there, and UidCtl
 * adds a host through AddUidAndAs60Err when a binary-mode response reports "98". GetUri must run
 * before DecodResponse on the same instance, because it sets the _currentEncrypt flag that
 * DecodResponse reads. The CryptMode string picks the path: modes "0" and "2" never encrypt, and
 * in mode "3" DecodResponse returns text only for bodies with a fixed seven-byte prefix.
 */
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// HsSecurityクラス
    /// </summary>
    public class HsSecurity : IDisposable
    {
        #region 変数・定数

        /// <summary>AuthorityErr判定文字列</summary>
        private const string ASPECIAL = "?ASPECIAL=";

        /// <summary>AuthorityErr判定文字列</summary>
        private const string AS60_ERR = "AS60_ERR=";

        /// <summary>AuthorityErr99発生時</summary>
        public const string AS60_ERR_99 = "\"99\"";

        /// <summary>AuthorityErr98発生時</summary>
        private const string AS60_ERR_98 = "\"98\"";

        /// <summary>HsMode On</summary>
        public const string HSMOD_ON = "1";

        /// <summary>HsMode Off</summary>
        private const string HSMOD_OFF = "0";

        /// <summary>HSModeのDictionaryキー名</summary>
        public const string HSMOD = "HSMode";

        /// <summary>バイナリ受信処理</summary>
        private const string CRYPT_MODE_START = "0";

        /// <summary>login / Setup>User Auth Stup / DDNS Adminの暗号化なし処理</summary>
        private const string CRYPT_MODE_LOGIN = "1";

        /// <summary>status.cgiの暗号化なし処理</summary>
        private const string CRYPT_MODE_STATUS = "2";

        /// <summary> HTTP ダウンロード通信時の暗号化なし処理</summary>
        public const string CRYPT_MODE_HTTP_DL = "3";

        /// <summary> MMF名 </summary>
        public const SharedMemoryName MMF_NAME = SharedMemoryName.AXA;

        /// <summary> Mutex名 </summary>
        public const string MUTEX_NAME = "MUTEXD9A0C118099C4586B891F1359C3699C1";

        /// <summary> 現在の暗号化ありかどうか </summary>
        private bool _currentEncrypt;

        /// <summary> SharedMemoryManagerインスタンス </summary>
        private SharedMemoryManager _sharedMemoryManager;
        #endregion

        #region プロパティ

        /// <summary>
        /// AS60_ERR(FW_GetInit_Data用)
        /// 99：認証エラー（FW_GetInit_Data用）
        /// 98：暗号化対応カメラで暗号化使用あり（FW_GetInit_Data用）
        /// </summary>
        public string AS60ERR
        {
            // Starts as AS60_ERR_99 and is switched to AS60_ERR_98 only by UidCtl. HttpConnection
            // reads it after each response and seeds the next instance with it.
            get { return _as60err; }
            set { _as60err = value; }
        }

        /// <summary> 暗号化モード(0=binary,1=login,2=status) </summary>
        public string CryptMode
        {
            // Compared against the CRYPT_MODE_* strings. The default empty string matches none of
            // them, so IsEnCrypt goes on to the shared-memory lookup and DecodResponse skips the
            // download-mode branch.
            get { return _cryptMode; }
            set { _cryptMode = value; }
        }
        #endregion

        #region 変数
        /// <summary> AS60　ERR</summary>
        private string _as60err = AS60_ERR_99;

        /// <summary> 暗号化モード(0=binary,1=login,2=status) </summary>
        private string _cryptMode = "";
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 共有メモリなどのコントロール
        /// </summary>
        public HsSecurity()
        {
            // Creates a SharedMemoryManager for MMF_NAME with a capacity argument of 1024 * 1000 =
            // 1,024,000, read/write access, delayed page allocation and an inheritable handle.
            // This instance owns it and releases it in Dispose.
            _sharedMemoryManager = new SharedMemoryManager(MMF_NAME, 1024 * 1000, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.DelayAllocatePages, null, System.IO.HandleInheritability.Inheritable);
            // Calls the same static ClearMemoryMapHashtable that InitializeUidAndAs60Err uses, on
            // every construction. HttpConnection.Send builds a new instance for each call.
            SharedMemoryManager.ClearMemoryMapHashtable(MMF_NAME);
        }

        /// <summary>
        /// 共有メモリの内容をクリアする。
        /// </summary>
        public void InitializeUidAndAs60Err()
        {
            try
            {
                SharedMemoryManager.ClearMemoryMapHashtable(MMF_NAME);
            }
            catch (System.Exception ex)
            {
                // The exception is logged and rethrown unchanged, so callers still see the
                // original failure.
                APLog.Print("HsSecurity", APLog.LogLevel.Debug, "InitializeUidAndAs60Err 例外: " + ex.Message);
                throw;
            }
        }

        #endregion

        #region メソッド
        /// <summary>
        /// RequestURIに各認証等の文字列を付加する。
        /// </summary>
        /// <param name="strUri">URI文字列</param>
        /// <returns>生成したURI</returns>
        public Uri GetUri(string strUri)
        {
            // Reset on every call, so a previous request's encryption does not decide how
            // DecodResponse treats the next response.
            _currentEncrypt = false;

            //！これを生成してから、IsEncrypt（暗号化対象判定）
            Uri nowUri = new Uri(strUri);

            // Encrypts when the host is in the shared table. In login mode it also encrypts once a
            // "98" error has been recorded for this instance, even if the host lookup returns
            // false.
            if (this.IsEnCrypt(nowUri.Host) || (_cryptMode == CRYPT_MODE_LOGIN && AS60_ERR_98 == _as60err))
            {
                // Query keeps its leading '?', which is stripped so that only the key=value part
                // is encoded.
                string param = nowUri.Query.TrimStart('?');
                param = TripleDESCrypt.Encode(param);

                //URI加工、URI文字列をPasingしたら元に戻まるので、新規に生成する。
                nowUri = new Uri(nowUri.Scheme + "://" + nowUri.Host + ":" + nowUri.Port.ToString() + nowUri.AbsolutePath + nowUri.Fragment + ASPECIAL + param);

                // Read by DecodResponse to decide whether the matching response must be decrypted.
                _currentEncrypt = true;


                APLog.Print("HsSecurity", APLog.LogLevel.Debug, "GetUri 暗号化有");
            }

            // When neither condition holds, the parsed original URI is returned, so the result can
            // always be used as the request target.
            return nowUri;
        }

        /// <summary>
        /// RequestURIに各認証等の文字列を付加する。
        /// </summary>
        /// <param name="strUri">URI文字列</param>
        /// <returns>生成したURI</returns>
        public string GetParamUri(string strUri)
        {
            Uri nowUri = new Uri(strUri);

            // Unlike GetUri, this checks only the shared table, ignores the login/98 rule and
            // leaves _currentEncrypt untouched.
            if (this.IsEnCrypt(nowUri.Host))
            {
                string param = nowUri.Query.TrimStart('?');
                // An empty query stays as is, and the caller's original string is returned rather
                // than a rebuilt one.
                if (!string.IsNullOrEmpty(param))
                {
                    param = TripleDESCrypt.Encode(param);

                    return nowUri.Scheme + "://" + nowUri.Host + ":" + nowUri.Port + nowUri.AbsolutePath + nowUri.Fragment + ASPECIAL + param;
                }
            }

            return strUri;
        }


        /// <summary>
        ///  レスポンスデータを復号する。
        /// </summary>
        /// <param name="aryResBody">受信データ</param>
        /// <param name="host">ホスト名</param>
        /// <param name="codePage">コードページ</param>
        /// <returns></returns>
        public string DecodResponse(byte[] aryResBody, string host, Encoding codePage)
        {

            // Null and empty bodies give an empty string before any mode or host check runs.
            if (aryResBody == null || aryResBody.Length == 0)
            {
                return "";
            }

            // In HTTP download mode, only a body that starts with a fixed seven-byte prefix is
            // decoded to text. Any other body, including one shorter than seven bytes, yields an
            // empty string and stays only in the caller's byte array.
            if (CRYPT_MODE_HTTP_DL == _cryptMode)
            {
                if (aryResBody.Length >= 7 &&
                    aryResBody[0] == 0x45 &&
                    aryResBody[1] == 0x72 &&
                    aryResBody[2] == 0x72 &&
                    aryResBody[3] == 0x6F &&
                    aryResBody[4] == 0x72 &&
                    aryResBody[5] == 0x4E &&
                    aryResBody[6] == 0x6F)
                {
                    return codePage.GetString(aryResBody, 0, aryResBody.Length);
                }
                else
                {
                    return "";
                }
            }

            // Offset of the first byte to decode: 0, or 3 after a UTF-8 byte order mark.
            int start = 0;
            //UTF8のBOMありは3バイトスキップ
            if (aryResBody.Length >= 3 &&
                aryResBody[0] == 0xEF &&
                aryResBody[1] == 0xBB &&
                aryResBody[2] == 0xBF)
            {
                // A body that is only the mark has nothing left to decode. For example, length 3
                // returns "" while length 5 decodes bytes 3 and 4.
                if (aryResBody.Length == 3)
                {
                    return "";
                }

                start = 3;
            }

            // The host table is read again here, not only in GetUri. Hosts outside it are decoded
            // as plain text in codePage.
            if (!this.IsEnCrypt(host))
            {
                return codePage.GetString(aryResBody, start, aryResBody.Length - start);
            }

            // Only a request that GetUri actually encrypted on this instance has its response
            // decrypted. A host that entered the table after the request went out still gets a
            // plain decode.
            if (_currentEncrypt)
            {
                APLog.Print("HsSecurity", APLog.LogLevel.Debug, "DecodResponse 復号化有");
                // The decryptor takes the raw byte array, and codePage is not used on this path.
                return TripleDESCrypt.Decode(aryResBody);
            }
            else
            {
                return codePage.GetString(aryResBody, start, aryResBody.Length - start);
            }
        }

        /// <summary>
        ///  認証エラー時の判定（FW_GetInit_Data用）
        /// </summary>
        /// <param name="prefix">URI</param>
        /// <param name="sResBody">受信文字列</param>
        public void UidCtl(Uri prefix, string sResBody)
        {
            // binary用の場合は認証エラー（98）の際にuidを追加
            if (_cryptMode == CRYPT_MODE_START)
            {

                //エラー判定
                int idx = sResBody.IndexOf(AS60_ERR);
                // No AS60_ERR= marker in the text means there is nothing to record.
                if (0 > idx)
                {
                    return;
                }

                //文字列抽出
                string[] aryErr = sResBody.Substring(idx).Split('=');
                if (aryErr.Length < 2)
                {
                    return;
                }
                // Example: a body ending in AS60_ERR= "98" plus a newline splits into AS60_ERR and
                // "98" plus the newline. Trimming leaves "98" with its quotes, which matches
                // AS60_ERR_98; any other value leaves _as60err unchanged.
                if (aryErr[1].Trim().StartsWith(AS60_ERR_98))
                {
                    _as60err = AS60_ERR_98;
                }

                // Only the 98 state goes to shared memory. Once set, it stays 98 on this instance,
                // so a later marker with any value also reaches AddUidAndAs60Err.
                if (AS60_ERR_98 != _as60err)
                {
                    return;
                }

                // Keyed by the host name, the same key that IsEnCrypt looks up.
                AddUidAndAs60Err(prefix.Host, _as60err);
            }
        }

        ///<summary>
        ///Password有効チェック
        ///</summary>
        ///<param name="sPassword">Passwoed</param>
        ///<returns>正常（true）/異常（false）</returns>
        public static bool IsPassword(string sPassword)
        {
            // Null or empty fails first, so the regex checks never receive null.
            if (string.IsNullOrEmpty(sPassword))
            {
                return false;
            }

            //文字数チェック8～32バイト
            if (8 > sPassword.Length || sPassword.Length > 32)
            {
                // Length is counted in UTF-16 characters, 8 to 32 inclusive. For example, 7 or 33
                // characters fail.
                return false;
            }

            //半角英字(Ａ～Ｚ，ａ～ｚ)と半角数字(０～９）が1文字以上使用されているかをﾁｪｯｸ
            var lower = Regex.IsMatch(sPassword, "[a-z]");
            var upper = Regex.IsMatch(sPassword, "[A-Z]");
            var digits = Regex.IsMatch(sPassword, "[0-9]");
            // Any character outside ASCII letters and digits fails the check, including symbols,
            // spaces and full-width letters or digits.
            var nonAlnum = Regex.IsMatch(sPassword, "[^A-Za-z0-9]");
            // Example: "Abcdefg1" passes. "abcdefg1" lacks an upper-case letter and "Abcdef1!"
            // contains '!', so both fail.
            if (lower && upper && digits && !nonAlnum)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// UIDとAS60_ERRを共有メモリに追加する。
        /// </summary>
        ///<param name="host">HOST名</param>
        ///<param name="as60err">AS60_ERR文字列</param>
        private void AddUidAndAs60Err(string host, string as60err)
        {
            Mutex mutex = null;
            try
            {
                // The mutex is only opened here, never created. If none exists under MUTEX_NAME,
                // the entry is written without holding any lock.
                if (Mutex.TryOpenExisting(MUTEX_NAME, out mutex))
                {
                    mutex.WaitOne();
                }
                SharedMemoryManager.AddMemoryMapHashtable(MMF_NAME, host, as60err);
                return;
            }
            catch (System.Exception ex)
            {
                // Logged and rethrown, so UidCtl and its caller see the failure.
                APLog.Print("HsSecurity", APLog.LogLevel.Debug, "AddUidAndAs60Err 例外: " + ex.Message);
                throw;
            }
            finally
            {
                if (mutex != null)
                {
                    // Release and close run in finally, so the lock is given up on both the normal
                    // and the exception path.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
            }
        }

        /// <summary>
        /// 暗号化通信の対象かどうか判定する
        /// </summary>
        /// <param name="host">host</param>
        /// <returns>暗号化対象:true,暗号化非対象:false</returns>
        public bool IsEnCrypt(string host)
        {
            // Binary mode ("0") and status mode ("2") always send plain, before any shared-memory
            // access.
            if (CRYPT_MODE_START == _cryptMode)
            {
                return false;
            }
            if (CRYPT_MODE_STATUS == _cryptMode)
            {
                return false;
            }

            Mutex mutex = null;
            try
            {
                // Without an existing mutex the table is not read at all, and the host counts as
                // not encrypted.
                if (!Mutex.TryOpenExisting(MUTEX_NAME, out mutex))
                {
                    return false;
                }

                // Waits for the named mutex, which is system-wide, so the lookup does not overlap
                // a write by any code holding the same mutex.
                mutex.WaitOne();

                return SharedMemoryManager.MemoryMapHashtableContains(MMF_NAME, host);
            }
            catch (System.Exception ex)
            {
                // Logged and rethrown; GetUri, GetParamUri and DecodResponse pass it on to their
                // callers.
                APLog.Print("HsSecurity", APLog.LogLevel.Debug, "IsEnCrypt 例外: " + ex.Message);
                throw;
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// リソースの解放
        /// </summary>
        public void Dispose()
        {
            // Releases the shared-memory manager through the standard dispose pattern.
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Only the managed release is done, and only when called from Dispose(). Setting the field
        /// to null makes a second Dispose call do nothing.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( _sharedMemoryManager != null )
                {
                    _sharedMemoryManager.Dispose();
                    _sharedMemoryManager = null;
                }
            }
        }

    }
}
