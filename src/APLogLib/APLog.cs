/*
 * Appends one tab-separated line per call to a per-day file in a log folder under the application
 * base directory, and creates that folder when it is missing. The line holds a timestamp with
 * milliseconds, the level name, the category and the message. One static lock serializes writes
 * from threads in the process. I/O and permission failures are swallowed, so callers never see
 * them. PrintEx prefixes the caller's type and method name and then goes through Print.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Lorvolin.Bus.Asx.FW.APLogLib
{
    /// <summary>
    /// アプリケーションログ出力クラス
    /// 1回の呼び出しで、時刻・レベル・カテゴリ・メッセージを1行としてログファイルに追記する
    /// </summary>
    public static class APLog
    {
        /// <summary>ログレベル</summary>
        public enum LogLevel
        {
            Debug,
            Information,
            Error
        }

        /// <summary>書き込み同期用オブジェクト</summary>
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// ログを出力する
        /// </summary>
        public static void Print(string category, LogLevel level, string message)
        {
            // ログファイル：実行フォルダのlog\APLog_yyyyMMdd.log
            string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log"), "APLog_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The level is written by its enum name, so LogLevel.Error appears as Error.
            string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "\t" + level + "\t" + category + "\t" + message + Environment.NewLine;
            lock (_syncRoot)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line, Encoding.UTF8);
                }
                catch (IOException)
                {
                    // ログ出力の失敗で呼び出し元の処理を止めない
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// 呼び出し元のクラス名・メソッド名を付けてログを出力する
        /// </summary>
        public static void PrintEx(string category, LogLevel level, string message)
        {
            // Frame 1 is the direct caller of PrintEx, so a call made from Foo.Bar logs "Foo.Bar()
            // " followed by the message.
            var method = new StackFrame(1).GetMethod();
            Print(category, level, method.DeclaringType.Name + "." + method.Name + "() " + message);
        }
    }
}
