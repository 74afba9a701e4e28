/*
 * Loads CGI definitions from an XML file into a dictionary keyed by id, then builds request URLs
 * from them and sends them through an HttpConnection. A lazily created singleton holds the
 * dictionary, and its constructor calls Load, so XmlPath must be set before the first access to
 * Instance if another file is to be read. Each call method checks its arguments, looks up the
 * entry, turns its string attributes into timeout and retry settings with defaults, builds the
 * query with MakeCgiString, sends, and passes the response to an analyzer class named in the
 * entry. CallCgiNotRetry sends with no retries, and CallDlCgi uses a Send overload that also
 * returns a byte array for a download analyzer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Xml;
using Lorvolin.Bus.Asx.FW.Common;
using System.Text;
using System.Threading;

namespace Lorvolin.Bus.Asx.FW.CgiLib {
	/// <summary>
	/// CGI通信を制御するCgiSenderクラスです。
	/// </summary>
	public class CgiSender {
		/// <summary>
		/// The single shared instance, which stays null until Instance is first read.
		/// </summary>
		private static CgiSender _cgiSender;
        /// <summary>
        /// Lock object for the double-checked creation in Instance.
        /// </summary>
        private static object _syncRoot = new object();
        /// <summary>
        /// Default definition path, built from ConstantManager once when the class is first used.
        /// </summary>
        private static string _fileName = ConstantManager.GetApplicationXmlPath() + "\\CgiLib.xml";
        /// <summary>
        /// Maps each cgi element's id attribute to its parsed settings. Load replaces the whole
        /// dictionary.
        /// </summary>
        private Dictionary<String, CgiData> _cgiDataDictionary;

        /// <summary>
        /// CgiLibの定義情報を読み込んで初期化を行います。
        /// </summary>
        protected CgiSender()
        {
            Load();
        }
		/// <summary>
		/// CgiSenderクラスのインスタンスを取得します。
		/// </summary>
		public static CgiSender Instance {
            
            // Double-checked locking: the outer check skips the lock once the instance exists, and
            // the inner check lets only one thread construct it. If Load throws in the
            // constructor, the field stays null and the next read tries again.
            get {
                if (_cgiSender == null) {
                    lock (_syncRoot) {
                        if (_cgiSender == null) {
                            _cgiSender =  new CgiSender();
                        }
                    }
                }
				return _cgiSender;
			}
		}
        /// <summary>
        /// CgiLibの定義ファイルのパスを取得または設定します。
        /// </summary>
        public static string XmlPath
        {
            set
            {
                // Changing the path after the instance exists has no effect until Load is called
                // again.
                _fileName = value;
            }
            get
            {
                return _fileName;
            }
        }
        
        /// <summary>
        /// リトライ回数を取得します。
        /// </summary>
        public int GetRetryFrequency(string id)
        {
            // An unknown id throws KeyNotFoundException from the indexer. An empty or missing
            // attribute gives 2, and a non-numeric one makes Int32.Parse throw.
            string value = _cgiDataDictionary[id].RetryFrequencyValue;
            return value.Length != 0 ? Int32.Parse(value) : 2;
        }
        /// <summary>
        /// リトライ間隔を取得します。
        /// </summary>
        public int GetRetryWaitingTime(string id)
        {
            // Same lookup rules as GetRetryFrequency, with a default of 3000 when the attribute is
            // empty.
            string value = _cgiDataDictionary[id].RetryWaitingTimeValue;
            return value.Length != 0 ? Int32.Parse(value) : 3000;
        }
        /// <summary>
        /// CgiLibの定義情報を読み込みます。
        /// </summary>
        public void Load()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the document does not fetch external resources such as DTDs while
            // loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_fileName);
            // The new dictionary is created only after the file has parsed, so a load failure
            // keeps the earlier entries. A duplicate id makes Add throw partway through and leaves
            // a partly filled dictionary.
            _cgiDataDictionary = new Dictionary<String, CgiData>();

            // Matches cgi elements at any depth in the document.
            XmlNodeList nodeCgis = xmlDoc.GetElementsByTagName("cgi");

            if (nodeCgis != null) {
                for (int i = 0; i < nodeCgis.Count; i++) {
                    System.Xml.XmlElement elemCgi = ((System.Xml.XmlElement)(nodeCgis[i]));
                    // A cgi element with no id attribute is stored under the empty string.
                    string cgiId = elemCgi.GetAttribute("id");
                    _cgiDataDictionary.Add(cgiId, new CgiData(elemCgi));
                }
            }
        }

        /// <summary>
        /// CGIを呼び出して動作します。
        /// </summary>
        public Object CallCgi(HttpConnection httpConnection, string id)
        {
            // The cast makes args itself null rather than an array holding one null, and
            // MakeCgiString accepts a null args.
            return CallCgi(httpConnection, id, (String[])null);
        }

        /// <summary>
        /// CGIを呼び出して動作します。
        /// </summary>
        public Object CallCgi( HttpConnection httpConnection, string id, params String[] args)
        {
            // A magnification of 1.0 leaves the configured timeout unchanged, and no extra named
            // parameters are added.
            return CallCgi( httpConnection, id, 1.0F, null, args);
        }

        /// <summary>
        /// タイムアウト倍率を指定してCGIを呼び出して動作します。
        /// </summary>
        public Object CallCgi( HttpConnection httpConnection, string id, Single magnification, params String[] args)
        {
            return CallCgi( httpConnection, id, magnification, null, args);
        }

        /// <summary>
        /// CGIを呼び出して動作します。
        /// </summary>
        public Object CallCgi( HttpConnection httpConnection, string id, float magnification, Dictionary<string, string> parameters, params string[] args)
        {
            // The exception reports the parameter name as "conn".
            if (httpConnection == null) {
                throw new ArgumentNullException("conn");
            }
            if (String.IsNullOrEmpty(id)) {
                throw new ArgumentNullException("id");
            }
            // Zero is rejected because it would scale the configured timeout to zero. Negative
            // values are not checked.
            if (magnification == 0.0) {
                throw new ArgumentException("無効な値が含まれています。");
            }
            if (!_cgiDataDictionary.ContainsKey(id)) {
                throw new ArgumentException("存在しないID:" + id + "が指定されています。");
            }
            CgiData cgiData = _cgiDataDictionary[id];

			string url = cgiData.Url;

			string tmpTimeOutValue = cgiData.TimeOutValue;
			string tmpRetryFrequencyValue = cgiData.RetryFrequencyValue;
			string tmpRetryWaitingTimeValue = cgiData.RetryWaitingTimeValue;
			string tmpNotRetryAtStatusNG = cgiData.NotRetryAtStatusNGValue;
            string tmpThreadActionMode = cgiData.ThreadActionModeValue;
            httpConnection.CryptMode = cgiData.CryptMode;

            //デフォルト値
            int timeOut = 3000;
            int retryFrequency = 2;
            int retryWaitingTime = 3000;
            bool notRetryAtStatusNG = false;
            bool isThread = false;
            
            // Any non-empty thread_action_mode value turns thread mode on, whatever the text says.
            if (!string.IsNullOrEmpty(tmpThreadActionMode)) { isThread = true; }
            
            if (tmpTimeOutValue.Length != 0) {
                // Only a configured timeout is scaled; the 3000 default is not. Example: timeout
                // "5000" with magnification 1.5 gives 7500, and "1000" with 0.3333 truncates to
                // 333.
                timeOut = (int)(int.Parse(tmpTimeOutValue) * magnification);
            }
            if (tmpRetryFrequencyValue.Length != 0) {
                retryFrequency = int.Parse(tmpRetryFrequencyValue);
            }
            if (tmpRetryWaitingTimeValue.Length != 0) {
                retryWaitingTime = int.Parse(tmpRetryWaitingTimeValue);
            }
			// Like thread mode, any non-empty value counts as true.
			if (!String.IsNullOrEmpty(tmpNotRetryAtStatusNG)) {
				notRetryAtStatusNG = true;
			}
			string response = "";
			System.Net.HttpStatusCode statusCode;
            bool isComErr;
			string urlArgument ="";
            // This URL is sent bare, so the entry's params, the named parameters and args are all
            // ignored.
            if (url == "/version.web")
            {
                urlArgument = url;
            }
            else
            {
                urlArgument = MakeCgiString(url, cgiData.ParamDataCollection, parameters, args);
            }

            // The crypt mode comes from the entry just before sending, so a shared connection uses
            // the mode of the CGI being called.
            httpConnection.CryptMode = cgiData.CryptMode;
            // Send fills the status code, the response text and the communication-error flag, and
            // all three go to the analyzer.
            httpConnection.Send(urlArgument, timeOut, retryFrequency, retryWaitingTime, notRetryAtStatusNG, out statusCode, out response, isThread, out isComErr);
            
            AnalyzerData analyzerData = cgiData.AnalyzerData;
            if (analyzerData != null)
            {
                string assembly = analyzerData.Assembly;
                string className = analyzerData.ClassName;
                // The analyzer is created anew on every call from the assembly file under the
                // assembly path and the type name, then cast to ICgiRetAnalyzer. Its result is
                // returned as the call's result.
                return ((ICgiRetAnalyzer)InstanceCreator.FromName(ConstantManager.GetAssemblyPath() + "\\" + assembly, className)).Analyze(response, statusCode, isComErr);
            }

			// With no analyser element, the request is still sent but the caller gets null.
			return null;
		}
        

        /// <summary>
        /// リトライを全くしないCGIを呼び出して動作します。
        /// </summary>
        public Object CallCgiNotRetry(HttpConnection httpConnection , string id, params String[] args)
        {
            if (httpConnection == null)
            {
                throw new ArgumentNullException("conn");
            }
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }
            if (!_cgiDataDictionary.ContainsKey(id))
            {
                throw new ArgumentException("存在しないID:" + id + "が指定されています。");
            }
           
            CgiData cgiData = _cgiDataDictionary[id];
            
            string tmpTimeOutValue = cgiData.TimeOutValue;
            
            // Unlike CallCgi, this timeout is never scaled, and the version URL gets no special
            // case.
            Int32 timeOut = 3000;
            
            if (tmpTimeOutValue.Length != 0)
            {
                timeOut = Int32.Parse(tmpTimeOutValue);
            }
            
            string url = cgiData.Url;
           
            string response = "";
            HttpStatusCode statusCode;
            bool isComErr;
            string urlArgument = MakeCgiString(url, cgiData.ParamDataCollection, null, args);
            
            httpConnection.CryptMode = cgiData.CryptMode;
            // Zero retries, zero wait, no status-NG flag and no thread mode mean exactly one
            // attempt.
            httpConnection.Send(urlArgument, timeOut, 0, 0, false, out statusCode, out response, false, out isComErr);
            
            AnalyzerData analyzerData = cgiData.AnalyzerData;
            if (analyzerData != null)
            {
                string assembly = analyzerData.Assembly;
                string className = analyzerData.ClassName;
                return ((ICgiRetAnalyzer)InstanceCreator.FromName(ConstantManager.GetAssemblyPath() + "\\" + assembly, className)).Analyze(response, statusCode, isComErr);
            }

            return null;
        }

        /// <summary>
        /// CGI文字列を生成します。
        /// </summary>
        private static string MakeCgiString(string url, Collection<ParamData> paramDataCollection, Dictionary<string, string> parameters, params String[] args)
        {

            // Counts how many args have been used to fill params whose value is empty.
            int argsCount = 0;
            StringBuilder buf = new StringBuilder(url);
            
            // With no params defined, nothing is appended here, and the "?" is left to the
            // named-parameter block.
            if (0 < paramDataCollection.Count)
            {
                // CGIがGETの場合とCAL3で共通になっているため"?"をつける
                buf.Append("?");
                for (int ii = 0; ii < paramDataCollection.Count; ii++)
                {
                    string name = paramDataCollection[ii].Name;
                    string value = paramDataCollection[ii].Value;
                    bool isParam = false;

                    // An empty value, which is also what a missing value attribute gives, marks a
                    // slot to be filled from args in order. Example: params a="1", b="", c="" with
                    // args {"x"} give "?a=1&b=x&c=", because c keeps its empty string once args
                    // run out.
                    if (value.Length == 0)
                    {
                        // Extra args beyond the empty slots are ignored.
                        if (args != null && argsCount < args.Length)
                        {
                            value = args[argsCount];
                            argsCount++;
                        }
                        // フレーム追加処理で、パラメータ数不一致のチェックを入れていたものを修正
                        if (value != null)
                        {
                            // XMLにname属性とvalue属性がセットされていて、argsの数が不足するとNULL参照エラー
                            buf.Append(name);
                            buf.Append("=");
                            // Values are appended as given, with no URL encoding.
                            buf.Append(value);
                            isParam = true;
                        }
                    }
                    else
                    {
                        buf.Append(name);
                        buf.Append("=");
                        buf.Append(value);
                        isParam = true;
                    }

                    // The separator goes only after a pair that was written and is not the last
                    // param.
                    if (ii < paramDataCollection.Count - 1 && isParam)
                    {
                        buf.Append("&");
                    }
                }
            }

            // Named parameters follow the XML params, in the dictionary's enumeration order.
            if (parameters != null)
            {
                bool isFirstParam = false;

                // With no XML params, the "?" has not been written yet. The first pair then gets
                // no "&", so {k:v, m:n} gives "?k=v&m=n".
                if (paramDataCollection.Count == 0)
                {
                    isFirstParam = true;
                    buf.Append("?");
                }

                foreach (KeyValuePair<string, string> kvp in parameters)
                {
                    string name = kvp.Key;
                    string value = kvp.Value;

                    // When XML params exist, every named pair is preceded by "&" to join the
                    // existing query.
                    if (!isFirstParam)
                    {
                        buf.Append("&");
                    }
                    buf.Append(name);
                    buf.Append("=");
                    buf.Append(value);
                    isFirstParam = false;
                }
            }

            return buf.ToString();
        }

        /// <summary>
        /// 乱数を取得して、ミリ秒 + スレッドIDで調整し文字列型へ変換した値を返します
        /// </summary>
        public static string GetRandomValue
        {
            get
            {

                // A new Random is seeded from the clock on each read. Adding the current
                // millisecond and the thread id varies the value, and the modulo keeps it within 0
                // to 9999. Example: 9876 + 500 + 12 = 10388 becomes "388".
                Random random = new Random();
                int rand = random.Next(10000) + System.DateTime.Now.Millisecond + System.Threading.Thread.CurrentThread.ManagedThreadId;
                rand = rand % 10000 ;

                // No leading zeros are added, so the string can be one to four digits long.
                return rand.ToString() ;
            }
        }

        /// <summary>
        /// CGIを呼び出して動作します。
        /// </summary>
        public Object CallDlCgi(
            HttpConnection  httpConnection , 
            string          id, 
            Single          magnification, 
            int             readWriteTimeout,
            Dictionary <string , string > parameters, 
            params String[] args)
        {
            if (httpConnection == null)
            {
                throw new ArgumentNullException("conn");
            }
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }
            // Same zero-magnification rule as CallCgi.
            if (magnification == 0.0)
            {
                throw new ArgumentException("無効な値が含まれています。");
            }
            if (!_cgiDataDictionary.ContainsKey(id))
            {
                throw new ArgumentException("存在しないID:" + id + "が指定されています。");
            }
            CgiData cgiData = _cgiDataDictionary[id];

            string url = cgiData.Url;

            string tmpTimeOutValue = cgiData.TimeOutValue;
            string tmpRetryFrequencyValue = cgiData.RetryFrequencyValue;
            string tmpRetryWaitingTimeValue = cgiData.RetryWaitingTimeValue;
            string tmpNotRetryAtStatusNG = cgiData.NotRetryAtStatusNGValue;
            httpConnection.CryptMode = cgiData.CryptMode;

            //デフォルト値
            int timeOut = 3000;
            int retryFrequency = 2;
            int retryWaitingTime = 3000;
            if (tmpTimeOutValue.Length != 0)
            {
                // Same scaling and truncation as in CallCgi. Thread mode and
                // not_retry_at_status_ng are not read on this path.
                timeOut = (int)(int.Parse(tmpTimeOutValue) * magnification);
            }
            if (tmpRetryFrequencyValue.Length != 0)
            {
                retryFrequency = int.Parse(tmpRetryFrequencyValue);
            }
            if (tmpRetryWaitingTimeValue.Length != 0)
            {
                retryWaitingTime = int.Parse(tmpRetryWaitingTimeValue);
            }
            string response = "";
            System.Net.HttpStatusCode statusCode;
            bool isComErr;
            string urlArgument = "";
            if (url == "/version.web")
            {
                urlArgument = url;
            }
            else
            {
                urlArgument = MakeCgiString(url, cgiData.ParamDataCollection, parameters, args);
            }

            httpConnection.CryptMode = cgiData.CryptMode;

            byte[] data;

            // This Send overload also takes readWriteTimeout and returns the body as a byte array.
            httpConnection.Send(urlArgument, timeOut, retryFrequency, retryWaitingTime, readWriteTimeout, out statusCode, out response, out data, out isComErr );
           
            AnalyzerData analyzerData = cgiData.AnalyzerData;
            if (analyzerData != null)
            {
                string assembly = analyzerData.Assembly;
                string className = analyzerData.ClassName;
                // The analyzer must implement ICgiDlRetAnalyzer, which also receives the byte
                // array. Without an analyser element the method returns null.
                return ((ICgiDlRetAnalyzer)InstanceCreator.FromName(ConstantManager.GetAssemblyPath() + "\\" + assembly, className)).Analyze(response, data, statusCode, isComErr);
            }

            return null;
        }

        /// <summary>
        /// One param element. A missing attribute becomes the empty string, and an empty value
        /// means "fill from args".
        /// </summary>
        private class ParamData {
			private string _name;
			private string _value;
			
			public ParamData(XmlElement elemParam) {
                _name = elemParam.GetAttribute("name");
				_value = elemParam.GetAttribute("value");
			}
            public string Name
            {
                get
                {
                    return _name;
                }
            }
            public string Value
            {
                get
                {
                    return _value;
                }
            }
		}
	

		/// <summary>
		/// The analyser element's assembly file name and its type attribute, used to create the
		/// result analyzer by name.
		/// </summary>
		private class AnalyzerData {
			private string _assembly;
			private string _className;
			public AnalyzerData(XmlElement elemAnalyser) {
				_assembly = elemAnalyser.GetAttribute("assembly");
				_className = elemAnalyser.GetAttribute("type");
			}
            public string Assembly
            {
                get
                {
                    return _assembly;
                }
            }
            public string ClassName
            {
                get
                {
                    return _className;
                }
            }
		}

        /// <summary>
        /// All settings stay as raw attribute strings and are parsed on each call, so a bad number
        /// shows up at call time, not at load.
        /// </summary>
        private class CgiData{
            private string _url;
            
            private string _timeOutValue;
            private string _retryFrequencyValue;
            private string _retryWaitingTimeValue;
            private string _notRetryAtStatusNGValue;
            private string _threadActionModeValue;
            private Collection<ParamData> _paramDataCollection = new Collection<ParamData>();
            private AnalyzerData _analyzerData;
            /// <summary>
            /// The initial value is always overwritten in the constructor, where a missing
            /// crypt_mode also yields the empty string.
            /// </summary>
            private string _cryptMode = "";
            
            public CgiData(XmlElement elemCgi)
            {
                _url = elemCgi.GetAttribute("url");

                _timeOutValue = elemCgi.GetAttribute("timeout");
                _retryFrequencyValue = elemCgi.GetAttribute("retry_frequency");
                _retryWaitingTimeValue = elemCgi.GetAttribute("retry_waiting_time");
                _notRetryAtStatusNGValue = elemCgi.GetAttribute("not_retry_at_status_ng");
                _threadActionModeValue = elemCgi.GetAttribute("thread_action_mode");
                _cryptMode = elemCgi.GetAttribute("crypt_mode");

                // Descendant params are taken in document order, and that order decides which arg
                // fills which empty slot.
                XmlNodeList paramList = elemCgi.GetElementsByTagName("param");

                if (paramList != null)
                {
                    for (int ii = 0; ii < paramList.Count; ii++)
                    {
                        XmlElement elemParam = (XmlElement)(paramList.Item(ii));
                        _paramDataCollection.Add(new ParamData(elemParam));
                    }
                }

                XmlNodeList retList = elemCgi.GetElementsByTagName("analyser");
                // Only the first analyser element is used; any others are ignored.
                if (retList != null && 0 < retList.Count)
                {
                    XmlElement elemAnalyser = (XmlElement)(retList.Item(0));
                    _analyzerData = new AnalyzerData(elemAnalyser);
                }
            }
            public string Url
            {
                get
                {
                    return _url;
                }
            }
            public string TimeOutValue
            {
                get
                {
                    return _timeOutValue;
                }
            }
            public string RetryFrequencyValue
            {
                get
                {
                    return _retryFrequencyValue;
                }
            }
            public string RetryWaitingTimeValue
            {
                get
                {
                    return _retryWaitingTimeValue;
                }
            }
            public string NotRetryAtStatusNGValue
            {
                get
                {
                    return _notRetryAtStatusNGValue;
                }
            }
            public string ThreadActionModeValue
            {
                get
                {
                    return _threadActionModeValue;
                }
            }
            public Collection<ParamData> ParamDataCollection
            {
                get
                {
                    return _paramDataCollection;
                }
            }
            public AnalyzerData AnalyzerData
            {
                get
                {
                    return _analyzerData;
                }
            }
            public string CryptMode
            {
                get
                {
                    return _cryptMode;
                }
            }
        }
	}
}
