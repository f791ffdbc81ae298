using System;

namespace FenviVo.Net
{
	public delegate void ConnectivityEventHandler(object sender, ConnectivityEventArgs e);

	/// <summary>
	/// Link quality to the presence server, from half the ping round trip in ms. Level is the
	/// index of the connectivity icon: high below 100 ms, medium below 300 ms, low below
	/// 1000 ms, none from 1000 ms on (a half round trip of a second or more).
	/// </summary>
	public class ConnectivityEventArgs : EventArgs
	{
		public enum eLevel
		{
			high = 0,
			medium = 1,
			low = 2,
			none = 3
		};

		public const int HIGH_LIMIT_MS = 100;
		public const int MEDIUM_LIMIT_MS = 300;
		public const int LOW_LIMIT_MS = 1000;

		private int _halfRoundtrip = 0;

		public ConnectivityEventArgs(int halfRoundtripMs)
		{
			_halfRoundtrip = halfRoundtripMs;
		}

		public int HalfRoundtrip { get { return _halfRoundtrip; } }

		public eLevel Level
		{
			get
			{
				if(_halfRoundtrip < HIGH_LIMIT_MS) return eLevel.high;
				if(_halfRoundtrip < MEDIUM_LIMIT_MS) return eLevel.medium;
				if(_halfRoundtrip < LOW_LIMIT_MS) return eLevel.low;
				return eLevel.none;
			}
		}

		public override string ToString()
		{
			return String.Format("{0} ms ({1})", _halfRoundtrip, Level);
		}
	}
}
