using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenviVo.Events;

namespace FenviVo.Net
{
	/// <summary>
	/// Listens on a TCP port on every address and keeps one TcpCommHandler per accepted peer,
	/// found by the peer's endpoint. It raises new_connection and connection_closed with that
	/// endpoint and passes on each peer's messages and errors. Peers past MaxConnections are
	/// closed at once; a peer that sends nothing for longer than CommHandlerTimeToLive is closed.
	/// </summary>
	public class TcpServer
	{
		public event NetEventHandler NetEventHandler;
		public event ErrorEventHandler ErrorEventHandler;
		public event InternalEventHandler InternalEventHandler;

		private int _port = 0;
		private int _maxConnections = 100;
		private TimeSpan _commHandlerTimeToLive = TimeSpan.MaxValue;
		private TcpListener _listener = null;
		private System.Threading.Timer _expiryTimer = null;
		private Hashtable _handlers = new Hashtable();
		private object _stateLock = new object();

		public TcpServer(int port)
		{
			_port = port;
		}

		public int MaxConnections
		{
			get { return _maxConnections; }
			set { _maxConnections = value; }
		}

		/// <summary>
		/// Idle lifetime given to each accepted peer; TimeSpan.MaxValue keeps peers forever.
		/// </summary>
		public TimeSpan CommHandlerTimeToLive
		{
			get { return _commHandlerTimeToLive; }
			set { _commHandlerTimeToLive = value; }
		}

		public bool Init()
		{
			lock(_stateLock)
			{
				if(_listener != null) return true;

				TcpListener listener = new TcpListener(IPAddress.Any, _port);
				try
				{
					listener.Start();
				}
				catch(SocketException)
				{
					return false;
				}
				_listener = listener;

				if(!_commHandlerTimeToLive.Equals(TimeSpan.MaxValue))
				{
					// Checked four times per lifetime, at most once a second.
					long period = Math.Max(10, Math.Min(1000, (long)_commHandlerTimeToLive.TotalMilliseconds / 4));
					_expiryTimer = new System.Threading.Timer(new TimerCallback(OnExpiryTimer), null, period, period);
				}

				Thread acceptor = new Thread(new ParameterizedThreadStart(AcceptLoop));
				acceptor.IsBackground = true;
				acceptor.Name = "TcpServer " + _port;
				acceptor.Start(listener);
			}

			return true;
		}

		/// <summary>
		/// Stops listening and closes every peer (each raises connection_closed).
		/// </summary>
		public void UnInit()
		{
			lock(_stateLock)
			{
				if(_listener == null) return;
				_listener.Stop();
				_listener = null;
				if(_expiryTimer != null)
				{
					_expiryTimer.Dispose();
					_expiryTimer = null;
				}
			}

			foreach(CommHandler handler in Snapshot())
			{
				handler.UnInit();
			}
		}

		/// <summary>
		/// The channel of a connected peer, null when the endpoint is not connected.
		/// </summary>
		public CommHandler GetCommHandler(IPEndPoint remote)
		{
			if(remote == null) return null;
			lock(_handlers.SyncRoot)
			{
				return (CommHandler)_handlers[remote];
			}
		}

		private void AcceptLoop(object param)
		{
			TcpListener listener = (TcpListener)param;

			while(true)
			{
				Socket s;
				try
				{
					s = listener.AcceptSocket();
				}
				catch(Exception)
				{
					// The listener was stopped.
					break;
				}

				TcpCommHandler handler;
				lock(_handlers.SyncRoot)
				{
					if(_handlers.Count >= _maxConnections)
					{
						s.Close();
						continue;
					}

					s.NoDelay = true;
					handler = new TcpCommHandler(s);
					handler.TimeToLive = _commHandlerTimeToLive;
					handler.NetEventHandler += new NetEventHandler(OnNetEvent);
					handler.ErrorEventHandler += new ErrorEventHandler(OnErrorEvent);
					handler.InternalEventHandler += new InternalEventHandler(OnInternalEvent);
					_handlers[handler.RemoteEP] = handler;
				}

				NotifyInternalEventListeners(new InternalEventArgs(InternalEventArgs.eType.new_connection, handler.RemoteEP));
				handler.Init();
			}
		}

		private void OnExpiryTimer(object param)
		{
			foreach(CommHandler handler in Snapshot())
			{
				if(handler.IsExpired) handler.UnInit();
			}
		}

		private ArrayList Snapshot()
		{
			lock(_handlers.SyncRoot)
			{
				return new ArrayList(_handlers.Values);
			}
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			NetEventHandler handler = NetEventHandler;
			if(handler != null)
			{
				handler(sender, e);
			}
		}

		private void OnErrorEvent(object sender, ErrorEventArgs e)
		{
			ErrorEventHandler handler = ErrorEventHandler;
			if(handler != null)
			{
				handler(sender, e);
			}
		}

		private void OnInternalEvent(object sender, InternalEventArgs e)
		{
			if(e.Type == InternalEventArgs.eType.connection_closed)
			{
				lock(_handlers.SyncRoot)
				{
					if(_handlers[e.Data] == sender) _handlers.Remove(e.Data);
				}
			}

			NotifyInternalEventListeners(e);
		}

		private void NotifyInternalEventListeners(InternalEventArgs e)
		{
			InternalEventHandler handler = InternalEventHandler;
			if(handler != null)
			{
				handler(this, e);
			}
		}
	}
}
