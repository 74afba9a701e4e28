/*
 * Declares the enums used by the linked HTTP commands: the CGI that a command goes to, the command
 * kind, and the screen layout codes.
 */
namespace Lorvolin.Bus.Asx.FW.HttpCommandLib
{
    /// <summary>
    /// 連携コマンドのCGI種別
    /// </summary>
    public enum HttpCgiType
    {
        /// <summary>表示制御(/cgi-bin/dispctl)</summary>
        DisplayControl,
        /// <summary>システム制御(/cgi-bin/sysctl)</summary>
        SystemControl,
        /// <summary>アプリケーション制御(/cgi-bin/appctl)</summary>
        ApplicationControl
    }

    /// <summary>
    /// 連携コマンド種別
    /// </summary>
    public enum HttpCommandType
    {
        /// <summary>
        /// With no explicit values, None is 0 and AlarmFrame is 10; a member inserted in the middle
        /// changes the number of every member after it.
        /// </summary>
        None,
        Pos,
        Screen,
        Group,
        SequencePause,
        SequenceRestart,
        SequenceStart,
        ApplicationStop,
        SystemRestart,
        SystemShutdown,
        AlarmFrame
    }

    /// <summary>
    /// 画面配置
    /// </summary>
    public static class WindowPositionManager
    {
        /// <summary>
        /// 画面分割のレイアウト種別。画面数(1～64)と同じ値で受け渡されるため、レイアウトは101以降の値とする
        /// </summary>
        public enum JudgeScreenType
        {
            /// <summary>
            /// -1 lies outside both the screen counts 1 to 64 and the layout codes.
            /// </summary>
            Unkown = -1,
            /// <summary>
            /// Later members count up by one from here, so FourScreenT13B2 is 110 and
            /// SevenScreenT1L1R3B2 is 114; a new layout must go at the end to keep these numbers.
            /// </summary>
            TwoScreenLeft1Right2 = 101,
            TwoScreenLeft2Right1,
            ThreeScreenTop1Left2Right3,
            ThreeScreenTop3Left1Right2,
            ThreeScreenTop2Left3Right1,
            FourScreenLefT1Right23,
            FourScreenLeft2Right13,
            FourScreenLeft13Right2,
            FourScreenLeft23Right1,
            FourScreenT13B2,
            SixScreenTop2Left1Right3Bottom1,
            SixScreenLeft2Right4,
            SixScreenLeft4Right2,
            SevenScreenT1L1R3B2
        }
    }
}
