/*
 * Owns the single signaling channel to the presence server, a UdpCommHandler or TcpCommHandler
 * chosen from the client settings. It relays the channel's net and error events, each under its
 * own lock, to the two handlers given at construction. Init tears down any existing channel before
 * creating a new one, so it also acts as a reset; UnInit and the finalizer close it. Messages go
 * to the last address in the presence server list.
 */
using System;
using System.Net;
using FenviVo.Net;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	public class NetHandler
	{
		/// <summary>
		/// Handlers supplied by the owner; they are called with this NetHandler as sender.
		/// </summary>
		private event NetEventHandler	_netEventHandler = null;
		private event ErrorEventHandler	_errorEventHandler = null;

		private CommHandler	_presenceServerHandler = null;
		private Settings	_settings = null;

		/// <summary>
		/// These locks serialize events from the channel, so listeners get one net event and one
		/// error event at a time.
		/// </summary>
		private object _netEventLock = null;
		private object _errorEventLock = null;

		public NetHandler(Settings settings, NetEventHandler netEventHandler, ErrorEventHandler errorEventHandler)
		{
			_netEventLock = new object();
			_errorEventLock = new object();
			_netEventHandler = netEventHandler;
			_errorEventHandler = errorEventHandler;
			_settings = settings;
		}

		/// <summary>
		/// Closes the channel if the object is collected without UnInit.
		/// </summary>
		~NetHandler()
		{
			UnInit();
		}

		private void OnErrorEvent(object sender, ErrorEventArgs e)
		{
			lock(_errorEventLock)
			{
				NotifyErrorEventListeners(e);
			}
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			lock(_netEventLock)
			{
				NotifyNetEventListeners(e);
			}
		}

		protected void NotifyNetEventListeners(NetEventArgs e)
		{
			if(_netEventHandler != null)
			{
				_netEventHandler(this, e);
			}
		}

		protected void NotifyErrorEventListeners(ErrorEventArgs e)
		{
			if(_errorEventHandler != null)
			{
				_errorEventHandler(this, e);
			}
		}

		/// <summary>
		/// Returns false when TCP has no server address or when the channel's own Init fails.
		/// </summary>
		public bool Init()
		{
			UnInit();
			return CreatePresenceServerHandler();
		}

		public bool UnInit()
		{
			return DestroyPresenceServerHandler();
		}

		/// <summary>
		/// Anything other than the UDP handler, no channel included, counts as TCP.
		/// </summary>
		public eTransport Transport
		{
			get
			{
				if(!(_presenceServerHandler is UdpCommHandler))
				{
					return eTransport.tcp;
				}

				return eTransport.udp;
			}
		}

		public bool CreatePresenceServerHandler()
		{
			if(_settings.ClientSettings.SignalingChannel.Equals(eTransport.udp))
			{
				// UDP listens on SignalingPort and needs no server address to be created.
				_presenceServerHandler = new UdpCommHandler((ushort)_settings.ClientSettings.SignalingPort);
			}
			else
			{
				// The last address in the server list is used, the same one
				// SendMessageToPresenceServer sends to; with no address there is no channel.
				if(_settings.PresenceServer.IP == null || _settings.PresenceServer.IP.Length == 0)
				{
					return false;
				}
				_presenceServerHandler = new TcpCommHandler(_settings.PresenceServer.IP[_settings.PresenceServer.IP.Length - 1]);
			}

			// Handlers are attached before Init, so any event raised during the channel's Init is
			// relayed.
			_presenceServerHandler.NetEventHandler += new NetEventHandler(OnNetEvent);
			_presenceServerHandler.ErrorEventHandler += new ErrorEventHandler(OnErrorEvent);

			return _presenceServerHandler.Init();
		}

		/// <summary>
		/// Once the channel is gone, repeated calls do nothing; it always returns true.
		/// </summary>
		public bool DestroyPresenceServerHandler()
		{
			if(_presenceServerHandler != null)
			{
				_presenceServerHandler.UnInit();
				_presenceServerHandler = null;
			}

			return true;
		}

		/// <summary>
		/// Returns false without sending when there is no channel or no server address; messages
		/// with ID_PING are not logged.
		/// </summary>
		public bool SendMessageToPresenceServer(NetMessage msg)
		{
			bool res = false;

			if(_presenceServerHandler != null && _settings.PresenceServer.IP != null && _settings.PresenceServer.IP.Length > 0)
			{
				res = _presenceServerHandler.SendTo(msg.Serialize(), _settings.PresenceServer.IP[_settings.PresenceServer.IP.Length - 1]);
				if(NetMessage.ID_PING != msg.ID)
				{
					Logger.WriteLog(String.Format("<NetHandler> {0} {1} to {2}", res ? "sent" : "failed to sent", msg, _settings.PresenceServer.IP[_settings.PresenceServer.IP.Length - 1]), Logger.LOG_NET_OUT);
				}
			}

			return res;
		}

		public IPEndPoint[] PresenceServerIP
		{
			get{return _settings.PresenceServer.IP;}
		}
	}
}
