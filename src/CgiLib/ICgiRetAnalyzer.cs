using System.Net;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// CGI応答の解析プラグイン（CGI定義の analyser で指定）
    /// </summary>
    public interface ICgiRetAnalyzer
    {
        /// <summary>応答を解析する</summary>
        /// <param name="response">応答文字列</param>
        /// <param name="status">HTTPステータス</param>
        /// <param name="isComErr">認証方式の不一致</param>
        object Analyze(string response, HttpStatusCode status, bool isComErr);
    }

    /// <summary>
    /// ダウンロードCGI応答の解析プラグイン（CGI定義の analyser で指定）
    /// </summary>
    public interface ICgiDlRetAnalyzer
    {
        /// <summary>応答を解析する</summary>
        /// <param name="response">応答文字列</param>
        /// <param name="data">受信データ</param>
        /// <param name="status">HTTPステータス</param>
        /// <param name="isComErr">認証方式の不一致</param>
        object Analyze(string response, byte[] data, HttpStatusCode status, bool isComErr);
    }
}
