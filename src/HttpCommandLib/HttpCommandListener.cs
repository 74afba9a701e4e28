/*
 * Runs a small HTTP endpoint on a background thread. Start spawns DoListener, which registers a
 * prefix built from ListeningUri and ListeningPort and then serves one request at a time. Each
 * request is parsed by HttpCommandoAnalyzer, HttpCommandArrval is raised only for OK results, and
 * the status name is written back as the body. Stop halts the shared HttpListener; the blocked
 * GetContext then fails and the worker ends through its outer catch. Set ListeningUri and
 * ListeningPort before Start, because the worker reads them only once.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.ComponentModel;

using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.HttpCommandLib
{
	/// <summary>
	///HttpCommandListener のサマリの説明です。
	/// </summary>
	public class HttpCommandListener :  Component		
	{
		public delegate void HttpCommandEventHandler(object sender, HttpCommandEventArgs e);

		/// <summary>
		/// Raised on the listener's worker thread, not the caller's. Handlers run synchronously
		/// before the HTTP response is written, so the client waits for them.
		/// </summary>
		public event HttpCommandEventHandler HttpCommandArrval;	// 外部通知

		private int				_listeningPort;
      	private string 			_listeningUri = "http://+";	// ローカルホストでWebサーバが立ち上がるための指定

		/// <summary>
		/// One listener shared by Start, Stop and Dispose; DoListener adds its prefix to this same
		/// instance.
		/// </summary>
		private HttpListener	_httpListener = new HttpListener();
		private Thread			_threadDoListener = null;

		//ポート番号
		public int ListeningPort
		{
			get { return(_listeningPort); }
			set { _listeningPort = value; }
		}

		// URI
		public string ListeningUri
		{
			get { return(_listeningUri); }
			set { _listeningUri = value; }
		}

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public HttpCommandListener()
			: base()
		{
			InitializeComponent();
		}

		public HttpCommandListener(System.ComponentModel.IContainer container)
			: base() 
		{
			/// この呼び出しは、コンポーネント作成プロセスをサポートするために、
			/// Windows.Forms コンポーネント デザイナまたは Visual Class が必要です。
			container.Add(this);
			InitializeComponent();

		}

		/// <summary>
		/// Returns at once. The listener only accepts requests once the worker thread reaches
		/// _httpListener.Start, and any setup failure there is only logged, not reported to the
		/// caller.
		/// </summary>
		public void Start()
		{
			APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.Start()");

			_threadDoListener = new Thread(new ThreadStart(DoListener));
            _threadDoListener.IsBackground = true;
            _threadDoListener.Start();
		}

		/// <summary>
		/// Acts only if Start has created the thread and the listener is running. The worker thread
		/// is not joined, so it may still be finishing a request when this returns.
		/// </summary>
		public void Stop()
		{
			APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.Stop()");
			
			if(_threadDoListener != null)
            {
                if(_httpListener.IsListening)
                    _httpListener.Stop();
            }
			
		}

		public bool CheckUsableListenePort(int listeningPort)
		{
			APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.CheckUsableListenePort() port=" + listeningPort.ToString());

			HttpListener httpListener = new HttpListener();
			try
			{
				// Prefix を作成
				string prefix = "http://" + "localhost" + ":" + listeningPort + "/";

				// サーバがサポートされているかどうか
				if (!HttpListener.IsSupported)
				{
					APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.CheckUsableListenePort() 現在のOSではHttpListenerがサポートされていません");
					throw new Exception("現在のOSではHttpListenerがサポートされていません");
				}

				// リスナにprefix を登録
				httpListener.Prefixes.Add(prefix);

				// 新しコネクション リクエストの要求を受け入れることを可能にします
				httpListener.Start();

				// 後処理
				httpListener.Close();

				return(true);
			}
			catch (Exception ex)
			{
				APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.CheckUsableListenePort() Error ポート番号重複可能性あり ★ex=" + ex.ToString());
				httpListener.Close();
				return(false);
			}		
			
		}

		/// <summary>
		/// Worker loop body. Setup errors and the failure caused by Stop or Dispose both land in
		/// the outer catches, which only log, so the thread simply ends.
		/// </summary>
		private void DoListener()
		{
			APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.DoListener()");

			try
			{

				bool loopListen = true;		// リッスンループ判定
                string prefix = _listeningUri + ":" + _listeningPort + "/";	// ローカルホストでWebサーバが立ち上がるための指定

                // Prefix チェック
                if (!HttpListener.IsSupported)
                    throw new Exception("listeningUri");
                
                if (prefix == null || prefix.Length == 0)
					throw new ArgumentException("listeningUri");
				
				// Registering the prefix before _httpListener.Start is required, since a listener
				// with no prefixes cannot start.
				_httpListener.Prefixes.Add(prefix);

				// 新しコネクション リクエストの要求を受け入れることを可能にします
				_httpListener.Start();

				// Requests are handled strictly one after another: the next GetContext waits until
				// the current response is written, so a slow event handler delays every later
				// request.
				while (loopListen) 
				{
					// リクエストが取得されるまで待機（Blockする）
					HttpListenerContext httpListenerContext = _httpListener.GetContext();

					HttpListenerRequest	httpListenerRequest		= httpListenerContext.Request;
					HttpListenerResponse httpListenerResponse	= httpListenerContext.Response;

					APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.DoListener() Url = " + httpListenerRequest.Url.ToString());

					// URL解析
					HttpCommandoAnalyzer httpCommandAnalyzer = new HttpCommandoAnalyzer(httpListenerRequest);

					// Non-OK results from the analyzer skip the event but still receive a response
					// carrying that status below.
					if(httpCommandAnalyzer.StatusCode == HttpStatusCode.OK)
					{
						if (HttpCommandArrval != null)
						{
							HttpCommandEventArgs httpCommandEventArgs = new HttpCommandEventArgs(httpCommandAnalyzer.CgiType,
                                                                                                 httpCommandAnalyzer.CommandType,
																								 httpCommandAnalyzer.PosInfos,
																								 httpCommandAnalyzer.AlarmFrameInfos,
																								 httpCommandAnalyzer.ScreenCount,
																								 httpCommandAnalyzer.GroupNo,
																								 httpCommandAnalyzer.SequenceNo,
																								 httpCommandAnalyzer.Interval,
                                                                                                 httpCommandAnalyzer.JudgeScreenType
				                                                                                 );

							// A handler's exception is caught here so one failing subscriber
							// neither ends the loop nor prevents the response from being sent.
							try
							{
								HttpCommandArrval(this, httpCommandEventArgs);
							}
							catch (Exception ex)
							{
								// 通知先の例外で待ち受けを止めず、応答も返す
								APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.DoListener() HttpCommandArrval Exception = " + ex.ToString());
							}
						}
					}

					// レスポンス設定
					try
					{
						// The body is the enum name of the status. For example, HttpStatusCode.OK
						// gives status 200 and the body "OK". ContentLength64 is set to the UTF-8
						// byte count before the body is written.
						httpListenerResponse.StatusCode = (int)httpCommandAnalyzer.StatusCode;
						string returnMessage = httpCommandAnalyzer.StatusCode.ToString();
						byte[] buffer = System.Text.Encoding.UTF8.GetBytes(returnMessage);
						httpListenerResponse.ContentLength64 = buffer.Length;
						System.IO.Stream output = httpListenerResponse.OutputStream;
						output.Write(buffer,0,buffer.Length);

						// 応答終了
						httpListenerResponse.Close();
					}
                    catch (Exception ex)
					{
						APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.DoListener() Exception = " + ex.ToString());
						// Abort drops the connection without completing the response, so a
						// half-written reply is not left open.
						httpListenerResponse.Abort();
					}
                }
                // 応答終了
                _httpListener.Stop();

            }
			catch (System.Threading.ThreadAbortException ex)
			{
				APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandListener.DoListener() ThreadAbortException = " + ex.ToString());

				// Without ResetAbort, the runtime rethrows ThreadAbortException at the end of this
				// catch. With it, the thread leaves DoListener normally.
				Thread.ResetAbort();		// スレッド内からThread.Abortの例外を持ってしまったら、ResetAbortを忘れないこと

			}
			catch (Exception ex)
			{
				APLog.Print("TRACE", APLog.LogLevel.Debug, "Catch HttpCommandListener.DoListener() Exception = " + ex.ToString());
			}
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Closing the shared listener also unblocks a worker waiting in GetContext, which
				// then ends through its catch.
				_httpListener.Close();
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナ生成のコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
    }
}
