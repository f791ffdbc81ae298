using System;
using System.Net;
using FenviVo.Events;

namespace FenviVo.Net
{
	/// <summary>
	/// One network channel. Init opens it (connect or bind) and starts receiving; every complete
	/// message received is raised as a NetEvent with its sender. Send and SendTo return false on
	/// failure instead of throwing.
	/// </summary>
	public abstract class CommHandler
	{
		public event NetEventHandler NetEventHandler;
		public event ErrorEventHandler ErrorEventHandler;
		public event InternalEventHandler InternalEventHandler;

		private TimeSpan _timeToLive = TimeSpan.MaxValue;
		private DateTime _lastActivity = DateTime.Now;

		/// <summary>
		/// How long the channel may stay without receiving anything before its owner (TcpServer)
		/// closes it; TimeSpan.MaxValue, the default, never expires.
		/// </summary>
		public TimeSpan TimeToLive
		{
			get { return _timeToLive; }
			set { _timeToLive = value; }
		}

		/// <summary>
		/// The peer: the connected end on TCP, the last sender on UDP (null before any).
		/// </summary>
		public abstract IPEndPoint RemoteEP { get; }

		public abstract bool Init();
		public abstract void UnInit();
		public abstract bool Send(byte[] msg);
		public abstract bool SendTo(byte[] msg, IPEndPoint to);

		/// <summary>
		/// True when TimeToLive is finite and nothing was received for longer than it.
		/// </summary>
		internal bool IsExpired
		{
			get
			{
				if(_timeToLive.Equals(TimeSpan.MaxValue)) return false;
				return DateTime.Now.Subtract(_lastActivity) > _timeToLive;
			}
		}

		protected void Touch()
		{
			_lastActivity = DateTime.Now;
		}

		protected void NotifyNetEventListeners(NetEventArgs e)
		{
			Touch();
			NetEventHandler handler = NetEventHandler;
			if(handler != null)
			{
				handler(this, e);
			}
		}

		protected void NotifyErrorEventListeners(ErrorEventArgs e)
		{
			ErrorEventHandler handler = ErrorEventHandler;
			if(handler != null)
			{
				handler(this, e);
			}
		}

		protected void NotifyInternalEventListeners(InternalEventArgs e)
		{
			InternalEventHandler handler = InternalEventHandler;
			if(handler != null)
			{
				handler(this, e);
			}
		}
	}
}
