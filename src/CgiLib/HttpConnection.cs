/*
 * Sends one CGI request string to a camera over HTTP or HTTPS, with optional proxy, Basic or
 * Digest credentials, retries and timeouts. It returns the status code, the decoded response text
 * and the raw body. Send validates its inputs and builds a new HsSecurity that may rewrite the URI
 * into encrypted form. It stores everything in instance fields, then runs AsyncSender on a
 * background thread that it joins at once, so the call stays blocking. AsyncSender writes results
 * and any final exception back into fields, which Send copies to its out parameters or rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.APLogLib;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// HttpConnectionクラス
    /// </summary>
    public class HttpConnection
    {
        #region 列挙型定義
        /// <summary>
        /// Selects which scheme name is registered with the credentials and which WWW-Authenticate
        /// challenge is expected in an error response.
        /// </summary>
        public enum AuthenticationType
        {
            Basic,
            /// <summary>
            /// Used by the constructors that take no authentication type.
            /// </summary>
            Digest,
        }
        #endregion

        #region メンバ変数定義
        private string _urlPrefix;
        /// <summary>
        /// Stays null when no proxy is requested or when WebProxy rejects the host and port. In the
        /// second case Send refuses to run.
        /// </summary>
        private IWebProxy _proxy;
        private string _hostName;
        private int _port;
        private string _userId;
        /// <summary>
        /// Handed to NetworkCredential as is; a null password is replaced by an empty SecureString
        /// on each attempt.
        /// </summary>
        private SecureString _password;
        /// <summary>
        /// Kept true even when the proxy could not be built, which is how Send detects that case.
        /// </summary>
        private bool _useProxy;
        private string _proxyHostName;
        private int _proxyPort;
        private AuthenticationType _authenticationType;
        /// <summary>
        /// Raw bytes of the last successful response, null after an error or in thread action mode.
        /// Only the Send overload with a httpBody out parameter hands it out.
        /// </summary>
        private byte[] _httpBody;
        private bool _ssl;
        /// <summary>
        /// Turns on the issuer checks in OnRemoteCertificateValidationCallback.
        /// </summary>
        private bool _cal;
        /// <summary>
        /// Key passed to TdesConverter to decode CERTIFICATE_ISSUER before issuers are compared.
        /// </summary>
        private SecureString _decKey;
        /// <summary>
        /// Copied into each new HsSecurity by Send. Empty selects none of the special modes.
        /// </summary>
        private string _cryptMode = "";
        /// <summary>
        /// Carried from one Send to the next, so a "98" seen by HsSecurity.UidCtl changes how later
        /// requests on this instance are built.
        /// </summary>
        private string _as60Err = HsSecurity.AS60_ERR_99;

        // <summary>
        // CA証明書発行者
        // </summary>
        private readonly SecureString CERTIFICATE_ISSUER = SecureStringConverter.Encode("05a899bf7ed05758000aed5d0f21eeb73ddb0213276402e9e54b9bc3c7dbb627b7ae5a68b4b47e9a05b82fb461dd140a946c0ccdc2f4f59f212cbba82fcc97b526b75cff0c02a74760be51a53b12096283b32683d62f189d91587447368bc259d2a0d13d8e8a27f158de3b3be014b9dff90209b2b8247823a8112393e4ea7d0f8673eb302575f2563231910759571233d247ab476fbfa38f760086beaa60057c8a34cdcb563f45e5659e321f3e35f6cc010b09b189cae7ee507fb0e0b2d28430ba85c2f0c3a26ac7c5546c2fa873b1fe63b0ad50d225a49fa6cf957f12ff2cbb");

        /// <summary>
        /// The fields from here on carry one Send call's inputs to AsyncSender and its results
        /// back. AsyncSender resets the result fields at the start of each run.
        /// </summary>
        private bool _authenticationErr;
        /// <summary>
        /// InternalServerError is what Send reports when no response status was obtained.
        /// </summary>
        private HttpStatusCode _statusCode = HttpStatusCode.InternalServerError;
        /// <summary>
        /// Stays empty unless a response was received and decoded.
        /// </summary>
        private string _cgiRetSentence = string.Empty;
        /// <summary>
        /// Set with _exception only when the last attempt throws; Send then rethrows after Join.
        /// </summary>
        private bool _isErr;
        private Exception _exception;
        private string _cgiSentence = string.Empty;
        /// <summary>
        /// Overwritten by each Send and passed to HttpWebRequest.Timeout.
        /// </summary>
        private int _timeout = 3000;
        /// <summary>
        /// Number of extra attempts after the first, so 0 means exactly one request.
        /// </summary>
        private int _retryFrequency;
        private int _retryWaitingTime = 1000;
        /// <summary>
        /// The possibly encrypted URI that is actually requested.
        /// </summary>
        private Uri _prefix;
        /// <summary>
        /// When true, the request is only started and its response is merely logged by callbacks.
        /// </summary>
        private bool _threadActionMode;
        private HsSecurity _security;
        /// <summary>
        /// The unencrypted URI; its host is used for decoding and for UidCtl.
        /// </summary>
        private Uri _orgUri;
        /// <summary>
        /// -1 leaves HttpWebRequest.ReadWriteTimeout at its default. Only the Send overload with
        /// readWriteTimeout sets it, and that overload resets it afterwards.
        /// </summary>
        private int _readWriteTimeout = -1;
        /// <summary>
        /// When true, an error response that carries a status ends the attempt loop without further
        /// retries.
        /// </summary>
        private bool _notRetryAtStatusNG = false;
        #endregion

        #region 公開プロパティ
        /// <summary>
        /// Null unless a proxy was requested and WebProxy accepted its host and port.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                return _proxy;
            }
        }

        public bool UseProxy
        {
            get 
            { 
                return _useProxy; 
            }      
        }

        public string HostName
        {
            get 
            { 
                return _hostName; 
            }      
        }

        public int Port
        {
            get
            {
                return _port;
            }
        }

        public string UserId
        {
            get
            {
                return _userId;
            }
        }

        public SecureString Password
        {
            get
            {
                return _password;
            }
        }

        public string ProxyHostName
        {
            get
            {
                return _proxyHostName;
            }
        }

        public int ProxyPort
        {
            get 
            { 
                return _proxyPort; 
            }
        }

        public AuthenticationType Authentication
        {
            get
            {
                return _authenticationType;
            }
        }

        /// <summary>
        /// Must be set before Send; each call copies it into its own HsSecurity.
        /// </summary>
        public string CryptMode
        {
            get 
            { return _cryptMode; }
            set 
            { _cryptMode = value; }
        }

        public bool SSL
        {
            get
            {
                return _ssl;
            }
        }

        public bool IsCAL
        {
            get
            {
                return _cal;
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 通信先のホスト名またはIPアドレス、ポート番号、HTTPヘッダのAuthentication方式を指定して、初期化を行います。
        /// </summary>
        /// <param name="hostName">接続先シーラブルカメラのホスト名またはIPアドレス</param>
        /// <param name="port">接続先シーラブルカメラのポート番号</param>
        /// <param name="authenticationType">HTTPヘッダのAuthenticationType</param>
        public HttpConnection(string hostName, int port, bool ssl, AuthenticationType authenticationType)
            : this(hostName, port, null, 0, false, null, null, ssl, authenticationType)
        {
        }

        /// <summary>
        /// 通信先のホスト名またはIPアドレス、ポート番号、プロクシサーバーのホスト名またはIPアドレス、プロクシサーバーのポート番号、プロクシサーバーを使用する／しないの指定、ユーザー名を指定して、初期化を行います。
        /// HTTPヘッダのAuthentication方式はデフォルトでDigest方式を使用します。
        /// </summary>
        /// <param name="hostName">接続先シーラブルカメラのホスト名またはIPアドレス</param>
        /// <param name="port">接続先シーラブルカメラのポート番号</param>
        /// <param name="proxyHostName">プロクシサーバーのホスト名またはIPアドレス</param>
        /// <param name="proxyPort">プロクシサーバーのポート番号</param>
        /// <param name="useProxy">プロクシサーバーを使用する:<c>True</c> プロクシサーバーを使用しない: <c>False</c></param>
        /// <param name="userID">認証用のユーザー名</param>
        public HttpConnection(string hostName, int port, string proxyHostName, int proxyPort, bool useProxy, string userID, bool ssl)
            : this(hostName, port, proxyHostName, proxyPort, useProxy, userID, null, ssl, AuthenticationType.Digest)
        {
        }

        /// <summary>
        /// 通信先のホスト名またはIPアドレス、ポート番号、プロクシサーバーのホスト名またはIPアドレス、プロクシサーバーのポート番号、プロクシサーバーを使用する／しないの指定を指定して、初期化を行います。
        /// HTTPヘッダのAuthentication方式はデフォルトでDigest方式を使用します。
        /// </summary>
        /// <param name="hostName">接続先シーラブルカメラのホスト名またはIPアドレス</param>
        /// <param name="port">接続先シーラブルカメラのポート番号</param>
        /// <param name="proxyHostName">プロクシサーバーのホスト名またはIPアドレス</param>
        /// <param name="proxyPort">プロクシサーバーのポート番号</param>
        /// <param name="useProxy">プロクシサーバーを使用する:<c>True</c> プロクシサーバーを使用しない: <c>False</c></param>
        public HttpConnection(string hostName, int port, string proxyHostName, int proxyPort, bool useProxy, bool ssl)
            : this(hostName, port, proxyHostName, proxyPort, useProxy, null, null, ssl, AuthenticationType.Digest)
        {
        }

        /// <summary>
        /// 通信先のホスト名またはIPアドレス、ポート番号、プロクシサーバーのホスト名またはIPアドレス、プロクシサーバーのポート番号、プロクシサーバーを使用する／しないの指定、ユーザー名、パスワード、HTTPヘッダのAuthentication方式を指定して、初期化を行います。
        /// </summary>
        /// <param name="hostName">接続先シーラブルカメラのホスト名またはIPアドレス</param>
        /// <param name="port">接続先シーラブルカメラのポート番号</param>
        /// <param name="proxyHostName">プロクシサーバーのホスト名またはIPアドレス</param>
        /// <param name="proxyPort">プロクシサーバーのポート番号</param>
        /// <param name="useProxy">プロクシサーバーを使用する:<c>True</c> プロクシサーバーを使用しない: <c>False</c></param>
        /// <param name="userID">認証用のユーザー名</param>
        /// <param name="password">認証用のパスワード</param>
        /// <param name="authenticationType"><c>HTTPヘッダのAuthentication方式</c></param>
        public HttpConnection(string hostName, int port, string proxyHostName, int proxyPort, bool useProxy, string userID, SecureString password, bool ssl, AuthenticationType authenticationType)
            : this(hostName, port, proxyHostName, proxyPort, useProxy, userID, password, ssl, false, null, authenticationType)
        {
        }
        
        /// <summary>
        /// 通信先のホスト名またはIPアドレス、ポート番号、プロクシサーバーのホスト名またはIPアドレス、プロクシサーバーのポート番号、プロクシサーバーを使用する／しないの指定、ユーザー名、パスワード、HTTPヘッダのAuthentication方式を指定して、初期化を行います。
        /// </summary>
        /// <param name="hostName">接続先シーラブルカメラのホスト名またはIPアドレス</param>
        /// <param name="port">接続先シーラブルカメラのポート番号</param>
        /// <param name="proxyHostName">プロクシサーバーのホスト名またはIPアドレス</param>
        /// <param name="proxyPort">プロクシサーバーのポート番号</param>
        /// <param name="useProxy">プロクシサーバーを使用する:<c>True</c> プロクシサーバーを使用しない: <c>False</c></param>
        /// <param name="userID">認証用のユーザー名</param>
        /// <param name="password">認証用のパスワード</param>
        /// <param name="authenticationType"><c>HTTPヘッダのAuthentication方式</c></param>
        public HttpConnection(string hostName, int port, string proxyHostName, int proxyPort, bool useProxy, string userID, SecureString password, bool ssl, bool cal, SecureString decKey, AuthenticationType authenticationType)
        {
            this._hostName = hostName;
            this._port = port;
            this._userId = userID;
            this._password = password;
            this._useProxy = useProxy;
            this._proxyHostName = proxyHostName;
            this._proxyPort = proxyPort;
            this._authenticationType = authenticationType;
            this._cal = cal;
            this._decKey = decKey;
            // WebProxy builds a URI from host and port and throws UriFormatException for an
            // unusable host. The exception is only logged and _proxy stays null, which Send later
            // reports as a "Bad proxy" WebException.
            try
            {
                if (_useProxy)
                {
                    _proxy = new WebProxy(proxyHostName, proxyPort);
                }
            }
            catch (UriFormatException exepUriFormat)
            {
                // URIの形式で無い場合、プロキシ設定を無したこととする
                APLog.Print("HttpConnection", APLog.LogLevel.Debug, "HttpConnection() ex=" + exepUriFormat.Message);
            }
            this._ssl = ssl;
            if (_ssl)
            {
                _urlPrefix = "https://" + _hostName + ":" + _port;
            }
            else
            {
                _urlPrefix = "http://" + _hostName + ":" + _port;
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// シーラブルカメラに対して、CGIを送信し、応答を受け取る送受信処理を行います。
        /// </summary>
        /// <param name="cgiSentence">送信するCGI文字列</param>
        /// <param name="timeout">タイムアウト時間（ms）</param>
        /// <param name="retryFrequency">リトライ回数（回）</param>
        /// <param name="retryWaitingTime">リトライ時の待ちウェイト時間（ms）</param>
        /// <param name="readWriteTimeout">シーラブルカメラから応答が返ってくるまでの待ちウェイト時間（ms）</param>
        /// <param name="statusCode">HttpのStatusCodeが格納される</param>
        /// <param name="cgiRetSentence">CGIの応答や不正な値、Http接続エラーの場合は、空文字が格納される</param>
        /// <param name="httpBody">応答されるﾊﾞｲﾅﾘﾃﾞｰﾀが格納される</param>
        /// <param name="authenticationErr">Authenticationの方式が一致しないときに<c>true</c>が格納される</param>
        public void Send( string cgiSentence, int timeout, int retryFrequency, int retryWaitingTime, int readWriteTimeout, out System.Net.HttpStatusCode statusCode, out string cgiRetSentence, out byte[] httpBody, out bool authenticationErr )
        {
            // Set only for this call. The finally restores -1, so later calls through the other
            // overloads keep the default read/write timeout even when this send throws.
            this._readWriteTimeout = readWriteTimeout;
            try
            {
                Send( cgiSentence, timeout, retryFrequency, retryWaitingTime, out statusCode, out cgiRetSentence, out authenticationErr );
                // Read from the field after the inner Send returns, so it holds this call's body,
                // or null after an error status.
                httpBody = this._httpBody;
            }
            finally
            {
                this._readWriteTimeout = -1;
            }
        }
        /// <summary>
        /// シーラブルカメラに対して、CGIを送信し、応答を受け取る送受信処理を行います。
        /// 送信したCGI文字列が不正な場合やタイムアウトの場合は<c>WebException</c>を返却し、
        /// Http通信自体が成功した場合は、HTTP StatusCodeの値にかかわらず正常終了として扱います。
        /// </summary>
        /// <param name="cgiSentence">送信するCGI文字列</param>
        /// <param name="timeout">タイムアウト時間（ms）</param>
        /// <param name="retryFrequency">リトライ回数（回）</param>
        /// <param name="retryWaitingTime">リトライ時の待ちウェイト時間（ms）</param>
        /// <param name="statusCode">HttpのStatusCodeが格納される</param>
        /// <param name="cgiRetSentence">CGIの応答や不正な値、Http接続エラーの場合は、空文字が格納される</param>
        /// <param name="authenticationErr">Authenticationの方式が一致しないときに<c>true</c>が格納される</param>
        public void Send( string cgiSentence, int timeout, int retryFrequency, int retryWaitingTime, out System.Net.HttpStatusCode statusCode, out string cgiRetSentence, out bool authenticationErr )
        {
            // Blocking send that retries on error status and does not use thread action mode.
            Send( cgiSentence, timeout, retryFrequency, retryWaitingTime,  false, out statusCode, out cgiRetSentence, false, out authenticationErr );
        }
        /// <summary>
        /// シーラブルカメラに対して、CGIを送信し、応答を受け取る送受信処理を行います。
        /// 送信したCGI文字列が不正な場合やタイムアウトの場合は<c>WebException</c>を返却し、
        /// Http通信自体が成功した場合は、HTTP StatusCodeの値にかかわらず正常終了として扱います。
        /// </summary>
        /// <param name="cgiSentence">送信するCGI文字列</param>
        /// <param name="timeout">タイムアウト時間（ms）</param>
        /// <param name="retryFrequency">リトライ回数（回）</param>
        /// <param name="retryWaitingTime">リトライ時の待ちウェイト時間（ms）</param>
        /// <param name="notRetryAtStatusNG">Http StatusCodeがOK以外の時、リトライを行わないことを示す<c>True</c>リトライを行うことを示す<c>False</c></param>
        /// <param name="statusCode">HttpのStatusCodeが格納される</param>
        /// <param name="cgiRetSentence">CGIの応答や不正な値、Http接続エラーの場合は、空文字が格納される</param>
        /// <param name="threadActionMode">スレッドでの送信設定が有効かどうか<c>True</c>有効、<c>False</c>無効</param>
        /// <param name="authenticationErr">Authenticationの方式が一致しないときに<c>true</c>が格納される</param>
        public void Send( string cgiSentence, int timeout, int retryFrequency, int retryWaitingTime, bool notRetryAtStatusNG, out System.Net.HttpStatusCode statusCode, out string cgiRetSentence, bool threadActionMode, out bool authenticationErr)
        {

            // Null or empty CGI strings are rejected before any network or shared-memory work.
            if (string.IsNullOrEmpty(cgiSentence))
            {
                throw new ArgumentNullException( "cgiSentence" );
            }

            // Only zero is rejected here; other values go straight to HttpWebRequest.Timeout.
            if (timeout == 0)
            {
                throw new ArgumentException("タイムアウト値に無効な値が含まれています。");
            }
            // 0 is allowed and means a single attempt.
            if (retryFrequency < 0)
            {
                throw new ArgumentException("リトライ回数に無効な値が含まれています。");
            }

            // A proxy was requested but could not be built in the constructor. It is reported as a
            // WebException with status Timeout, like the other failures of this method.
            if (_useProxy && _proxy == null)
            {
                throw new WebException("Bad proxy", WebExceptionStatus.Timeout);
            }

            // A fresh HsSecurity per call, seeded with this instance's crypt mode and last AS60
            // error value.
            HsSecurity hsSecurity = new HsSecurity();

            hsSecurity.CryptMode = CryptMode;
            hsSecurity.AS60ERR = this._as60Err;

            Uri dstUri = null;
            Uri orgUri = null;
            Uri prefix = null;
            try
            {
                // orgUri keeps the plain form for host lookups. dstUri may be the ASPECIAL form
                // from GetUri and is the URI actually requested.
                orgUri = new Uri(_urlPrefix + cgiSentence);
                dstUri = hsSecurity.GetUri(_urlPrefix + cgiSentence);
                prefix = dstUri;       
            }
            catch (Exception ex)
            {
                APLog.Print("HttpConnection", APLog.LogLevel.Debug, "Send() ex=" + ex.ToString());
                // Any parse or lookup failure becomes a WebException that names the unencrypted
                // URI.
                throw new WebException( "Bad URI:" + _urlPrefix + cgiSentence, WebExceptionStatus.Timeout);
            }

            this._retryFrequency = retryFrequency;
            this._prefix = prefix;
            this._cgiSentence = cgiSentence;
            this._timeout = timeout;
            this._threadActionMode = threadActionMode;
            this._security = hsSecurity;
            this._orgUri = orgUri;
            this._notRetryAtStatusNG = notRetryAtStatusNG;
            this._retryWaitingTime = retryWaitingTime;
            // The worker reads the fields set above. Join waits for it, so Send returns only after
            // all attempts end and the result fields are final.
            Thread asyncSender = new Thread(new ThreadStart(AsyncSender));
            asyncSender.IsBackground = true;
            APLog.Print("HttpConnection", APLog.LogLevel.Debug, "Send() Async Start");
            asyncSender.Start();
            asyncSender.Join();
            APLog.Print("HttpConnection", APLog.LogLevel.Debug, "Send() Async End");
            // Out parameters write straight to the caller's variables, so they hold these values
            // even when an exception follows.
            statusCode = this._statusCode;
            authenticationErr = this._authenticationErr;
            cgiRetSentence = this._cgiRetSentence;
            if (this._isErr)
            {
                // Failures other than WebException are wrapped in a WebException with status
                // Timeout and the original as inner exception. Callers therefore see a single
                // exception type.
                if (_exception.GetType() != typeof(WebException))
                {
                    APLog.Print("HttpConnection", APLog.LogLevel.Debug, "Send() ★NotWebException ex=" + _exception.ToString());
                    throw new WebException(_exception.Message, _exception, WebExceptionStatus.Timeout, null);
                }
                else
                {
                    APLog.Print("HttpConnection", APLog.LogLevel.Debug, "Send() ★WebException ex=" + _exception.ToString());
                    throw _exception;
                }
            }
        }

        /// <summary>
        /// Starts the request without waiting for it. AsynchronousResponse only logs and closes the
        /// response, so Send reports the reset defaults: InternalServerError, empty text and no
        /// body.
        /// </summary>
        private void AsynchronousSend(WebRequest webReq)
        {
            try
            {
                APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsynchronousSend() ☆スレッドCGI送信開始 CGI:" + webReq.RequestUri.ToString());
                AsyncCallback asyncResponse = new AsyncCallback(AsynchronousResponse);
                webReq.BeginGetResponse(asyncResponse, webReq);
            }
            catch (Exception ex)
            {
                // A failure to start is only logged, so Send sees no error for it.
                APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsynchronousSend() ★スレッドCGI送信開始失敗 ex=" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs as a callback after the response arrives, possibly after Send has returned. The
        /// response is closed here and nothing is stored.
        /// </summary>
        private void AsynchronousResponse(IAsyncResult result)
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)result.AsyncState).EndGetResponse(result);
                APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsynchronousResponse() ☆スレッドCGI送信応答 Http StatusCode:" + response.StatusCode.ToString() + " 応答CGI:" + response.ResponseUri.ToString());
                response.Close();
            }
            catch (Exception ex)
            {
                APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsynchronousResponse() ★スレッドCGI送信応答失敗 ex=" + ex.ToString());
            }
        }

        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // With _cal set, a certificate is accepted only when one was presented. When
            // ConcurrentAccessLicenseManager returns 1 for IssuerCheckMode, its Issuer string must
            // also equal CERTIFICATE_ISSUER decoded with _decKey.
            if (_cal)
            {
                bool ret = false;
                if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable) != System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)
                {
                    if (ConcurrentAccessLicenseManager.Instance.GetValue("IssuerCheckMode") == 1)
                    {
                        APLog.Print("Fw", APLog.LogLevel.Debug, "Issuer Check");
                        String issuer_decode = string.Empty;
                        try
                        {
                            // A failed decode is only logged, and the comparison below then runs
                            // against string.Empty.
                            issuer_decode = TdesConverter.Decode(SecureStringConverter.Decode(_decKey), SecureStringConverter.Decode(CERTIFICATE_ISSUER));
                        }
                        catch (Exception dex)
                        {
                            APLog.Print("Fw", APLog.LogLevel.Information, "ex=" + dex.Message);
                        }
                        if (certificate.Issuer == issuer_decode)
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        APLog.Print("Fw", APLog.LogLevel.Debug, "Issuer No Check");
                        ret = true;
                    }
                }
                return ret;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs the attempt loop on the worker thread started by Send, with _retryFrequency + 1
        /// attempts. An exception in an attempt goes to the per-attempt catch, which sleeps between
        /// attempts. On the last attempt it records the exception in _isErr and _exception and
        /// rethrows to the outer catch, which only logs.
        /// </summary>
        private void AsyncSender()
        {
            try
            {
                // Reset so that results from the previous Send on this instance never show up in
                // this one.
                _statusCode = HttpStatusCode.InternalServerError;
                _cgiRetSentence = string.Empty;
                _isErr = false;
                _exception = null;
                _authenticationErr = false;
                _httpBody = null;

                // Example: _retryFrequency 2 gives attempts i = 0, 1 and 2.
                for (int i = 0; i < _retryFrequency + 1; i++)
                {
                    try
                    {
                        // A new request is created per attempt, because an HttpWebRequest can be
                        // sent only once. It targets _prefix, the possibly encrypted URI.
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(_prefix);
                        req.KeepAlive = false;
                        APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsyncSend() cgi:" + _urlPrefix + _cgiSentence);
                        //UserIDが指定されたときだけ認証情報を追加する。
                        if (_userId != null)
                        {
                            // Credentials are registered for the unencrypted URI under the
                            // configured scheme only, so just that challenge type is answered.
                            CredentialCache cc = new CredentialCache();
                            SecureString sp = new SecureString();

                            if (_password != null) { sp = _password; }

                            //Basic認証かDigest認証かどちらかを指定します。
                            if (_authenticationType == AuthenticationType.Basic)
                            {
                                cc.Add(new Uri(_urlPrefix + _cgiSentence), "Basic", new NetworkCredential(_userId, sp));
                            }
                            else
                            {
                                cc.Add(new Uri(_urlPrefix + _cgiSentence), "Digest", new NetworkCredential(_userId, sp));
                            }
                            // Without pre-authentication, the first request goes out without an
                            // Authorization header, and credentials are sent after the server's
                            // 401 challenge.
                            req.PreAuthenticate = false;
                            req.Credentials = cc;
                        }

                        // Attached to this request only; see OnRemoteCertificateValidationCallback
                        // for the acceptance rules.
                        req.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;

                        //タイムアウト値追加
                        req.Timeout = _timeout;

                        //プロキシを指定
                        req.Proxy = _proxy;

                        // Only positive values override the default read/write timeout; the -1
                        // reset value keeps it.
                        if (0 < _readWriteTimeout)
                        {
                            req.ReadWriteTimeout = _readWriteTimeout;
                        }

                        HttpWebResponse resp = null;
                        // Thread action mode sends once and returns at once, skipping retries,
                        // decoding and the result fields.
                        if (_threadActionMode)
                        {
                            AsynchronousSend(req);
                            return;
                        }
                        else
                        {
                            try
                            {
                                // GetResponse throws WebException for error status codes, which
                                // the catch below handles.
                                resp = (HttpWebResponse)req.GetResponse();
                                _statusCode = resp.StatusCode;
                                APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsyncSend() Http StatusCode:" + _statusCode.ToString());

                                // Reads the whole stream into memory in 32,768-byte chunks. The
                                // reader's encoding plays no part, because only byte reads are
                                // used.
                                BinaryReader br = new BinaryReader(resp.GetResponseStream(), System.Text.Encoding.UTF8);
                                MemoryStream mstream = new MemoryStream();
                                byte[] buffer = new byte[32768];
                                int size;
                                while (0 < (size = br.Read(buffer, 0, buffer.Length)))
                                {
                                    mstream.Write(buffer, 0, size);
                                }
                                _httpBody = mstream.ToArray();
                                mstream.Close();

                                // Decoding and UidCtl use _orgUri's plain host, the same key the
                                // shared host table holds.
                                _cgiRetSentence = _security.DecodResponse(_httpBody, _orgUri.Host, System.Text.Encoding.UTF8);
                                _security.UidCtl(_orgUri, _cgiRetSentence);
                                // Carries a newly seen "98" into _as60Err for the next Send on
                                // this instance.
                                this._as60Err = _security.AS60ERR;

                                // Responses to these CGI names are logged with a short marker
                                // instead of their text; all other response text is logged in
                                // full.
                                if (_cgiSentence.Contains("get_mp4_file") || _cgiSentence.Contains("get_mov"))
                                {
                                    APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsyncSend() mp4 File Data.");
                                }
                                else if (_cgiSentence.Contains("/cgi-bin/camera"))
                                {
                                    APLog.Print("HttpConnection", APLog.LogLevel.Information, "Send() Camera Image Data.");
                                }
                                else
                                {
                                    APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsyncSend() " + _cgiRetSentence);
                                }
                            }
                            catch (WebException ex)
                            {
                                // A WebException with a response means the server answered with an
                                // error status. One without a response is a transport failure and
                                // is rethrown to the retry handler.
                                if (ex.Response != null)
                                {
                                    List<string> wwwAuthenticateContents = new List<string>();
                                    HttpWebResponse resp1 = (HttpWebResponse)ex.Response;
                                    WebHeaderCollection hWebHeaderCollection = resp1.Headers;
                                    if (Array.IndexOf(hWebHeaderCollection.AllKeys, "WWW-Authenticate") != -1)
                                    {
                                        string[] wwwAuthenticate = hWebHeaderCollection.GetValues("WWW-Authenticate");
                                        foreach (string wwwAuthenticateContent in wwwAuthenticate)
                                        {
                                            wwwAuthenticateContents.Add(wwwAuthenticateContent);
                                        }
                                        // Only a single WWW-Authenticate header is inspected. For
                                        // example, with Digest configured, a header starting
                                        // "Basic realm=" sets _authenticationErr, while two
                                        // challenge headers leave it false.
                                        if (wwwAuthenticateContents.Count == 1)
                                        {
                                            if (_authenticationType == AuthenticationType.Basic)
                                            {
                                                if (wwwAuthenticateContents[0].Contains("Basic") == false)
                                                {
                                                    this._authenticationErr = true;
                                                }
                                            }
                                            else
                                            {
                                                if (wwwAuthenticateContents[0].Contains("Digest") == false)
                                                {
                                                    this._authenticationErr = true;
                                                }
                                            }
                                        }
                                    }

                                    // The error status becomes the result. This response is closed
                                    // here because resp stays null on this path.
                                    _statusCode = resp1.StatusCode;
                                    resp1.Close();
                                    APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsyncSend() Http StatusCode:" + _statusCode.ToString());
                                    // With _notRetryAtStatusNG, the loop ends after this attempt
                                    // and the error status is returned without an exception.
                                    if (_notRetryAtStatusNG)
                                    {
                                        // Statusコードが200 以外の場合はリトライしない or OK以外はリトライしない場合
                                        break;
                                    }
                                }
                                else
                                {
                                    APLog.Print("HttpConnection", APLog.LogLevel.Information, "AsyncSend() ex.Response=null");
                                    throw;
                                }

                                // Before the last attempt the error is rethrown to trigger a
                                // retry. On the last attempt execution falls through to the break,
                                // so an error status is returned normally rather than thrown.
                                if (i != _retryFrequency)
                                {
                                    throw;
                                }
                            }
                            finally
                            {
                                // resp is set only when GetResponse succeeded.
                                if (resp != null)
                                {
                                    resp.Close();
                                }
                            }
                            // A success, or the last attempt's error status, ends the loop.
                            break;
                        }

                    }
                    catch (Exception ex)
                    {
                        APLog.Print("HttpConnection", APLog.LogLevel.Debug, "AsyncSend() ex=" + ex.ToString());

                        // Sleeps only between attempts: not when a single attempt is configured
                        // and not after the final one. For example, _retryFrequency 2 sleeps after
                        // i = 0 and after i = 1.
                        if ( ( this._retryFrequency + 1 != 1 ) && ( i != this._retryFrequency ) )
                        {
                            Thread.Sleep( _retryWaitingTime );
                        }

                        // The last attempt failed, so the exception is saved for Send to rethrow,
                        // and rethrown here to leave the loop.
                        if (i == _retryFrequency)
                        {
                            APLog.Print("HttpConnection", APLog.LogLevel.Debug, "AsyncSend() リトライ失敗");

                            this._isErr = true;
                            this._exception = ex;
                            if (_exception.GetType() !=typeof(WebException))
                            {
                                APLog.Print("HttpConnection", APLog.LogLevel.Debug, "AsyncSend() ★NotWebException ex=" + ex.ToString());
                            }
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches the final rethrow so the worker thread ends without an unhandled
                // exception. Send reads _isErr and _exception after Join instead.
                APLog.Print("HttpConnection", APLog.LogLevel.Debug, "AsyncSend() ★Exception ex=" + ex.ToString());
            }
        }
        #endregion
    }
}
