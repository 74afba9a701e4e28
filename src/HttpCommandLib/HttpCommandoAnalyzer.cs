/*
 * Parses one incoming HttpListener request aimed at the display, system or application control CGI
 * into a status code plus typed command data, which callers read through read-only properties. The
 * constructor does all the work at once: CheckAbsolutePath accepts one of six CGI paths and
 * records its last segment, then CheckQuery strips a trailing page item, lowercases the query and
 * lets the first key choose a branch. Each branch fills shared fields (command and CGI type,
 * position and alarm-frame lists, screen count, group, sequence, interval) using small range
 * checks, several of which depend on whether the MultiPicture license option is present. Any parse
 * exception becomes a false result, so callers must read StatusCode before trusting the other
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;


namespace Lorvolin.Bus.Asx.FW.HttpCommandLib
{
    /// <summary>
    /// Holds the parse result for one request; the parsing methods are private and run only from
    /// the constructor, so each instance describes exactly the request it was built with and its
    /// lists only grow during construction.
    /// </summary>
    class HttpCommandoAnalyzer
    {
        #region 定数
        /// <summary>
        /// QUERY_STRING(キー[pos])
        /// </summary>
        private const string HTTP_POS = "pos";
        /// <summary>
        /// QUERY_STRING(キー[pos1])
        /// </summary>
        private const string HTTP_POS1 = "pos1";
        /// <summary>
        /// QUERY_STRING(キー[pos2])
        /// </summary>
        private const string HTTP_POS2 = "pos2";
        /// <summary>
        /// QUERY_STRING(キー[pos3])
        /// </summary>
        private const string HTTP_POS3 = "pos3";
        /// <summary>
        /// QUERY_STRING(キー[pos4])
        /// </summary>
        private const string HTTP_POS4 = "pos4";
        /// <summary>
        /// QUERY_STRING(キー[pos5])
        /// </summary>
        private const string HTTP_POS5 = "pos5";
        /// <summary>
        /// QUERY_STRING(キー[pos6])
        /// </summary>
        private const string HTTP_POS6 = "pos6";
        /// <summary>
        /// QUERY_STRING(キー[pos7])
        /// </summary>
        private const string HTTP_POS7 = "pos7";
        /// <summary>
        /// QUERY_STRING(キー[pos8])
        /// </summary>
        private const string HTTP_POS8 = "pos8";
        /// <summary>
        /// QUERY_STRING(キー[pos9])
        /// </summary>
        private const string HTTP_POS9 = "pos9";
        /// <summary>
        /// QUERY_STRING(キー[pos10])
        /// </summary>
        private const string HTTP_POS10 = "pos10";
        /// <summary>
        /// QUERY_STRING(キー[pos11])
        /// </summary>
        private const string HTTP_POS11 = "pos11";
        /// <summary>
        /// QUERY_STRING(キー[pos12])
        /// </summary>
        private const string HTTP_POS12 = "pos12";
        /// <summary>
        /// QUERY_STRING(キー[pos13])
        /// </summary>
        private const string HTTP_POS13 = "pos13";
        /// <summary>
        /// QUERY_STRING(キー[pos14])
        /// </summary>
        private const string HTTP_POS14 = "pos14";
        /// <summary>
        /// QUERY_STRING(キー[pos15])
        /// </summary>
        private const string HTTP_POS15 = "pos15";
        /// <summary>
        /// QUERY_STRING(キー[pos16])
        /// </summary>
        private const string HTTP_POS16 = "pos16";
        /// <summary>
        /// QUERY_STRING(キー[pos17])
        /// </summary>
        private const string HTTP_POS17 = "pos17";
        /// <summary>
        /// QUERY_STRING(キー[pos18])
        /// </summary>
        private const string HTTP_POS18 = "pos18";
        /// <summary>
        /// QUERY_STRING(キー[pos19])
        /// </summary>
        private const string HTTP_POS19 = "pos19";
        /// <summary>
        /// QUERY_STRING(キー[pos20])
        /// </summary>
        private const string HTTP_POS20 = "pos20";
        /// <summary>
        /// QUERY_STRING(キー[pos21])
        /// </summary>
        private const string HTTP_POS21 = "pos21";
        /// <summary>
        /// QUERY_STRING(キー[pos22])
        /// </summary>
        private const string HTTP_POS22 = "pos22";
        /// <summary>
        /// QUERY_STRING(キー[pos23])
        /// </summary>
        private const string HTTP_POS23 = "pos23";
        /// <summary>
        /// QUERY_STRING(キー[pos24])
        /// </summary>
        private const string HTTP_POS24 = "pos24";
        /// <summary>
        /// QUERY_STRING(キー[pos25])
        /// </summary>
        private const string HTTP_POS25 = "pos25";
        /// <summary>
        /// QUERY_STRING(キー[pos26])
        /// </summary>
        private const string HTTP_POS26 = "pos26";
        /// <summary>
        /// QUERY_STRING(キー[pos27])
        /// </summary>
        private const string HTTP_POS27 = "pos27";
        /// <summary>
        /// QUERY_STRING(キー[pos28])
        /// </summary>
        private const string HTTP_POS28 = "pos28";
        /// <summary>
        /// QUERY_STRING(キー[pos29])
        /// </summary>
        private const string HTTP_POS29 = "pos29";
        /// <summary>
        /// QUERY_STRING(キー[pos30])
        /// </summary>
        private const string HTTP_POS30 = "pos30";
        /// <summary>
        /// QUERY_STRING(キー[pos31])
        /// </summary>
        private const string HTTP_POS31 = "pos31";
        /// <summary>
        /// QUERY_STRING(キー[pos32])
        /// </summary>
        private const string HTTP_POS32 = "pos32";
        /// <summary>
        /// QUERY_STRING(キー[pos33])
        /// </summary>
        private const string HTTP_POS33 = "pos33";
        /// <summary>
        /// QUERY_STRING(キー[pos34])
        /// </summary>
        private const string HTTP_POS34 = "pos34";
        /// <summary>
        /// QUERY_STRING(キー[pos35])
        /// </summary>
        private const string HTTP_POS35 = "pos35";
        /// <summary>
        /// QUERY_STRING(キー[pos36])
        /// </summary>
        private const string HTTP_POS36 = "pos36";
        /// <summary>
        /// QUERY_STRING(キー[pos37])
        /// </summary>
        private const string HTTP_POS37 = "pos37";
        /// <summary>
        /// QUERY_STRING(キー[pos38])
        /// </summary>
        private const string HTTP_POS38 = "pos38";
        /// <summary>
        /// QUERY_STRING(キー[pos39])
        /// </summary>
        private const string HTTP_POS39 = "pos39";
        /// <summary>
        /// QUERY_STRING(キー[pos40])
        /// </summary>
        private const string HTTP_POS40 = "pos40";
        /// <summary>
        /// QUERY_STRING(キー[pos41])
        /// </summary>
        private const string HTTP_POS41 = "pos41";
        /// <summary>
        /// QUERY_STRING(キー[pos42])
        /// </summary>
        private const string HTTP_POS42 = "pos42";
        /// <summary>
        /// QUERY_STRING(キー[pos43])
        /// </summary>
        private const string HTTP_POS43 = "pos43";
        /// <summary>
        /// QUERY_STRING(キー[pos44])
        /// </summary>
        private const string HTTP_POS44 = "pos44";
        /// <summary>
        /// QUERY_STRING(キー[pos45])
        /// </summary>
        private const string HTTP_POS45 = "pos45";
        /// <summary>
        /// QUERY_STRING(キー[pos46])
        /// </summary>
        private const string HTTP_POS46 = "pos46";
        /// <summary>
        /// QUERY_STRING(キー[pos47])
        /// </summary>
        private const string HTTP_POS47 = "pos47";
        /// <summary>
        /// QUERY_STRING(キー[pos48])
        /// </summary>
        private const string HTTP_POS48 = "pos48";
        /// <summary>
        /// QUERY_STRING(キー[pos49])
        /// </summary>
        private const string HTTP_POS49 = "pos49";
        /// <summary>
        /// QUERY_STRING(キー[pos50])
        /// </summary>
        private const string HTTP_POS50 = "pos50";
        /// <summary>
        /// QUERY_STRING(キー[pos51])
        /// </summary>
        private const string HTTP_POS51 = "pos51";
        /// <summary>
        /// QUERY_STRING(キー[pos52])
        /// </summary>
        private const string HTTP_POS52 = "pos52";
        /// <summary>
        /// QUERY_STRING(キー[pos53])
        /// </summary>
        private const string HTTP_POS53 = "pos53";
        /// <summary>
        /// QUERY_STRING(キー[pos54])
        /// </summary>
        private const string HTTP_POS54 = "pos54";
        /// <summary>
        /// QUERY_STRING(キー[pos55])
        /// </summary>
        private const string HTTP_POS55 = "pos55";
        /// <summary>
        /// QUERY_STRING(キー[pos56])
        /// </summary>
        private const string HTTP_POS56 = "pos56";
        /// <summary>
        /// QUERY_STRING(キー[pos57])
        /// </summary>
        private const string HTTP_POS57 = "pos57";
        /// <summary>
        /// QUERY_STRING(キー[pos58])
        /// </summary>
        private const string HTTP_POS58 = "pos58";
        /// <summary>
        /// QUERY_STRING(キー[pos59])
        /// </summary>
        private const string HTTP_POS59 = "pos59";
        /// <summary>
        /// QUERY_STRING(キー[pos60])
        /// </summary>
        private const string HTTP_POS60 = "pos60";
        /// <summary>
        /// QUERY_STRING(キー[pos61])
        /// </summary>
        private const string HTTP_POS61 = "pos61";
        /// <summary>
        /// QUERY_STRING(キー[pos62])
        /// </summary>
        private const string HTTP_POS62 = "pos62";
        /// <summary>
        /// QUERY_STRING(キー[pos63])
        /// </summary>
        private const string HTTP_POS63 = "pos63";
        /// <summary>
        /// QUERY_STRING(キー[pos64])
        /// </summary>
        private const string HTTP_POS64 = "pos64";
        /// <summary>
        /// QUERY_STRING(キー[alarm])
        /// </summary>
        private const string HTTP_ALARM = "alarm";
        /// <summary>
        /// QUERY_STRING(キー[alarm1])
        /// </summary>
        private const string HTTP_ALARM1 = "alarm1";
        /// <summary>
        /// QUERY_STRING(キー[alarm2])
        /// </summary>
        private const string HTTP_ALARM2 = "alarm2";
        /// <summary>
        /// QUERY_STRING(キー[alarm3])
        /// </summary>
        private const string HTTP_ALARM3 = "alarm3";
        /// <summary>
        /// QUERY_STRING(キー[alarm4])
        /// </summary>
        private const string HTTP_ALARM4 = "alarm4";
        /// <summary>
        /// QUERY_STRING(キー[alarm5])
        /// </summary>
        private const string HTTP_ALARM5 = "alarm5";
        /// <summary>
        /// QUERY_STRING(キー[alarm6])
        /// </summary>
        private const string HTTP_ALARM6 = "alarm6";
        /// <summary>
        /// QUERY_STRING(キー[alarm7])
        /// </summary>
        private const string HTTP_ALARM7 = "alarm7";
        /// <summary>
        /// QUERY_STRING(キー[alarm8])
        /// </summary>
        private const string HTTP_ALARM8 = "alarm8";
        /// <summary>
        /// QUERY_STRING(キー[alarm9])
        /// </summary>
        private const string HTTP_ALARM9 = "alarm9";
        /// <summary>
        /// QUERY_STRING(キー[alarm10])
        /// </summary>
        private const string HTTP_ALARM10 = "alarm10";
        /// <summary>
        /// QUERY_STRING(キー[alarm11])
        /// </summary>
        private const string HTTP_ALARM11 = "alarm11";
        /// <summary>
        /// QUERY_STRING(キー[alarm12])
        /// </summary>
        private const string HTTP_ALARM12 = "alarm12";
        /// <summary>
        /// QUERY_STRING(キー[alarm13])
        /// </summary>
        private const string HTTP_ALARM13 = "alarm13";
        /// <summary>
        /// QUERY_STRING(キー[alarm14])
        /// </summary>
        private const string HTTP_ALARM14 = "alarm14";
        /// <summary>
        /// QUERY_STRING(キー[alarm15])
        /// </summary>
        private const string HTTP_ALARM15 = "alarm15";
        /// <summary>
        /// QUERY_STRING(キー[alarm16])
        /// </summary>
        private const string HTTP_ALARM16 = "alarm16";
        /// <summary>
        /// QUERY_STRING(キー[alarm17])
        /// </summary>
        private const string HTTP_ALARM17 = "alarm17";
        /// <summary>
        /// QUERY_STRING(キー[alarm18])
        /// </summary>
        private const string HTTP_ALARM18 = "alarm18";
        /// <summary>
        /// QUERY_STRING(キー[alarm19])
        /// </summary>
        private const string HTTP_ALARM19 = "alarm19";
        /// <summary>
        /// QUERY_STRING(キー[alarm20])
        /// </summary>
        private const string HTTP_ALARM20 = "alarm20";
        /// <summary>
        /// QUERY_STRING(キー[alarm21])
        /// </summary>
        private const string HTTP_ALARM21 = "alarm21";
        /// <summary>
        /// QUERY_STRING(キー[alarm22])
        /// </summary>
        private const string HTTP_ALARM22 = "alarm22";
        /// <summary>
        /// QUERY_STRING(キー[alarm23])
        /// </summary>
        private const string HTTP_ALARM23 = "alarm23";
        /// <summary>
        /// QUERY_STRING(キー[alarm24])
        /// </summary>
        private const string HTTP_ALARM24 = "alarm24";
        /// <summary>
        /// QUERY_STRING(キー[alarm25])
        /// </summary>
        private const string HTTP_ALARM25 = "alarm25";
        /// <summary>
        /// QUERY_STRING(キー[alarm26])
        /// </summary>
        private const string HTTP_ALARM26 = "alarm26";
        /// <summary>
        /// QUERY_STRING(キー[alarm27])
        /// </summary>
        private const string HTTP_ALARM27 = "alarm27";
        /// <summary>
        /// QUERY_STRING(キー[alarm28])
        /// </summary>
        private const string HTTP_ALARM28 = "alarm28";
        /// <summary>
        /// QUERY_STRING(キー[alarm29])
        /// </summary>
        private const string HTTP_ALARM29 = "alarm29";
        /// <summary>
        /// QUERY_STRING(キー[alarm30])
        /// </summary>
        private const string HTTP_ALARM30 = "alarm30";
        /// <summary>
        /// QUERY_STRING(キー[alarm31])
        /// </summary>
        private const string HTTP_ALARM31 = "alarm31";
        /// <summary>
        /// QUERY_STRING(キー[alarm32])
        /// </summary>
        private const string HTTP_ALARM32 = "alarm32";
        /// <summary>
        /// QUERY_STRING(キー[alarm33])
        /// </summary>
        private const string HTTP_ALARM33 = "alarm33";
        /// <summary>
        /// QUERY_STRING(キー[alarm34])
        /// </summary>
        private const string HTTP_ALARM34 = "alarm34";
        /// <summary>
        /// QUERY_STRING(キー[alarm35])
        /// </summary>
        private const string HTTP_ALARM35 = "alarm35";
        /// <summary>
        /// QUERY_STRING(キー[alarm36])
        /// </summary>
        private const string HTTP_ALARM36 = "alarm36";
        /// <summary>
        /// QUERY_STRING(キー[alarm37])
        /// </summary>
        private const string HTTP_ALARM37 = "alarm37";
        /// <summary>
        /// QUERY_STRING(キー[alarm38])
        /// </summary>
        private const string HTTP_ALARM38 = "alarm38";
        /// <summary>
        /// QUERY_STRING(キー[alarm39])
        /// </summary>
        private const string HTTP_ALARM39 = "alarm39";
        /// <summary>
        /// QUERY_STRING(キー[alarm40])
        /// </summary>
        private const string HTTP_ALARM40 = "alarm40";
        /// <summary>
        /// QUERY_STRING(キー[alarm41])
        /// </summary>
        private const string HTTP_ALARM41 = "alarm41";
        /// <summary>
        /// QUERY_STRING(キー[alarm42])
        /// </summary>
        private const string HTTP_ALARM42 = "alarm42";
        /// <summary>
        /// QUERY_STRING(キー[alarm43])
        /// </summary>
        private const string HTTP_ALARM43 = "alarm43";
        /// <summary>
        /// QUERY_STRING(キー[alarm44])
        /// </summary>
        private const string HTTP_ALARM44 = "alarm44";
        /// <summary>
        /// QUERY_STRING(キー[alarm45])
        /// </summary>
        private const string HTTP_ALARM45 = "alarm45";
        /// <summary>
        /// QUERY_STRING(キー[alarm46])
        /// </summary>
        private const string HTTP_ALARM46 = "alarm46";
        /// <summary>
        /// QUERY_STRING(キー[alarm47])
        /// </summary>
        private const string HTTP_ALARM47 = "alarm47";
        /// <summary>
        /// QUERY_STRING(キー[alarm48])
        /// </summary>
        private const string HTTP_ALARM48 = "alarm48";
        /// <summary>
        /// QUERY_STRING(キー[alarm49])
        /// </summary>
        private const string HTTP_ALARM49 = "alarm49";
        /// <summary>
        /// QUERY_STRING(キー[alarm50])
        /// </summary>
        private const string HTTP_ALARM50 = "alarm50";
        /// <summary>
        /// QUERY_STRING(キー[alarm51])
        /// </summary>
        private const string HTTP_ALARM51 = "alarm51";
        /// <summary>
        /// QUERY_STRING(キー[alarm52])
        /// </summary>
        private const string HTTP_ALARM52 = "alarm52";
        /// <summary>
        /// QUERY_STRING(キー[alarm53])
        /// </summary>
        private const string HTTP_ALARM53 = "alarm53";
        /// <summary>
        /// QUERY_STRING(キー[alarm54])
        /// </summary>
        private const string HTTP_ALARM54 = "alarm54";
        /// <summary>
        /// QUERY_STRING(キー[alarm55])
        /// </summary>
        private const string HTTP_ALARM55 = "alarm55";
        /// <summary>
        /// QUERY_STRING(キー[alarm56])
        /// </summary>
        private const string HTTP_ALARM56 = "alarm56";
        /// <summary>
        /// QUERY_STRING(キー[alarm57])
        /// </summary>
        private const string HTTP_ALARM57 = "alarm57";
        /// <summary>
        /// QUERY_STRING(キー[alarm58])
        /// </summary>
        private const string HTTP_ALARM58 = "alarm58";
        /// <summary>
        /// QUERY_STRING(キー[alarm59])
        /// </summary>
        private const string HTTP_ALARM59 = "alarm59";
        /// <summary>
        /// QUERY_STRING(キー[alarm60])
        /// </summary>
        private const string HTTP_ALARM60 = "alarm60";
        /// <summary>
        /// QUERY_STRING(キー[alarm61])
        /// </summary>
        private const string HTTP_ALARM61 = "alarm61";
        /// <summary>
        /// QUERY_STRING(キー[alarm62])
        /// </summary>
        private const string HTTP_ALARM62 = "alarm62";
        /// <summary>
        /// QUERY_STRING(キー[alarm63])
        /// </summary>
        private const string HTTP_ALARM63 = "alarm63";
        /// <summary>
        /// QUERY_STRING(キー[alarm64])
        /// </summary>
        private const string HTTP_ALARM64 = "alarm64";
        /// <summary>
        /// QUERY_STRING(キー[cam])
        /// </summary>
        private const string HTTP_CAM = "cam";
        /// <summary>
        /// QUERY_STRING(キー[off])
        /// </summary>
        private const string HTTP_CAMOFF = "off";
        /// <summary>
        /// QUERY_STRING(キー[screen])
        /// </summary>
        private const string HTTP_SCREEN = "screen";
        /// <summary>
        /// QUERY_STRING(キー[group])
        /// </summary>
        private const string HTTP_GROUP = "group";
        /// <summary>
        /// QUERY_STRING(キー[gseq])
        /// </summary>
        private const string HTTP_GSEQ = "gseq";
        /// <summary>
        /// QUERY_STRING(キー[cmdseq])
        /// </summary>
        private const string HTTP_CMDSEQ = "cmdseq";
        /// <summary>
        /// QUERY_STRING(キー[cmdseq=start])
        /// </summary>
        private const string HTTP_CMDSEQ_START = "cmdseq=start";
        /// <summary>
        /// QUERY_STRING(キー[cmdseq=pause])
        /// </summary>
        private const string HTTP_CMDSEQ_PAUSE = "cmdseq=pause";
        /// <summary>
        /// QUERY_STRING(キー[cmdseq=restart])
        /// </summary>
        private const string HTTP_CMDSEQ_RESTART = "cmdseq=restart";
        /// <summary>
        /// QUERY_STRING(キー[interval])
        /// </summary>
        private const string HTTP_INTERVAL = "interval";
        /// <summary>
        /// QUERY_STRING(キー[cmd])
        /// </summary>
        private const string HTTP_CMD = "cmd";
        /// <summary>
        /// QUERY_STRING(キー[cmd=stop])
        /// </summary>
        private const string HTTP_CMD_STOP = "cmd=stop";
        /// <summary>
        /// QUERY_STRING(キー[cmd=restart])
        /// </summary>
        private const string HTTP_CMD_RESTART = "cmd=restart";
        /// <summary>
        /// QUERY_STRING(キー[cmd=shutdown])
        /// </summary>
        private const string HTTP_CMD_SHUTDOWN = "cmd=shutdown";
        /// <summary>
        /// QUERY_STRING(キー[page])
        /// </summary>
        private const string HTTP_DUMMY = "page";

        /// <summary>
        /// 表示制御CGI
        /// </summary>
        private const string CGI_URI_DISPCTL = "/cgi-bin/dispctl";

        /// <summary>
        /// システム制御CGI
        /// </summary>
        private const string CGI_URI_SYSCTL = "/cgi-bin/sysctl";

        /// <summary>
        /// アプリケーション制御CGI
        /// </summary>
        private const string CGI_URI_APPCTL = "/cgi-bin/appctl";

        #endregion

        #region private変数
        /// <summary>
        /// 連携コマンドの解析：クラス変数
        /// </summary>
        private System.Net.HttpListenerRequest _request;

        /// <summary>
        /// HTTPプロトコルで実行するCGI種別 (DisplayControl/SystemControl/ApplicationControl)
        /// </summary>
        private HttpCgiType _httpCgiType;

        /// <summary>
        /// 解析後のHTTPステータスコード (OK/BadRequest/NotFound)
        /// </summary>
        private System.Net.HttpStatusCode _statusCode;

        /// <summary>
        /// HTTPプロトコルで実行するコマンド文字列
        /// </summary>
        private string _command;

        /// <summary>
        /// HTTPプロトコルで実行するコマンド種別
        /// </summary>
        private HttpCommandType _commandType;

        /// <summary>
        /// HTTPプロトコルの?以降のコマンド行パラメータ
        /// </summary>
        private string _parameter;

        /// <summary>
        /// 分割画面の画面数
        /// </summary>
        private int _screenCount;

        /// <summary>
        /// グループNo
        /// </summary>
        private int _groupNo;

        /// <summary>
        /// シーケンスNo
        /// </summary>
        private int _sequenceNo;

        /// <summary>
        /// 表示位置情報リスト
        /// </summary>
        private List<PosInfo> _posInfo = new List<PosInfo>();

        /// <summary>
        /// アラームフレーム情報リスト
        /// </summary>
        private List<AlarmFrameInfo> _alarmFrameInfo = new List<AlarmFrameInfo>();

        /// <summary>
        /// インターバル
        /// </summary>
        private int _interval = -1;

        /// <summary>
        /// 分割画面種類を特定するための値
        /// </summary>
        private int _judgeScreenType = -1;
        #endregion

        #region コンストラクタ

        /// <summary>
        /// Runs the whole analysis eagerly. An unrecognised path gives NotFound without the query
        /// being looked at; a recognised path whose query fails any check gives BadRequest;
        /// otherwise OK. Fields filled before a failing check keep their values, so on a BadRequest
        /// result CommandType can already read SequenceStart or Pos, and PosInfos can hold the
        /// entries parsed before the failure.
        /// </summary>
        public HttpCommandoAnalyzer(System.Net.HttpListenerRequest request)
        {
            // Debug-level trace entry only; it has no effect on the result.
            APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandoAnalyzer.HttpCommandoAnalyzer()");

            // The request is stored before both checks because each of them reads its Url.
            _request = request;

            // The path is checked first so that CheckQuery, which sets command type, CGI type and
            // the lists, only runs for one of the recognised CGI paths.
            if (CheckAbsolutePath())
            {
                if (CheckQuery())
                {
                    _statusCode = HttpStatusCode.OK;
                }
                else
                {
                    _statusCode = HttpStatusCode.BadRequest;
                }
            }
            else
            {
                _statusCode = HttpStatusCode.NotFound;
            }
        }

        #endregion

        #region プロパティ
        /// <summary>
        /// HTTPステータスコード
        /// </summary>
        public System.Net.HttpStatusCode StatusCode
        {
            get
            {
                // Set once in the constructor to OK, BadRequest or NotFound; read it before
                // relying on any other property.
                return this._statusCode;
            }
        }

        /// <summary>
        /// アクセスしたCGI種別
        /// </summary>
        public HttpCgiType CgiType
        {
            get
            {
                // Comes from the first query key, not from the CGI path, so
                // /cgi-bin/sysctl?group=5 still reports DisplayControl and cmd=stop sent to
                // dispctl reports ApplicationControl.
                return this._httpCgiType;
            }
        }

        /// <summary>
        /// コマンド文字列
        /// </summary>
        public string Command
        {
            get
            {
                // Holds the lowercased last path segment with any .cgi suffix kept, such as
                // dispctl or sysctl.cgi; it stays null when the path was rejected.
                return this._command;
            }
        }

        /// <summary>
        /// コマンド種別
        /// </summary>
        public HttpCommandType CommandType
        {
            get
            {
                // Keeps its default value when the path was rejected; several branches assign it
                // before their remaining checks, so it is only meaningful when StatusCode is OK.
                return this._commandType;
            }
        }

        /// <summary>
        /// コマンドパラメータ
        /// </summary>
        public string CommandParameter
        {
            get
            {
                // The query without its leading '?' and without a trailing page item, lowercased;
                // null when the path was rejected or when removing the page item threw.
                return this._parameter;
            }
        }

        /// <summary>
        /// 表示位置情報
        /// </summary>
        public List<PosInfo> PosInfos
        {
            get
            {
                // Returns the internal list itself rather than a copy, so changes a caller makes
                // are seen through this object. Entries are in query order, and a camera number of
                // 0 stands for off.
                return this._posInfo;
            }
        }

        /// <summary>
        ///  アラーム枠量情報
        /// </summary>
        public List<AlarmFrameInfo> AlarmFrameInfos
        {
            get
            {
                // Also the internal list, in query order; unlike positions, repeated frame numbers
                // are not rejected, so one frame can appear more than once.
                return this._alarmFrameInfo;
            }
        }


        /// <summary>
        /// 分割画面の画面数
        /// </summary>
        public int ScreenCount
        {
            get
            {
                // Set only by the screen branch, after GetScreenCount has turned a layout code
                // such as 4b into 4; it stays 0 for every other command.
                return this._screenCount;
            }
        }

        /// <summary>
        /// グループ番号
        /// </summary>
        public int GroupNo
        {
            get
            {
                // Nonzero only after a successful group command, and then in 1..99999.
                return this._groupNo;
            }
        }

        /// <summary>
        /// シーケンス番号
        /// </summary>
        public int SequenceNo
        {
            get
            {
                // Set only by the sequence-start forms, in 1..99999; it stays 0 for pause, restart
                // and all other commands.
                return this._sequenceNo;
            }
        }

        /// <summary>
        /// インターバル時間
        /// </summary>
        public int Interval
        {
            get
            {
                // Stays -1 when a sequence-start request has no interval item; an explicit
                // interval may be 0, -1 or 3..60.
                return this._interval;
            }
        }

        /// <summary>
        /// 分割画面種類を特定するための値
        /// </summary>
        public int JudgeScreenType
        {
            get
            {
                // Stays -1 unless the screen branch ran; then it holds a JudgeScreenType value for
                // a lettered layout, the parsed number itself for a plain positive count, or
                // Unkown.
                return this._judgeScreenType;
            }
        }
        
        #endregion

        #region メソッド

        /// <summary>
        /// Accepts exactly six paths: dispctl, sysctl and appctl under /cgi-bin, each with or
        /// without a .cgi suffix. On a match, segment 2 of the split path becomes the command; for
        /// /cgi-bin/dispctl.cgi the split gives "", "cgi-bin", "dispctl.cgi", so _command is
        /// dispctl.cgi. Any other path, including one with a trailing slash or extra segments,
        /// returns false, and an exception such as a null Url is also turned into false; the
        /// constructor maps both to NotFound.
        /// </summary>
        private bool CheckAbsolutePath()
        {
            APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandoAnalyzer.CheckAbsolutePath()");

            try
            {
                // Lowercasing here means _command is always stored in lowercase, whatever case the
                // client used.
                string absPath = _request.Url.AbsolutePath.ToLower();

                if (
                    (String.Compare(absPath, CGI_URI_DISPCTL, true) == 0) ||
                    (String.Compare(absPath, CGI_URI_DISPCTL + ".cgi", true) == 0) ||
                    (String.Compare(absPath, CGI_URI_SYSCTL, true) == 0) ||
                    (String.Compare(absPath, CGI_URI_SYSCTL + ".cgi", true) == 0) ||
                    (String.Compare(absPath, CGI_URI_APPCTL, true) == 0) ||
                    (String.Compare(absPath, CGI_URI_APPCTL + ".cgi", true) == 0)
                   )
                {
                    //コマンドの取得
                    string[] pathSegments = absPath.Split('/');
                    // Index 2 exists for every accepted path, because each of them has exactly two
                    // slashes and therefore three segments.
                    _command = pathSegments[2];

                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 画面番号として指定された値から分割画面種類を特定するための値をメンバ変数に格納する
        /// </summary>
        /// <param name="screenNo">画面番号として指定された値</param>
        /// <returns>画面数</returns>
        private string GetScreenCount(string screenNo)
        {
            // Plain counts pass through unchanged; only the lettered layout codes in the switch
            // below are rewritten to their digit.
            string screenCount = screenNo;

            // Each lettered code names one layout variant: its digit is the window count returned
            // to the caller and its letter picks the JudgeScreenType stored in _judgeScreenType.
            // For example 3b returns "3" and stores ThreeScreenTop3Left1Right2, and 7a returns "7"
            // and stores SevenScreenT1L1R3B2.
            switch (screenNo)
            { 
                case "2a":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.TwoScreenLeft1Right2;
                    screenCount = "2";
                    break;
                case "2b":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.TwoScreenLeft2Right1;
                    screenCount = "2";
                    break;
                case "3a":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.ThreeScreenTop1Left2Right3;
                    screenCount = "3";
                    break;
                case "3b":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.ThreeScreenTop3Left1Right2;
                    screenCount = "3";
                    break;
                case "3c":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.ThreeScreenTop2Left3Right1;
                    screenCount = "3";
                    break;
                case "4a":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.FourScreenLefT1Right23;
                    screenCount = "4";
                    break;
                case "4b":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.FourScreenLeft2Right13;
                    screenCount = "4";
                    break;
                case "4c":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.FourScreenLeft13Right2;
                    screenCount = "4";
                    break;
                case "4d":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.FourScreenLeft23Right1;
                    screenCount = "4";
                    break;
                case "4e":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.FourScreenT13B2;
                    screenCount = "4";
                    break;
                case "6a":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.SixScreenTop2Left1Right3Bottom1;
                    screenCount = "6";
                    break;
                case "6b":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.SixScreenLeft2Right4;
                    screenCount = "6";
                    break;
                case "6c":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.SixScreenLeft4Right2;
                    screenCount = "6";
                    break;
                case "7a":
                    _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.SevenScreenT1L1R3B2;
                    screenCount = "7";
                    break;
                // Any other text is returned as it came. A positive number such as 9 is returned
                // as "9" and also stored as _judgeScreenType = 9; zero, a negative number or
                // non-numeric text stores Unkown, and for non-numeric text the caller's
                // Int32.Parse of the returned value then throws, which CheckQuery turns into
                // false.
                default:
                    int number;
                    // TryParse leaves number at 0 when parsing fails, so failed parses fall into
                    // the Unkown branch together with zero.
                    int.TryParse(screenNo, out number);
                    if (number > 0)
                    { 
                        _judgeScreenType = number;
                    }
                    else
                    {
                        _judgeScreenType = (int)WindowPositionManager.JudgeScreenType.Unkown;
                    }
                    break;
            }
                


            return screenCount;
        }

        /// <summary>
        /// CGIへ指定のクエリー情報を判定する
        /// </summary>
        /// <returns>クエリー解析正常/異常</returns>
        private bool CheckQuery()
        {
            APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandoAnalyzer.CheckQuery()");

            // Everything below runs inside one try, so an exception from any helper (Int32.Parse
            // on bad digits or overflow, Substring on a short key, indexing past the end of a
            // split array) ends the analysis with false.
            try
            {
                //コマンド行パラメータ(QUERY_STRING)の取得
                _parameter = RemovesDummyParameter(_request.Url.Query);
                // Lowercasing happens after the page item was removed, whose key match is
                // case-insensitive, so PAGE=1 is removed too. From here on keys are compared as
                // exact lowercase strings.
                _parameter = _parameter.ToLower();

                //パラメータの配列化
                string[] query = _parameter.TrimStart('?').Split('&');
                // Only the first item's key chooses the command; the remaining items are validated
                // inside the chosen branch. For an empty query the single item is empty, its key
                // is empty and the default branch rejects it.
                string[] arg = query[0].Split('=');

                //連携コマンド(CGIに指定された引数により)解析
                switch (arg[0])
                {
                    // Positions 17..64 as the first key require the MultiPicture option; without
                    // it the request is rejected and CommandType is set back to None.
                    case HTTP_POS17:
                    case HTTP_POS18:
                    case HTTP_POS19:
                    case HTTP_POS20:
                    case HTTP_POS21:
                    case HTTP_POS22:
                    case HTTP_POS23:
                    case HTTP_POS24:
                    case HTTP_POS25:
                    case HTTP_POS26:
                    case HTTP_POS27:
                    case HTTP_POS28:
                    case HTTP_POS29:
                    case HTTP_POS30:
                    case HTTP_POS31:
                    case HTTP_POS32:
                    case HTTP_POS33:
                    case HTTP_POS34:
                    case HTTP_POS35:
                    case HTTP_POS36:
                    case HTTP_POS37:
                    case HTTP_POS38:
                    case HTTP_POS39:
                    case HTTP_POS40:
                    case HTTP_POS41:
                    case HTTP_POS42:
                    case HTTP_POS43:
                    case HTTP_POS44:
                    case HTTP_POS45:
                    case HTTP_POS46:
                    case HTTP_POS47:
                    case HTTP_POS48:
                    case HTTP_POS49:
                    case HTTP_POS50:
                    case HTTP_POS51:
                    case HTTP_POS52:
                    case HTTP_POS53:
                    case HTTP_POS54:
                    case HTTP_POS55:
                    case HTTP_POS56:
                    case HTTP_POS57:
                    case HTTP_POS58:
                    case HTTP_POS59:
                    case HTTP_POS60:
                    case HTTP_POS61:
                    case HTTP_POS62:
                    case HTTP_POS63:
                    case HTTP_POS64:
                        if (ConstantManager.OptionList.Contains(LicenceKeyManage.OptionFunction.MultiPicture) == false)
                        {
                            _commandType = HttpCommandType.None;
                            return false;
                        }
                        // CGI and command type are set before the items are parsed, so they
                        // already hold DisplayControl and Pos if a later item fails.
                        _httpCgiType = HttpCgiType.DisplayControl;
                        _commandType = HttpCommandType.Pos;

                        // Every item, the first included, must be a posN=value pair; any other
                        // item, such as screen=4 or cmd=stop, fails CheckPosQuery and rejects the
                        // whole request, leaving the entries already added in _posInfo.
                        for (int index = 0; index < query.Length; index++)
                        {
                            if (CheckPosQuery(query[index], out int pos, out int camera))
                            {
                                _posInfo.Add(new PosInfo(pos, camera));
                            }
                            else
                            {
                                return false;
                            }
                        }

                        // カメラ番号の判定、復写が許せないか

                        for (int i = 0; i < _posInfo.Count; i++)
                        {
                            for (int j = i + 1; j < _posInfo.Count; j++)
                            {
                                // Pairwise check in O(n²): the same position twice, as in
                                // pos3=cam1&pos3=cam2, is rejected. Positions are compared as
                                // parsed numbers, so a later pos03 counts as a duplicate of pos3.
                                if (_posInfo[i].position == _posInfo[j].position)
                                {
                                    return false;
                                }
                            }
                        }

                        for (int i = 0; i < _posInfo.Count; i++)
                        {
                            for (int j = i + 1; j < _posInfo.Count; j++)
                            {
                                // A camera may be used only once, but 0 (off) may repeat, so
                                // pos1=off&pos2=off is accepted while pos1=cam5&pos2=cam5 is
                                // rejected.
                                if ((_posInfo[i].camereNo == _posInfo[j].camereNo) && (_posInfo[i].camereNo != 0))
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    // Positions 1..16 as the first key need no license, but CheckPosNo still
                    // limits every item to 16 without MultiPicture, so pos1=cam1&pos20=cam2 is
                    // rejected when it reaches the second item.
                    case HTTP_POS1:
                    case HTTP_POS2:
                    case HTTP_POS3:
                    case HTTP_POS4:
                    case HTTP_POS5:
                    case HTTP_POS6:
                    case HTTP_POS7:
                    case HTTP_POS8:
                    case HTTP_POS9:
                    case HTTP_POS10:
                    case HTTP_POS11:
                    case HTTP_POS12:
                    case HTTP_POS13:
                    case HTTP_POS14:
                    case HTTP_POS15:
                    case HTTP_POS16:
                        _httpCgiType = HttpCgiType.DisplayControl;
                        _commandType = HttpCommandType.Pos;

                        // Same item loop and the same position and camera duplicate checks as the
                        // 17..64 branch above.
                        for (int index = 0; index < query.Length; index++)
                        {
                            if (CheckPosQuery(query[index], out int pos, out int camera))
                            {
                                _posInfo.Add(new PosInfo(pos, camera));
                            }
                            else
                            {
                                return false;
                            }
                        }

                        // カメラ番号の判定、復写が許せないか

                        for (int i = 0; i < _posInfo.Count; i++)
                        {
                            for (int j = i + 1; j < _posInfo.Count; j++)
                            {
                                if (_posInfo[i].position == _posInfo[j].position)
                                {
                                    return false;
                                }
                            }
                        }

                        for (int i = 0; i < _posInfo.Count; i++)
                        {
                            for (int j = i + 1; j < _posInfo.Count; j++)
                            {
                                if ((_posInfo[i].camereNo == _posInfo[j].camereNo) && (_posInfo[i].camereNo != 0))
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    // A screen request is screen=N followed by exactly N items pos1..posN in that
                    // order, e.g. screen=2a&pos1=cam4&pos2=off gives two windows, camera 4 in the
                    // first and the second off.
                    case HTTP_SCREEN:
                        _httpCgiType = HttpCgiType.DisplayControl;
                        _commandType = HttpCommandType.Screen;

                        
                        // arg[1] is the text after screen=; a bare screen key without '=' makes
                        // this index throw. GetScreenCount also sets _judgeScreenType as a side
                        // effect before any other check.
                        arg[1] = GetScreenCount(arg[1]);
                        // The count must equal the number of items after the first, so screen=4
                        // followed by three positions is rejected here before CheckNumberOfScreens
                        // runs.
                        if (Int32.Parse(arg[1]) != query.Length - 1)
                        {
                            return false;
                        }

                        // Only counts in CheckNumberOfScreens' list pass, so screen=8 followed by
                        // eight positions is still rejected.
                        if (CheckNumberOfScreens(Int32.Parse(arg[1])))
                        {
                            _screenCount = Int32.Parse(arg[1]);
                        }
                        else
                        {
                            return false;
                        }

                        // Starts at 1 to skip the screen item, and each item's position must equal
                        // its index, so positions have to be listed as pos1, pos2, and so on with
                        // none missing or reordered.
                        for (int index = 1; index < query.Length; index++)
                        {
                            if (CheckPosQuery(query[index], out int pos, out int camera))
                            {
                                if (pos == index)
                                {
                                    PosInfo posInfo = new PosInfo(pos, camera);
                                    _posInfo.Add(posInfo);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }

                        // POSNoの重複は考慮しない(先にあるものを表示した後に上書きで表示)
                        // カメラ番号の判定、復写が許せないか

                        for (int i = 0; i < _posInfo.Count; i++)
                        {
                            for (int j = i + 1; j < _posInfo.Count; j++)
                            {
                                // Positions cannot repeat here because of the index rule, so only
                                // cameras are compared, and off (0) may again appear more than
                                // once.
                                if ((_posInfo[i].camereNo == _posInfo[j].camereNo) && (_posInfo[i].camereNo != 0))
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    // Group takes exactly one item, group=N with N in 1..99999; non-numeric or
                    // overflowing N throws and the request ends as BadRequest.
                    case HTTP_GROUP:
                        if (query.Length != 1)
                        {
                            return false;
                        }
                        else
                        {
                            _httpCgiType = HttpCgiType.DisplayControl;
                            _commandType = HttpCommandType.Group;

                            if (CheckGroupNo(Int32.Parse(arg[1])))
                            {
                                _groupNo = Int32.Parse(arg[1]);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;
                    case HTTP_GSEQ:
                    case HTTP_CMDSEQ:
                    case HTTP_INTERVAL:
                        // The three sequence keys share one branch because a start request may
                        // list its items in any order; the inner switch dispatches again on the
                        // same first key.
                        _httpCgiType = HttpCgiType.DisplayControl;
                        switch (arg[0])
                        {
                            // cmdseq=pause and cmdseq=restart must stand alone. cmdseq=start must
                            // be followed by a gseq item and may also carry an interval item in
                            // either order, e.g. cmdseq=start&interval=10&gseq=3 gives sequence 3
                            // with interval 10.
                            case HTTP_CMDSEQ:
                                // The whole first item is compared, so the value after cmdseq=
                                // must be exactly pause, restart or start.
                                if (String.Compare(query[0], HTTP_CMDSEQ_PAUSE, true) == 0)
                                {
                                    if (query.Length == 1)
                                    {
                                        _commandType = HttpCommandType.SequencePause;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (String.Compare(query[0], HTTP_CMDSEQ_RESTART, true) == 0)
                                {
                                    if (query.Length == 1)
                                    {
                                        _commandType = HttpCommandType.SequenceRestart;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (String.Compare(query[0], HTTP_CMDSEQ_START, true) == 0)
                                {
                                    // CommandType is set before the remaining items are checked,
                                    // so a rejected start request can still report SequenceStart.
                                    _commandType = HttpCommandType.SequenceStart;
                                    if (query.Length == 2)
                                    {
                                        string[] cmd = query[1].Split('=');
                                        if (cmd[0] == HTTP_GSEQ)
                                        {
                                            if (CheckSequenceNo(Int32.Parse(cmd[1])))
                                            {
                                                _sequenceNo = Int32.Parse(cmd[1]);
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else if (query.Length == 3)
                                    {
                                        // With three items the second one decides the order: gseq
                                        // then interval, or interval then gseq; anything else in
                                        // second place is rejected.
                                        string[] cmd = query[1].Split('=');
                                        if (cmd[0] == HTTP_GSEQ)
                                        {
                                            if (CheckSequenceNo(Int32.Parse(cmd[1])))
                                            {
                                                _sequenceNo = Int32.Parse(cmd[1]);

                                                string[] arg1 = query[2].Split('=');
                                                if (arg1[0] == HTTP_INTERVAL)
                                                {
                                                    if (CheckInterval(Int32.Parse(arg1[1])))
                                                    {
                                                        _interval = Int32.Parse(arg1[1]);
                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else if (cmd[0] == HTTP_INTERVAL)
                                        {
                                            if (CheckInterval(Int32.Parse(cmd[1])))
                                            {
                                                _interval = Int32.Parse(cmd[1]);

                                                string[] arg1 = query[2].Split('=');
                                                if (arg1[0] == HTTP_GSEQ)
                                                {
                                                    if (CheckSequenceNo(Int32.Parse(arg1[1])))
                                                    {
                                                        _sequenceNo = Int32.Parse(arg1[1]);
                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        // cmdseq=start on its own, or with more than two further
                                        // items, ends here, so a start request always carries a
                                        // sequence number.
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Any other cmdseq value, such as cmdseq=stop, is rejected.
                                    return false;
                                }
                                break;
                            // gseq first: either gseq=N&cmdseq=start, or three items with
                            // cmdseq=start in second or third place and the interval item in the
                            // remaining place.
                            case HTTP_GSEQ:
                                _commandType = HttpCommandType.SequenceStart;
                                if (query.Length == 2)
                                {
                                    string[] cmd = query[0].Split('=');
                                    if (CheckSequenceNo(Int32.Parse(cmd[1])))
                                    {
                                        _sequenceNo = Int32.Parse(cmd[1]);

                                        // With two items the second must be exactly cmdseq=start;
                                        // otherwise the request is rejected even though
                                        // _sequenceNo has already been stored.
                                        if (String.Compare(query[1], HTTP_CMDSEQ_START, true) != 0)
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (query.Length == 3)
                                {
                                    string[] cmd = query[0].Split('=');
                                    if (CheckSequenceNo(Int32.Parse(cmd[1])))
                                    {
                                        _sequenceNo = Int32.Parse(cmd[1]);

                                        // Example: gseq=2&cmdseq=start&interval=5 takes this path
                                        // and yields sequence 2 with interval 5.
                                        if (String.Compare(query[1], HTTP_CMDSEQ_START, true) == 0)
                                        {
                                            string[] arg1 = query[2].Split('=');
                                            if (arg1[0] == HTTP_INTERVAL)
                                            {
                                                if (CheckInterval(Int32.Parse(arg1[1])))
                                                {
                                                    _interval = Int32.Parse(arg1[1]);
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else if (String.Compare(query[2], HTTP_CMDSEQ_START, true) == 0)
                                        {
                                            string[] arg1 = query[1].Split('=');
                                            if (arg1[0] == HTTP_INTERVAL)
                                            {
                                                if (CheckInterval(Int32.Parse(arg1[1])))
                                                {
                                                    _interval = Int32.Parse(arg1[1]);
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }

                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                            // interval first is accepted only with three items: interval=M
                            // followed by cmdseq=start and gseq=N in either order;
                            // interval=5&cmdseq=start without a gseq item is rejected.
                            case HTTP_INTERVAL:
                                _commandType = HttpCommandType.SequenceStart;
                                if (query.Length == 3)
                                {
                                    string[] cmd = query[0].Split('=');
                                    if (CheckInterval(Int32.Parse(cmd[1])))
                                    {
                                        _interval = Int32.Parse(cmd[1]);
                                    }
                                    else
                                    {
                                        return false;
                                    }

                                    // arg1 takes whichever of the last two items is not
                                    // cmdseq=start, and that item must then be the gseq item.
                                    string[] arg1;
                                    if (String.Compare(query[1], HTTP_CMDSEQ_START, true) == 0)
                                    {
                                        arg1 = query[2].Split('=');
                                    }
                                    else if (String.Compare(query[2], HTTP_CMDSEQ_START, true) == 0)
                                    {
                                        arg1 = query[1].Split('=');
                                    }
                                    else
                                    {
                                        return false;
                                    }

                                    if (arg1[0] == HTTP_GSEQ)
                                    {
                                        if (CheckSequenceNo(Int32.Parse(arg1[1])))
                                        {
                                            _sequenceNo = Int32.Parse(arg1[1]);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                        }
                        break;
                    // cmd takes a single item: stop maps to ApplicationControl, restart and
                    // shutdown to SystemControl. The CGI path is not compared with the command, so
                    // these are accepted on any of the six recognised paths.
                    case HTTP_CMD:
                        if (query.Length == 1)
                        {
                            if (String.Compare(query[0], HTTP_CMD_STOP, true) == 0)
                            {
                                _httpCgiType = HttpCgiType.ApplicationControl;
                                _commandType = HttpCommandType.ApplicationStop;

                            }
                            else if (String.Compare(query[0], HTTP_CMD_RESTART, true) == 0)
                            {
                                _httpCgiType = HttpCgiType.SystemControl;
                                _commandType = HttpCommandType.SystemRestart;

                            }
                            else if (String.Compare(query[0], HTTP_CMD_SHUTDOWN, true) == 0)
                            {
                                _httpCgiType = HttpCgiType.SystemControl;
                                _commandType = HttpCommandType.SystemShutdown;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                        break;
 
                    // Alarm frames 1..16 as the first key need no license; every item must be an
                    // alarmN=value pair checked by CheckAlarmFrameQuery, and repeated frame
                    // numbers are accepted.
                    case HTTP_ALARM1:
                        case HTTP_ALARM2:
                        case HTTP_ALARM3:
                        case HTTP_ALARM4:
                        case HTTP_ALARM5:
                        case HTTP_ALARM6:
                        case HTTP_ALARM7:
                        case HTTP_ALARM8:
                        case HTTP_ALARM9:
                        case HTTP_ALARM10:
                        case HTTP_ALARM11:
                        case HTTP_ALARM12:
                        case HTTP_ALARM13:
                        case HTTP_ALARM14:
                        case HTTP_ALARM15:
                        case HTTP_ALARM16:
                        _httpCgiType = HttpCgiType.DisplayControl;
                        _commandType = HttpCommandType.AlarmFrame;

                        for (int index = 0; index < query.Length; index++)
                        {
                            uint color;
                            bool effect;

                            if (CheckAlarmFrameQuery(query[index], out int alarm, out color, out effect))
                            {
                                // Entries are added in query order, so with repeated frames the
                                // list keeps all of them and their order decides which comes
                                // later.
                                _alarmFrameInfo.Add(new AlarmFrameInfo(alarm, color, effect));
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;
                    // Alarm frames 17..64 as the first key require MultiPicture, in the same way
                    // as positions 17..64.
                    case HTTP_ALARM17:
                    case HTTP_ALARM18:
                    case HTTP_ALARM19:
                    case HTTP_ALARM20:
                    case HTTP_ALARM21:
                    case HTTP_ALARM22:
                    case HTTP_ALARM23:
                    case HTTP_ALARM24:
                    case HTTP_ALARM25:
                    case HTTP_ALARM26:
                    case HTTP_ALARM27:
                    case HTTP_ALARM28:
                    case HTTP_ALARM29:
                    case HTTP_ALARM30:
                    case HTTP_ALARM31:
                    case HTTP_ALARM32:
                    case HTTP_ALARM33:
                    case HTTP_ALARM34:
                    case HTTP_ALARM35:
                    case HTTP_ALARM36:
                    case HTTP_ALARM37:
                    case HTTP_ALARM38:
                    case HTTP_ALARM39:
                    case HTTP_ALARM40:
                    case HTTP_ALARM41:
                    case HTTP_ALARM42:
                    case HTTP_ALARM43:
                    case HTTP_ALARM44:
                    case HTTP_ALARM45:
                    case HTTP_ALARM46:
                    case HTTP_ALARM47:
                    case HTTP_ALARM48:
                    case HTTP_ALARM49:
                    case HTTP_ALARM50:
                    case HTTP_ALARM51:
                    case HTTP_ALARM52:
                    case HTTP_ALARM53:
                    case HTTP_ALARM54:
                    case HTTP_ALARM55:
                    case HTTP_ALARM56:
                    case HTTP_ALARM57:
                    case HTTP_ALARM58:
                    case HTTP_ALARM59:
                    case HTTP_ALARM60:
                    case HTTP_ALARM61:
                    case HTTP_ALARM62:
                    case HTTP_ALARM63:
                    case HTTP_ALARM64:
                        if (ConstantManager.OptionList.Contains(LicenceKeyManage.OptionFunction.MultiPicture) == false)
                        {
                            _commandType = HttpCommandType.None;
                            return false;
                        }
                        _httpCgiType = HttpCgiType.DisplayControl;
                        _commandType = HttpCommandType.AlarmFrame;

                        for (int index = 0; index < query.Length; index++)
                        {
                            uint color;
                            bool effect;

                            if (CheckAlarmFrameQuery(query[index], out int alarm, out color, out effect))
                            {
                                _alarmFrameInfo.Add(new AlarmFrameInfo(alarm, color, effect));
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;
                    // Any other first key, including bare pos or alarm and the empty key of an
                    // empty query, is rejected with CommandType None.
                    default:
                        _commandType = HttpCommandType.None;
                        return false;
                }

                // Reached only when the chosen branch finished all of its checks; the constructor
                // then reports OK.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged at debug level and turned into false, which the
                // constructor reports as BadRequest.
                APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandoAnalyzer.CheckPosQuery() Err=" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 表示位置とカメラ番号をアクセス指定のクエリー情報から解析を行う
        /// </summary>
        /// <param name="posQuery">プロバイダからアクセスした指定のクエリー情報</param>
        /// <param name="posNo">表示位置</param>
        /// <param name="cameraNo">カメラ番号</param>
        /// <returns></returns>
        private bool CheckPosQuery(string posQuery, out int posNo, out int cameraNo)
        {
            APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandoAnalyzer.CheckPosQuery()");

            // Outputs start at 0 so they hold defined values on every early return.
            posNo = 0;
            cameraNo = 0;
            // An item without '=' or with more than one '=' splits into a count other than 2 and
            // is rejected.
            string[] parameter = posQuery.Split('=');

            if (parameter.Length != 2)
            {
                return false;
            }

            // The key must start with pos; a key shorter than three characters makes Substring
            // throw, and that exception reaches CheckQuery's catch. The rest of the key is the
            // position number, so pos12 gives 12, while a bare pos leaves empty text and
            // Int32.Parse throws.
            if (String.Compare(parameter[0].Substring(0, 3), HTTP_POS, true) == 0)
            {
                if (CheckPosNo(Int32.Parse(parameter[0].Remove(0, 3))))
                {
                    posNo = Int32.Parse(parameter[0].Remove(0, 3));
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // The value is either camN with N in 1..99999, giving that camera, or exactly off,
            // giving camera 0; pos3=cam42 yields position 3 and camera 42. A value shorter than
            // three characters makes Substring throw.
            if (String.Compare(parameter[1].Substring(0, 3), HTTP_CAM, true) == 0)
            {
                if (CheckCamNo(Int32.Parse(parameter[1].Remove(0, 3))))
                {
                    cameraNo = Int32.Parse(parameter[1].Remove(0, 3));
                }
                else
                {
                    return false;
                }
            }
            else if (parameter[1] == HTTP_CAMOFF)
            {
                cameraNo = 0;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// アラーム枠色をアクセス指定のクエリー情報から解析を行う
        /// </summary>
        /// <param name="frameQuery">プロバイダからアクセスした指定のクエリー情報</param>
        /// <param name="frameNo">枠位置</param>
        /// <param name="frameColor">枠の色情報</param>
        /// <param name="frameEffect">枠視認効果の有無</param>
        /// <returns></returns>
        private bool CheckAlarmFrameQuery(string frameQuery, out int frameNo, out uint frameColor, out bool frameEffect)
        {
            APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandoAnalyzer.CheckAlarmFrameQuery()");

            frameNo = 0;
            frameColor = 0;
            frameEffect = false;
            // Same key=value shape as CheckPosQuery, with exactly one '=' required.
            string[] parameter = frameQuery.Split('=');

            if (parameter.Length != 2)
            {
                return false;
            }

            // The key must start with alarm and its number uses CheckPosNo, so alarm frames share
            // the position limit of 16, or 64 with MultiPicture; alarm7 gives frame 7.
            if (String.Compare(parameter[0].Substring(0, 5), HTTP_ALARM, true) == 0)
            {
                if (CheckPosNo(Int32.Parse(parameter[0].Remove(0, 5))))
                {
                    frameNo = Int32.Parse(parameter[0].Remove(0, 5));
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // off switches the frame effect off and leaves the color at 0.
            if (parameter[1] == HTTP_CAMOFF)
            {
                frameEffect = false;
            }
            else
            {
                // Otherwise the value must begin with the literal text %23, the percent-encoded
                // '#', followed by a hexadecimal color: alarm2=%23ff0000 gives color 0xFF0000
                // (16711680) with the effect on. A value where %23 is missing or not at the start
                // is rejected.
                int indexOf = parameter[1].IndexOf("%23");
                if (indexOf == 0)
                {
                    // Conversion errors, such as non-hex digits or more digits than fit in 32
                    // bits, are caught here, logged and returned as false rather than reaching
                    // CheckQuery's handler.
                    try
                    {
                        string strColor = parameter[1].Substring(indexOf + 3);
                        frameColor = Convert.ToUInt32(strColor, 16);
                        frameEffect = true;
                    }
                    catch (Exception ex)
                    {
                        APLog.Print("TRACE", APLog.LogLevel.Debug, "HttpCommandoAnalyzer.CheckAlarmFrameQuery() data=" + parameter[1] + " ★Exception = " + ex.ToString());
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 表示位置の正当性確認
        /// </summary>
        /// <param name="posNo">表示位置</param>
        /// <returns>チェック結果</returns>
        private bool CheckPosNo(int posNo)
        {
            // The starting value is replaced on both paths below: 64 with MultiPicture, 16
            // without.
            int maximumScreenCount = 1;

            if (ConstantManager.OptionList.Contains(LicenceKeyManage.OptionFunction.MultiPicture))
            {
                maximumScreenCount = 64;
            }
            else
            {
                maximumScreenCount = 16;
            }

            // Inclusive range 1..max, so position 17 passes only with MultiPicture and 0 never
            // passes.
            if ((posNo >= 1) && (posNo <= maximumScreenCount))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// カメラ番号の正当性確認
        /// </summary>
        /// <param name="camNo">カメラ番号</param>
        /// <returns>チェック結果</returns>
        private bool CheckCamNo(int camNo)
        {
            // Cameras 1..99999; 0 is not accepted here because off is handled separately in
            // CheckPosQuery.
            if ((camNo >= 1) && (camNo <= 99999))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 分割画面数の正当性確認
        /// </summary>
        /// <param name="numberOfScreens">画面分割数</param>
        /// <returns>チェック結果</returns>
        private bool CheckNumberOfScreens(int numberOfScreens)
        {
            // With MultiPicture the allowed counts add 25, 36, 49 and 64 to the shared list 1–7,
            // 9, 10, 13 and 16; counts such as 8, 11, 12, 14 and 15 are never accepted.
            if (ConstantManager.OptionList.Contains(LicenceKeyManage.OptionFunction.MultiPicture))
            {
                switch (numberOfScreens)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 9:
                    case 10:
                    case 13:
                    case 16:
                    case 25:
                    case 36:
                    case 49:
                    case 64:
                        return true;
                }
                return false;
            }
            else
            {
                switch (numberOfScreens)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 9:
                    case 10:
                    case 13:
                    case 16:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// グループ番号の正当性確認
        /// </summary>
        /// <param name="groupNo">グループ番号</param>
        /// <returns>チェック結果</returns>
        private bool CheckGroupNo(int groupNo)
        {
            // Inclusive range 1..99999; 0 and negative numbers fail.
            if ((groupNo >= 1) && (groupNo <= 99999))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// シーケンス番号の正当性確認
        /// </summary>
        /// <param name="sequenceNo">シーケンス番号</param>
        /// <returns>チェック結果</returns>
        private bool CheckSequenceNo(int sequenceNo)
        {
            // Inclusive range 1..99999, the same bounds as group and camera numbers.
            if ((sequenceNo >= 1) && (sequenceNo <= 99999))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// インターバルの正当性確認
        /// </summary>
        /// <param name="interval">インターバル</param>
        /// <returns>チェック結果</returns>
        private bool CheckInterval(int interval)
        {
            // Accepts 3..60 plus the two single values 0 and -1; 1, 2 and anything above 60 fail.
            // -1 is also the field's starting value when no interval item is given.
            if (((interval >= 3) && (interval <= 60)) || (interval == -1) || (interval == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// パラメータからdummyパラメータ(page=******)を除く
        /// </summary>
        /// <param name="query">コマンド行全文</param>
        /// <returns>コマンドパラメータ</returns>
        private string RemovesDummyParameter(string query)
        {
            string parameters = "";

            // Url.Query begins with '?' when a query is present; trimming it lets the first item
            // be split like the others.
            query = query.TrimStart('?');

            string[] querys = query.Split('&');

            // Only the last item is examined, so a page item anywhere else stays in the query and
            // later fails as an unknown first key or as an invalid pos or alarm item.
            string[] pages = querys[querys.Length - 1].Split('=');

            if (String.Compare(pages[0], HTTP_DUMMY, true) == 0)
            {
                // The page value must parse as a long; otherwise the exception reaches
                // CheckQuery's catch and the request becomes BadRequest. A page item without '='
                // throws on the index instead.
                long page = long.Parse(pages[1]);

                // Rebuilds every item except the last: pos1=cam1&pos2=cam2&page=7 becomes
                // pos1=cam1&pos2=cam2. When page was the only item the result is empty, and
                // CheckQuery then rejects it.
                for (int i = 0; i < querys.Length - 1; i++)
                {
                    parameters += (querys[i] + "&");
                }

                // "&"を削除
                parameters = parameters.TrimEnd('&');
            }
            else
            {
                // Without a trailing page item the trimmed query is returned unchanged, in its
                // original case; CheckQuery lowercases it afterwards.
                parameters = query;
            }

            return parameters;
        }

        #endregion
    }
}
