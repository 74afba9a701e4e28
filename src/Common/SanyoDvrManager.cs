/*
 * Holds the host, port and name of each recorder listed in a CSV file and opens a browser window
 * on a chosen recorder's web page. A single lazily created manager reads the file when it is
 * constructed and keeps the rows in a dictionary keyed by ids numbered from 0 in the order of the
 * accepted lines; Load rebuilds that dictionary. The file comes from a configured folder with
 * environment variables expanded. The application XML folder is used instead when that file is
 * missing or when checking for it takes longer than five seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lorvolin.Bus.Asx.FW.APLogLib;
using System.Text;
using SHDocVw;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// One accepted row of the CSV file; the constructor copies its three arguments unchanged.
    /// </summary>
    public class SanyoDvrData
    {
        /// <summary>ホスト名(FQDN形式か、IPアドレス)</summary>
        public string HostName;
        /// <summary>サービスポート</summary>
        public int Port;
        /// <summary>レコーダ名</summary>
        public string Name;
        public SanyoDvrData(string host, int port, string name)
        {
            this.HostName = host;
            this.Port = port;
            this.Name = name;
        }
    }

    /// <summary>Sanyo製レコーダー情報を管理するマネージャー</summary>
    public class SanyoDvrManager
    {
        /// <summary>Sanyo製レコーダー情報のCsv定義ファイルパス(既定)</summary>
        private static string _fileSanyoDvrNameDef = ConstantManager.GetApplicationXmlPath() + "\\sanyodvr.csv";

        /// <summary>Sanyo製レコーダー情報のCsv定義ファイルパス(設定値)</summary>
        private static string _fileSanyoDvrNameTmp = ConstantManager.Instance.GetAsString("CSVFilePath") + "\\sanyodvr.csv";

        /// <summary>Sanyo製レコーダー情報のCsv定義ファイルパス(使用するパス)</summary>
        private string _fileSanyoDvrName;

        /// <summary>SANYO製レコーダー情報</summary>
        private Dictionary<int, SanyoDvrData> _sanyoDvrDataTable = null;

        /// <summary>Sanyo製レコーダー情報のデータリストを返す</summary>
        public Dictionary<int, SanyoDvrData> SanyoDvrDataTable { get { return _sanyoDvrDataTable; } }

        /// <summary>
        /// インスタンス発生操作を制御
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// クラスへの参照をグローバルアクセス可能とする変数(シングルトンパターンで実装)
        /// </summary>
        private static SanyoDvrManager _sanyoDvrManager = null;

        private SanyoDvrManager()
        {
            //Singleton化ためprivate
            APLog.Print("SanyoDvrManager", APLog.LogLevel.Debug, "SanyoDvrManager()");
            this.Load();
        }

        /// <summary>クラスの唯一のインスタンスを返す</summary>
        public static SanyoDvrManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from building two
                // instances.
                if (_sanyoDvrManager == null)
                {
                    lock (_syncRoot)
                    {
                        if (_sanyoDvrManager == null)
                        {
                            _sanyoDvrManager = new SanyoDvrManager();
                        }
                    }
                }
                return _sanyoDvrManager;
            }
        }

        /// <summary>Csvファイルを読み込む</summary>
        public void Load()
        {
            APLog.Print("SanyoDvrManager", APLog.LogLevel.Debug, "Load()");
            //Csvファイル読み込み
            this.ReadCsvFile();
        }

        /// <summary>Sanyo製レコーダーを操作するブラウザを表示</summary>
        /// <param name="sanyoDvrId">Sanyo製レコーダー情報のID</param>
        public void StartOperatingWindow(int sanyoDvrId)
        {
            // Unknown ids are ignored, so the caller gets no window and no error.
            if (_sanyoDvrDataTable.ContainsKey(sanyoDvrId))
            {
                // Navigate2 takes its arguments by ref as objects, so unused ones are passed as
                // object variables holding null.
                object missing = null;
                object urlArgument = null;
                object headers = null;
                object postData = null;

                SanyoDvrData req = _sanyoDvrDataTable[sanyoDvrId];

                string url = "http://" + req.HostName;
                if (req.Port != 80)
                {
                    url += ":" + req.Port;
                }
                try
                {
                    urlArgument = url;
                    SHDocVw.InternetExplorerClass browserClass = new SHDocVw.InternetExplorerClass();
                    browserClass.Visible = true; //ブラウザ表示       
                    browserClass.Navigate2(ref urlArgument, ref missing, ref missing, ref headers, ref postData);
                }
                catch (Exception ex)
                {
                    // Failures in creating or driving the SHDocVw browser are only logged at Debug
                    // level and not rethrown.
                    APLog.Print("SanyoDvrManager", APLog.LogLevel.Debug, "StartOperatingWindow() ex=" + ex);
                }
            }
        }

        /// <summary>Sanyo製レコーダーデータリストを返す</summary>
        /// <returns>Sanyo製レコーダーデータリスト</returns>
        public Dictionary<int, string> GetRecorderNameList()
        {
            // Builds a new id-to-name dictionary, so callers may change it without touching the
            // manager's table.
            Dictionary<int, string> rec = new Dictionary<int, string>();
            foreach (var dat in this._sanyoDvrDataTable)
            {
                rec.Add(dat.Key, dat.Value.Name);
            }
            return rec;
        }

        /// <summary>Sanyo製レコーダー情報のIDが存在したらTrue</summary>
        public bool SearchId(int id)
        {
            if (this._sanyoDvrDataTable.ContainsKey(id))
                return true;
            return false;
        }

        /// <summary>Csvファイルを読み込む</summary>
        private void ReadCsvFile()
        {
            char[] separator = { ',' };
            string[] columns;
            int id = 0;
            int i;

            // The table is replaced before reading, so a failure partway through leaves only the
            // rows read before it. References taken earlier through SanyoDvrDataTable keep the old
            // dictionary.
            this._sanyoDvrDataTable = new Dictionary<int, SanyoDvrData>();
            this._fileSanyoDvrName = System.Environment.ExpandEnvironmentVariables(SanyoDvrManager._fileSanyoDvrNameTmp);
            try
            {
                //ファイル存在確認にタイムアウトを設ける（存在しない場合、上位で監視する仕組みがあり長時間ハマルため）
                bool endflag = false;

                // The lambda switches to the default path itself when the configured file is
                // absent, and sets endflag only after its check completes.
                Task task = Task.Factory.StartNew(() =>
                {
                    if (!File.Exists(this._fileSanyoDvrName))
                        this._fileSanyoDvrName = SanyoDvrManager._fileSanyoDvrNameDef;
                    endflag = true;
                });
                task.Wait(5000);
                // endflag still false means the wait expired, so the default path is chosen
                // without knowing whether the configured file exists.
                if (!endflag)
                    this._fileSanyoDvrName = SanyoDvrManager._fileSanyoDvrNameDef;


                if (System.IO.File.Exists(this._fileSanyoDvrName))
                {
                    // The file is read as Shift_JIS text, one recorder per line.
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding("Shift_JIS");
                    System.IO.StreamReader sr = new System.IO.StreamReader(this._fileSanyoDvrName, enc);
                    while (sr.Peek() >= 0)
                    {
                        // A plain comma split with no quoting: a name containing a comma yields
                        // more than three fields, and the line is dropped.
                        columns = sr.ReadLine().Split(separator);
                        // Lines without exactly three fields are skipped, as are lines with any
                        // empty field or with a port that is not an integer from 0 to 65535.
                        if (columns.Length == 3)
                        {
                            bool hasEmpty = false;
                            for (i = 0; i < 3; i++)
                            {
                                //0:IP,1:port,2:レコーダー名
                                if (string.IsNullOrEmpty(columns[i]))
                                {
                                    hasEmpty = true;
                                    break;
                                }
                            }
                            if (hasEmpty)
                            {
                                continue;
                            }
                            string ipstr = columns[0];
                            int port;
                            if ((int.TryParse(columns[1], out port) == true)
                                && port >= 0 && port <= 65535)
                            {
                                string recorderName = columns[2];
                                SanyoDvrData data = new SanyoDvrData(ipstr, port, recorderName);
                                this._sanyoDvrDataTable.Add(id, data);
                                // id advances only for accepted lines, so skipped lines leave no
                                // gaps; for example the lines hostA,80,Front then x,y then
                                // hostB,8080,Back give ids 0 and 1.
                                id++;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    sr.Close();
                }
                else
                {
                    APLog.Print("SanyoDvrManager", APLog.LogLevel.Debug, "FileNotFound:" + this._fileSanyoDvrName);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at Error level and not rethrown, so construction through
                // Instance still succeeds.
                APLog.Print("SanyoDvrManager", APLog.LogLevel.Error, "ex:" + ex.ToString());
                return;
            }
        }
    }
}
