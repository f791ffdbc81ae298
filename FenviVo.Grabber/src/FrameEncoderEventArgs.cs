/*
 * Carries an encoder event to listeners, either a frame event with an arbitrary data object or an
 * end-of-stream marker without data; ToString prints the type and the data separated by a slash.
 */
using System;
using System.Net.Sockets;

using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class FrameEncoderEventArgs : EventArgs
	{
		public enum eType
		{
			frame,
			end_of_stream
		};

		private eType _type = eType.frame;
		private object _data = null;

		public FrameEncoderEventArgs(eType type)
		{
			_type = type;
		}

		public FrameEncoderEventArgs(eType type, object data) 
		{
			_type = type;
			_data = data;
		}

		public object Data { get { return _data; } }
		public eType Type { get { return _type; } }

		public override string ToString()
		{
			return String.Format("{0}/{1}", _type, _data);
		}
	}
}
