using System;

namespace FenviVo.Events
{
	public delegate void InternalEventHandler(object sender, InternalEventArgs e);

	/// <summary>
	/// Event passed inside the program. The network layer raises new_connection and
	/// connection_closed with the peer's IPEndPoint as Data; the Grabber raises the others.
	/// </summary>
	public class InternalEventArgs : EventArgs
	{
		public enum eType
		{
			new_connection,
			connection_closed,
			GrabberError,
			GrabberStatusChanged,
			sPreviewUpdateLow
		};

		private eType _type = eType.new_connection;
		private object _data = null;

		public InternalEventArgs(eType type)
		{
			_type = type;
		}

		public InternalEventArgs(eType type, object data)
		{
			_type = type;
			_data = data;
		}

		public eType Type { get { return _type; } }
		public object Data { get { return _data; } }

		public override string ToString()
		{
			return String.Format("{0}/{1}", _type, _data);
		}
	}
}
