/*
 * Plain data carriers for one parsed HTTP command. HttpCommandListener builds an
 * HttpCommandEventArgs from the analyzer's results and passes it to HttpCommandArrval subscribers.
 * The constructor stores the two lists by reference. The getters therefore hand out the same List
 * objects the caller supplied, and any change made through them is seen by every holder. The two
 * structs are value types, so each read from those lists yields a copy.
 */
using System;

using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.HttpCommandLib
{
	/// <summary>
	/// Value type: reading an element from a List&lt;PosInfo&gt; returns a copy, so assigning
	/// position or camereNo on that copy leaves the list entry unchanged until the copy is written
	/// back.
	/// </summary>
	public struct PosInfo
	{
		public int position;
		public int camereNo;

		public PosInfo(int positionParm, int camereNoParm)
		{
        	position = positionParm;
            camereNo = camereNoParm;
		}
	}

	/// <summary>
	/// Same copy semantics as PosInfo; color is kept as an unsigned 32-bit value and is not
	/// interpreted anywhere in this class.
	/// </summary>
	public struct AlarmFrameInfo
	{
		public int position;
		public uint color;
        public bool effect;

		public AlarmFrameInfo(int positionParm, uint colorParm, bool effectParm)
		{
        	position = positionParm;
            color = colorParm;
            effect = effectParm;
		}
	}


	//コマンドのパラメータ
	public class HttpCommandEventArgs : System.EventArgs		// イベント引数クラス(EventArgsクラスから派生)
	{
		private HttpCgiType			_httpCgiType;
        private HttpCommandType		_httpCommandType;
		private int					_screenCount;
		private int					_groupNo;
		private int					_sequenceNo;
		private int					_sequenceInterval;
		
		private System.Collections.Generic.List<PosInfo>		_posInfo;
		private System.Collections.Generic.List<AlarmFrameInfo> _alarmFrame;
		
		private int					_judgeScreenType;

		/// <summary>
		/// The lists come before the integer counts here, which differs from the field order.
		/// Swapping two int arguments still compiles, so match the listener's call by position when
		/// adding or reordering parameters.
		/// </summary>
		public HttpCommandEventArgs(HttpCgiType				httpCgiType,
									HttpCommandType			httpCommandType,
									System.Collections.Generic.List<PosInfo>			posInfo,
                                    System.Collections.Generic.List<AlarmFrameInfo>	alarmFrame,
									int						screenCount,
									int						groupNo,
									int						sequenceNo,
									int						sequenceInterval,
									int						judgeScreenType
									
  								   )
		{
			_httpCgiType			= httpCgiType;
          	_httpCommandType		= httpCommandType;
           	_posInfo				= posInfo;
			_screenCount			= screenCount;
			_groupNo				= groupNo;
			_sequenceNo				= sequenceNo;
			_sequenceInterval		= sequenceInterval;
            _alarmFrame             = alarmFrame;
			_judgeScreenType		= judgeScreenType;
		}

		public HttpCgiType CgiType
        {
            get{return _httpCgiType;}
        }

		public HttpCommandType CommandType
        {
            get{return _httpCommandType;}
        }

		public System.Collections.Generic.List<PosInfo> PosInfo
        {
            get{return _posInfo;}
        }

		public	int	ScreenCount
        {
            get{return _screenCount;}
        }

		public	int	GroupNo
        {
            get{return _groupNo;}
        }

		public	int	SequenceNo
        {
            get{return _sequenceNo;}
        }

		public	int	SequenceInterval
        {
            get{return _sequenceInterval;}
        }

		public System.Collections.Generic.List<AlarmFrameInfo> AlarmFrame
        {
            get{return _alarmFrame;}
        }

		public	int	JudgeScreenType
        {
            get {return _judgeScreenType;}
        }
    }

}
