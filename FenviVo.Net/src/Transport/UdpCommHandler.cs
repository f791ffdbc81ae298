using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenviVo.Events;

namespace FenviVo.Net
{
	/// <summary>
	/// UDP channel bound to a local port on every address. One datagram is one message and is
	/// raised with the endpoint it came from.
	/// </summary>
	public class UdpCommHandler : CommHandler
	{
		public const int MAX_DATAGRAM_LENGTH = 65536;

		private ushort _localPort = 0;
		private Socket _socket = null;
		private IPEndPoint _remote = null;
		private volatile bool _open = false;
		private object _stateLock = new object();

		public UdpCommHandler(ushort localPort)
		{
			_localPort = localPort;
		}

		/// <summary>
		/// The endpoint of the last datagram received, null before any.
		/// </summary>
		public override IPEndPoint RemoteEP
		{
			get { return _remote; }
		}

		public override bool Init()
		{
			lock(_stateLock)
			{
				if(_open) return true;

				Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				try
				{
					s.Bind(new IPEndPoint(IPAddress.Any, _localPort));
				}
				catch(SocketException)
				{
					s.Close();
					return false;
				}
				_socket = s;
				_open = true;
				Touch();

				Thread receiver = new Thread(new ThreadStart(ReceiveLoop));
				receiver.IsBackground = true;
				receiver.Name = "UdpCommHandler " + _localPort;
				receiver.Start();
			}

			return true;
		}

		public override void UnInit()
		{
			lock(_stateLock)
			{
				if(!_open) return;
				_open = false;
				_socket.Close();
				_socket = null;
			}
		}

		/// <summary>
		/// Sends to the last sender; false when nothing was received yet.
		/// </summary>
		public override bool Send(byte[] msg)
		{
			IPEndPoint to = _remote;
			if(to == null) return false;
			return SendTo(msg, to);
		}

		public override bool SendTo(byte[] msg, IPEndPoint to)
		{
			Socket s = _socket;
			if(!_open || s == null || msg == null || to == null) return false;

			try
			{
				return s.SendTo(msg, to) == msg.Length;
			}
			catch(SocketException)
			{
				return false;
			}
			catch(ObjectDisposedException)
			{
				return false;
			}
		}

		private void ReceiveLoop()
		{
			Socket s = _socket;
			byte[] buffer = new byte[MAX_DATAGRAM_LENGTH];

			while(_open && _socket == s)
			{
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int n;
				try
				{
					n = s.ReceiveFrom(buffer, ref from);
				}
				catch(SocketException)
				{
					// An ICMP "port unreachable" for an earlier datagram can surface here; the
					// socket itself stays usable.
					continue;
				}
				catch(ObjectDisposedException)
				{
					break;
				}

				byte[] data = new byte[n];
				Buffer.BlockCopy(buffer, 0, data, 0, n);
				_remote = (IPEndPoint)from;
				NotifyNetEventListeners(new NetEventArgs(data, (IPEndPoint)from));
			}
		}

		public override string ToString()
		{
			return String.Format("UdpCommHandler :{0}", _localPort);
		}
	}
}
