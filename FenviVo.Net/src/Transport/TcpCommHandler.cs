using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenviVo.Events;

namespace FenviVo.Net
{
	/// <summary>
	/// TCP channel. Each message goes on the stream as a 4-byte little-endian length followed by
	/// the message bytes, so the receiver raises every message whole and one at a time however
	/// the stream splits or joins them. Everything that speaks TCP to the Grabber uses this
	/// framing.
	/// A link closed or broken from outside raises connection_closed and then
	/// NetworkConnectivityLost; UnInit raises connection_closed only.
	/// </summary>
	public class TcpCommHandler : CommHandler
	{
		public const int HEADER_LENGTH = 4;
		public const int MAX_MESSAGE_LENGTH = 0x1000000;
		public const int CONNECT_TIMEOUT_MS = 10000;

		private IPEndPoint _remote = null;
		private Socket _socket = null;
		private bool _accepted = false;
		private volatile bool _open = false;
		private object _stateLock = new object();
		private object _sendLock = new object();

		/// <summary>
		/// Channel that connects out to remote on Init.
		/// </summary>
		public TcpCommHandler(IPEndPoint remote)
		{
			_remote = remote;
		}

		/// <summary>
		/// Channel over a connection accepted by TcpServer; it can send at once, Init starts
		/// receiving.
		/// </summary>
		internal TcpCommHandler(Socket accepted)
		{
			_socket = accepted;
			_remote = (IPEndPoint)accepted.RemoteEndPoint;
			_accepted = true;
			_open = true;
		}

		public override IPEndPoint RemoteEP
		{
			get { return _remote; }
		}

		public override bool Init()
		{
			lock(_stateLock)
			{
				if(!_accepted)
				{
					if(_open) return true;

					Socket s = new Socket(_remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					try
					{
						IAsyncResult ar = s.BeginConnect(_remote, null, null);
						if(!ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
						{
							s.Close();
							return false;
						}
						s.EndConnect(ar);
						s.NoDelay = true;
					}
					catch(Exception)
					{
						s.Close();
						return false;
					}
					_socket = s;
					_open = true;
				}
				else if(!_open)
				{
					return false;
				}

				Touch();
				Thread receiver = new Thread(new ThreadStart(ReceiveLoop));
				receiver.IsBackground = true;
				receiver.Name = "TcpCommHandler " + _remote;
				receiver.Start();
			}

			return true;
		}

		public override void UnInit()
		{
			Close(_socket, null);
		}

		public override bool Send(byte[] msg)
		{
			Socket s = _socket;
			if(!_open || s == null || msg == null) return false;

			byte[] frame = new byte[HEADER_LENGTH + msg.Length];
			frame[0] = (byte)msg.Length;
			frame[1] = (byte)(msg.Length >> 8);
			frame[2] = (byte)(msg.Length >> 16);
			frame[3] = (byte)(msg.Length >> 24);
			Buffer.BlockCopy(msg, 0, frame, HEADER_LENGTH, msg.Length);

			try
			{
				lock(_sendLock)
				{
					int sent = 0;
					while(sent < frame.Length)
					{
						sent += s.Send(frame, sent, frame.Length - sent, SocketFlags.None);
					}
				}
				return true;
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

		/// <summary>
		/// A TCP channel has one peer, so this is Send; to is not used.
		/// </summary>
		public override bool SendTo(byte[] msg, IPEndPoint to)
		{
			return Send(msg);
		}

		private void ReceiveLoop()
		{
			Socket s = _socket;
			byte[] header = new byte[HEADER_LENGTH];
			string reason = "connection closed by peer";

			try
			{
				while(_open)
				{
					if(!ReadFull(s, header, HEADER_LENGTH)) break;

					int length = header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24);
					if(length < 0 || length > MAX_MESSAGE_LENGTH)
					{
						reason = String.Format("invalid message length {0}", length);
						break;
					}

					byte[] data = new byte[length];
					if(!ReadFull(s, data, length)) break;

					NotifyNetEventListeners(new NetEventArgs(data, _remote));
				}
			}
			catch(SocketException e)
			{
				reason = e.Message;
			}
			catch(ObjectDisposedException)
			{
			}

			Close(s, reason);
		}

		/// <summary>
		/// False when the stream ended before count bytes arrived.
		/// </summary>
		private static bool ReadFull(Socket s, byte[] buffer, int count)
		{
			int read = 0;
			while(read < count)
			{
				int n = s.Receive(buffer, read, count - read, SocketFlags.None);
				if(n <= 0) return false;
				read += n;
			}
			return true;
		}

		/// <summary>
		/// Closes the link on s once (not a later one opened by Init again); lostReason is null
		/// when the owner closes it.
		/// </summary>
		private void Close(Socket s, string lostReason)
		{
			lock(_stateLock)
			{
				if(!_open || s == null || _socket != s) return;
				_open = false;

				try
				{
					_socket.Shutdown(SocketShutdown.Both);
				}
				catch(Exception)
				{
				}
				_socket.Close();
				if(!_accepted) _socket = null;
			}

			NotifyInternalEventListeners(new InternalEventArgs(InternalEventArgs.eType.connection_closed, _remote));
			if(lostReason != null)
			{
				NotifyErrorEventListeners(new ErrorEventArgs(ErrorEventArgs.eType.NetworkConnectivityLost, _remote, lostReason));
			}
		}

		public override string ToString()
		{
			return String.Format("TcpCommHandler {0}", _remote);
		}
	}
}
