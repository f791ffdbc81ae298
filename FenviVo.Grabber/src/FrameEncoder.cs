using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Timers;
using FenviVo.Common;
using FenviVo.Net;
using FenviVo.Generic;
using FenviVo.Events;
using FenviVo.Grabber;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Serves a single video capture device - reads video frames, compresses them and distributes
	/// them to network clients.
	/// </summary>
	internal class FrameEncoder
	{
		#region Public events

		/// <summary>
		/// Occurs when state of the grabber changes.
		/// </summary>
		public event GrabberStateEventHandler StateEventHandler;

		/// <summary>
		/// Occurs when frame is ready.
		/// </summary>
		public event FrameEncoderEventHandler EncoderEventHandler;

		#endregion //Public events

		#region Protected fields
		/// <summary>
		/// Frame rate.
		/// </summary>
		protected const int FRAME_RATE = 5;

		/// <summary>
		/// DirectX image grabber.
		/// </summary>
		protected Capture _grabber = null;

		/// <summary>
		/// DirectX file reader/writer.
		/// </summary>
		protected FileCapture _capture = null;

		/// <summary>
		/// Video source moniker.
		/// </summary>
		protected string _device = "";

		/// <summary>
		/// Network communication handle.
		/// </summary>
		protected CommHandler _commHandler = null;

		/// <summary>
		/// Network communication handle for server mode.
		/// </summary>
		protected TcpServer _server = null;

		/// <summary>
		/// Media server network address.
		/// </summary>
		protected IPEndPoint _endpoint = null;

		/// <summary>
		/// Environment object.
		/// </summary>
		protected Grabber _owner = null;

		/// <summary>
		/// Login name.
		/// </summary>
		protected string _user = "";

		/// <summary>
		/// Image capture timer.
		/// </summary>
		protected System.Timers.Timer _captureTimer = null;

		/// <summary>
		/// Reconnect timer.
		/// </summary>
		protected System.Timers.Timer _reconnectTimer = null;

		/// <summary>
		/// Last media proxy ping time.
		/// </summary>
		protected DateTime _lastPingTime = DateTime.Now;

		/// <summary>
		/// Current frame stream quality.
		/// </summary>
		protected FrameStreamQuality _quality = new FrameStreamQuality();

		/// <summary>
		/// Client collection.
		/// </summary>
		protected Hashtable _clients = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Frame transport.
		/// </summary>
		protected eTransport _transport = eTransport.tcp;

		/// <summary>
		/// Last frame captured.
		/// </summary>
		protected Image _lastFrame = null;

		/// <summary>
		/// Synchorinzation object.
		/// </summary>
		protected object _lock = new object();

		/// <summary>
		/// Capture file writer.
		/// </summary>
		protected CaptureFileWriter _capturer = new CaptureFileWriter();

		/// <summary>
		/// Server mode.
		/// </summary>
		protected bool _serverMode = true;

		/// <summary>
		/// Media base UDP port.
		/// </summary>
		protected int _mediaBasePort = 5556;

		#endregion //Protected fields

		#region Constructor/destructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public FrameEncoder(Grabber owner)
		{
			_owner = owner;
			_quality = new FrameStreamQuality(FRAME_RATE, 30, owner.Guid);
			_owner.Profile.EventHandler += new GrabberProfileEventHandler(OnGrabberProfileEvent);
		}

		#endregion //Constructor/destructor

		#region Public methods
		
		/// <summary>
		/// Start capture and transmission.
		/// </summary>
		/// <param name="device">Image capture device.</param>
		/// <param name="ep">Target endpoint - mandatory in server mode.</param>
		/// <param name="mediaBasePort">Base port for UDP mode, PID is added.</param>
		/// <param name="transport">Frame transport protocol.</param>
		/// <param name="serverMode">Server or client.</param>
		/// <param name="user">Username for proxy authentication.</param>
		/// <returns>True on success, False otherwise.</returns>
		public virtual bool Start(string device, IPEndPoint ep, int mediaBasePort, eTransport transport, bool serverMode, string user)
		{
			bool ret = false;
			// Start always begins from a clean state, so calling it twice releases the previous
			// timers, sockets and device before any new ones are created.
			Stop();
			NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.starting));

			try
			{
				// A negative owner ID means no capture device is opened; _grabber stays null and
				// the capture timer then skips every tick without grabbing.
				if (_owner.ID >= 0) _grabber = new Capture(_owner.ID, 0, 0, 0);
				
				_device = device;
				_endpoint = ep;
				_mediaBasePort = mediaBasePort;
				_transport = transport;
				_serverMode = serverMode;
				_user = user;

				//create network communication handle/s according to specified mode
				switch (_transport)
				{
					case eTransport.tcp:
						if (serverMode)
						{
							// In TCP server mode, ep supplies only the listening port, and clients
							// are added later as they connect.
							_server = new TcpServer(ep.Port);
							_server.MaxConnections = 150;
							_server.CommHandlerTimeToLive = TimeSpan.FromMinutes(5);
							_server.NetEventHandler += new NetEventHandler(OnNetEvent);
							_server.ErrorEventHandler += new ErrorEventHandler(OnErrorEvent);
							_server.InternalEventHandler +=new InternalEventHandler(OnInternalEvent);
							ret = _server.Init();
							if (!ret)
							{
								Logger.WriteLog(String.Format("FrameEncoder failed to bind to TCP port {0}", ep.Port), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
								// Stop clears _clients and every handle, so a failed bind or
								// connect leaves nothing half-initialised and ret stays false.
								Stop();
							}
							else Logger.WriteLog(String.Format("FrameEncoder started in server mode on port {0}", ep.Port), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
						}
						else
						{
							_commHandler = new TcpCommHandler(ep);
							_commHandler.NetEventHandler += new NetEventHandler(OnNetEvent);
							_commHandler.ErrorEventHandler += new ErrorEventHandler(OnErrorEvent);
							_commHandler.InternalEventHandler += new InternalEventHandler(OnInternalEvent);
							// The client-side link to the proxy has no idle expiry, unlike the
							// five-minute lifetime given to server-side connections.
							_commHandler.TimeToLive = TimeSpan.MaxValue; //client-side handle does not disconnect
							FrameEncoderClient c = new FrameEncoderClient(ep, _quality, _owner.Parent.Settings.ClientSettings.StreamFrameSize, 65535);
							// In client mode the proxy is the only entry in _clients, keyed by the
							// hash of its endpoint.
							_clients.Add(Util.IP2Hash(ep), c);
							ret = _commHandler.Init();
							if (!ret)
							{
								Logger.WriteLog(String.Format("FrameEncoder failed to connect to {0}", ep), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
								Stop();
							}
							else
							{
								//announce presence to proxy
								_commHandler.Send(new CamIDReport(eOriginatorType.broadcaster, _owner.Guid, _user, _owner.Profile.Alias).Serialize());
								Logger.WriteLog(String.Format("FrameEncoder started in client mode on {0}", ep), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
							}
						}
						break;
					case eTransport.udp:
						// The UDP port is the base port plus the owner ID, so several grabbers on
						// one host bind distinct ports; for example a base of 5556 and ID 2 gives
						// 5558. The sum must fit in a ushort, or the cast wraps it.
						_commHandler = new UdpCommHandler((ushort)(mediaBasePort + _owner.ID));
						_commHandler.NetEventHandler += new NetEventHandler(OnNetEvent);
						_commHandler.ErrorEventHandler += new ErrorEventHandler(OnErrorEvent);
						_commHandler.InternalEventHandler += new InternalEventHandler(OnInternalEvent);
						ret = _commHandler.Init();
						if (!ret)
						{
							Logger.WriteLog(String.Format("FrameEncoder failed to bind to port {0}", ep.Port), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
							Stop();
						}
						else
						{
							Logger.WriteLog(String.Format("FrameEncoder started in {0} mode on port {1}", (serverMode ? "server" : "client"), ep.Port), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
							// The fourth argument is the packet length. UDP uses 256 here, while
							// the TCP paths use 65535.
							_clients.Add(Util.IP2Hash(ep), new FrameEncoderClient(ep, _quality, _owner.Parent.Settings.ClientSettings.StreamFrameSize, 256));//we have to set small packet size in UDP mode!
						}
						break;
				}

				//relay ping camera id to media proxy
				if (!serverMode) ret = PingProxy();

				// The capture timer and recording start only when every step above succeeded. A
				// failed start therefore never leaves a timer running.
				if (ret)
				{
					NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.running));

					// The interval is 1000 / 5 = 200 ms, which gives the nominal FRAME_RATE of 5
					// frames per second.
					_captureTimer = new System.Timers.Timer(1000 / FRAME_RATE);
					_captureTimer.Elapsed += new ElapsedEventHandler(OnCaptureTimer);
					_captureTimer.AutoReset = true;	
					_captureTimer.Enabled = true;
					_captureTimer.Start();

					if (_owner.Profile.SaveCapture) StartFileCapturer();

					// Resetting the ping time here makes the first periodic re-registration happen
					// about 5 seconds after the start.
					_lastPingTime = DateTime.Now;
				}
			}
			catch (Exception e)
			{
				Logger.WriteLog(String.Format("FrameEncoder: {0}", e.Message), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_HARDWARE | Logger.LOG_ERROR);
				NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.error, e.Message));
				Stop();			    
			}

			return ret;
		}

		/// <summary>
		/// Stop capture and transmission.
		/// </summary>
		public virtual void Stop()
		{
			// This takes the same lock as the capture timer, so teardown never runs in the middle
			// of a frame being grabbed or sent.
			lock (_lock)
			{
				_clients.Clear();

				// Recording stops before the network and device are torn down. The catch block
				// below cannot skip it.
				_capturer.Stop();

				try
				{
					StopReconnectTimer();

					if (_captureTimer != null)
					{
						_captureTimer.Stop();
						_captureTimer = null;
					}

					if (_server != null)
					{
						_server.UnInit();
						_server = null;
					}

					if (_commHandler != null)
					{
						_commHandler.UnInit();
						_commHandler = null;
					}

					if (_capture != null)
					{
						_capture.Dispose();
						_capture = null;
					}

					if (_grabber != null)
					{
						_grabber.Dispose();
						_grabber = null;
						// The forced collection runs only after a device was released, before
						// listeners are told the grabber is Ready.
						GC.Collect();
						NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.idle));
					}

					_lastFrame = null;
				}
				catch (Exception) {}

				_device = "";
			}
		}

		#endregion //Public methods

		#region Protected methods

		/// <summary>
		/// Start re-connect timer for client handle.
		/// </summary>
		protected void StartReconnectTimer()
		{
			StopReconnectTimer();
			// AutoReset makes this fire every 10 seconds until StopReconnectTimer is called.
			_reconnectTimer = new System.Timers.Timer(10000); //init re-connect timeout (10 sec)
			_reconnectTimer.Elapsed += new ElapsedEventHandler(OnReconnectTimer);
			_reconnectTimer.AutoReset = true;	
			_reconnectTimer.Enabled = true;
			_reconnectTimer.Start();
		}
		
		/// <summary>
		/// Stop re-connect timer for client handle.
		/// </summary>
		protected void StopReconnectTimer()
		{
			if (_reconnectTimer != null)
			{
				_reconnectTimer.Stop();
				_reconnectTimer = null;
			}
		}
		
		/// <summary>
		/// Capture file writer.
		/// </summary>
		protected void StartFileCapturer()
		{
			// Colons in the ISO timestamp are replaced with dots because ':' is not allowed in
			// Windows file names.
			_capturer.Start(String.Format("{0}\\{1} {2}.lsm", _owner.Profile.CaptureDir, _owner.Profile.Alias, Util.DateTimeToISO(DateTime.Now).Replace(":", ".")), FRAME_RATE);
		}

		#endregion //Protected methods

		#region Event handlers
		
		/// <summary>
		/// Process grabber profile event.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event arguments.</param>
		protected void OnGrabberProfileEvent(object sender, GrabberProfileEventArgs e)
		{
			switch (e.Type)
			{
				case GrabberProfileEventArgs.eType.capture_activated:
					// Frames are written only while broadcasting, and Start opens the file when it
					// begins; a file opened while idle would take the name Start needs a moment later.
					if (_captureTimer != null) StartFileCapturer();
					break;
				case GrabberProfileEventArgs.eType.capture_deactivated:
					_capturer.Stop();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Re-connect timeout handler.
		/// </summary>
		/// <param name="source">Event source.</param>
		/// <param name="eea">Error event data.</param>
		protected void OnReconnectTimer(object source, ElapsedEventArgs eea)
		{
			// The handler only takes the lock and does no work.
			lock (_lock)
			{
			}
		}

		/// <summary>
		/// Register camera as available.
		/// </summary>
		/// <returns>True on success, False otherwise.</returns>
		protected bool PingProxy()
		{
			try
			{
				// This is the same CamIDReport that the TCP client sends on connect, sent
				// explicitly to _endpoint. It returns false on an exception instead of throwing.
				return (_commHandler.SendTo(new CamIDReport(eOriginatorType.broadcaster, _owner.Guid, _user, _owner.Profile.Alias).Serialize(), _endpoint));
			}
			catch (Exception e)
			{
				Logger.WriteLog(String.Format("FrameEncoder: {0}", e.Message), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_HARDWARE | Logger.LOG_ERROR);
			}

			return false;
		}

		/// <summary>
		/// Capture image from device.
		/// </summary>
		/// <param name="source">Event source.</param>
		/// <param name="eea">Error event data.</param>
		protected virtual void OnCaptureTimer(object source, ElapsedEventArgs eea)
		{
			// A tick can still arrive after Stop has nulled the timer, because System.Timers.Timer
			// raises Elapsed on pool threads.
			if (_captureTimer == null) return;

			lock (_lock)
			{
				//client side - re-register with proxy each 5 seconds
				if (IsClientMode())
				{
					// Re-registration happens at most every 5 seconds. A failed ping reports an
					// error and skips this frame, but the timer keeps running.
					if (DateTime.Now.Subtract(_lastPingTime).TotalSeconds > 5)
					{
						if (_commHandler == null) return;
						else if (!PingProxy())
						{
							NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.error, "Media server inaccessible.", true));
							return;
						}
						
						_lastPingTime = DateTime.Now;
					}
				}
				
				IntPtr buf = IntPtr.Zero;
				
				try
				{
					if (_grabber == null) return;
					
					// The returned buffer is unmanaged memory owned here. The finally block frees
					// it with FreeCoTaskMem on every path.
					buf = _grabber.GetBitMap();
					
					if (buf.Equals(IntPtr.Zero))
					{
						Logger.WriteLog(String.Format("FrameEncoder: failed to grab a frame from {0}", _device), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
						NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.error, String.Format("Failed to grab a frame from {0}", _device)));
					}

					// bmp is a copy with its own pixel memory: libgdiplus crashes on a bitmap
					// still wrapping buf once the finally block below has freed it, and gives an
					// empty one from new Bitmap(frame). The device rows are Stride bytes apart; with
					// no buffer the frame stays blank, as a bitmap over a null buffer was.
					Bitmap bmp = new Bitmap(_grabber.Width, _grabber.Height, PixelFormat.Format24bppRgb);
					BitmapData data = bmp.LockBits(new Rectangle(0, 0, _grabber.Width, _grabber.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
					byte[] row = new byte[_grabber.Width * 3];
					for (int y = 0; y < _grabber.Height && !buf.Equals(IntPtr.Zero); y++)
					{
						Marshal.Copy(new IntPtr(buf.ToInt64() + (long)y * _grabber.Stride), row, 0, row.Length);
						Marshal.Copy(row, 0, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row.Length);
					}
					bmp.UnlockBits(data);
					// The flip turns the device's bottom-up rows into a top-down image.
					bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);

					//notify encoder listeners
					NotifyEncoderEventListeners(new FrameEncoderEventArgs(FrameEncoderEventArgs.eType.frame, bmp));
					
					//manage capture disk space
					if (_owner.Profile.SaveCapture && _capturer.CurrentFrame > (ulong)FRAME_RATE * 10 && _capturer.CurrentFrame % ((ulong)FRAME_RATE * 10) == 0)
					{
						// Only paths like "C:\..." are checked. The drive is the first two
						// characters, and relative or UNC paths are never checked.
						if (_owner.Profile.CaptureDir.IndexOf(":") == 1) //absolute path
						{
							string driveLetter = _owner.Profile.CaptureDir.Substring(0, 2);
							long space = Util.GetFreeDiskSpace(driveLetter) / 1024 / 1024;
							if (space < _owner.Profile.MinFreeDriveSpaceMB)
							{
								Logger.WriteLog(String.Format("free MB: {0} -> {1}", driveLetter, space));
								// Running low on space turns recording off in the profile. This
								// path does not restart it.
								_owner.Profile.SaveCapture = false;
							}
						}
					}

					if (_owner.Profile.SaveCapture)
					{
						byte[] jpg = Util.Image2ByteArray(bmp);
						_capturer.Write(jpg, jpg.Length);
					}

					//send through net
					if (!IsClientMode() && _clients.Count == 0) //server mode w/o clients
					{
						try
						{
							if (!buf.Equals(IntPtr.Zero))
							{
								Marshal.FreeCoTaskMem(buf);
								// Zeroing the pointer stops the finally block from freeing it a
								// second time.
								buf = IntPtr.Zero;
							}
						}
						catch(Exception e)
						{
							Logger.WriteLog(String.Format("FrameEncoder: {0}", e.Message), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
							Logger.WriteLog(e.StackTrace, Logger.LOG_HARDWARE | Logger.LOG_ERROR);
						}
						return;
					}

					DistributeFrame(bmp, DateTime.Now.Ticks);

					_lastFrame = bmp;
				}
				catch (Exception e)
				{
					Logger.WriteLog(String.Format("FrameEncoder: {0}", e.Message), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
					Logger.WriteLog(e.StackTrace, Logger.LOG_HARDWARE | Logger.LOG_ERROR);
					NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.error, e.Message));
				}
				finally
				{
					try
					{
						if (!buf.Equals(IntPtr.Zero)) Marshal.FreeCoTaskMem(buf);
					}
					catch(Exception e)
					{
						Logger.WriteLog(String.Format("FrameEncoder: {0}", e.Message), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
						Logger.WriteLog(e.StackTrace, Logger.LOG_HARDWARE | Logger.LOG_ERROR);
					}
				}
			}
		}

		/// <summary>
		/// Distribute frame to RTP clients.
		/// </summary>
		/// <param name="b">Frame.</param>
		/// <param name="timestamp">Timestamp.</param>
		protected void DistributeFrame(Image b, long timestamp)
		{
			// Each send holds the table's SyncRoot, so connection and disconnection events cannot
			// change _clients during the loop.
			lock (_clients.SyncRoot)
			{
				switch (_transport)
				{
					case eTransport.tcp:
						foreach (FrameEncoderClient client in _clients.Values)
						{
							CommHandler ch = IsClientMode() ? _commHandler : _server.GetCommHandler(client.RemoteEP);
							if (!client.HandleFrame(b, timestamp, ch))
							{
								if (!IsClientMode())
								{
									// Removing an entry invalidates the enumerator, so the loop
									// breaks at once. Clients after the removed one miss this
									// frame.
									_clients.Remove(client.Hash);
									Logger.WriteLog(String.Format("FrameEncoder: removed client {0}", client.RemoteEP), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
									ch.UnInit();
									break;
								}
								else NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.error, "Media server inaccessible", true));
							}
						}
						break;
					case eTransport.udp:
						if (_commHandler == null) return;
						foreach (FrameEncoderClient client in _clients.Values)
						{
							// UDP shares one handle for every client, and a failed client is
							// dropped only in server mode.
							if (!client.HandleFrame(b, timestamp, _commHandler) && !IsClientMode())
							{
								_clients.Remove(client.Hash);
								Logger.WriteLog(String.Format("FrameEncoder: removed client {0} due its internal error", client.RemoteEP), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
								break;
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Check if client mode is active.
		/// </summary>
		/// <returns>True is grabber is acting as a client, False otherwise.</returns>
		protected bool IsClientMode()
		{
			// Client mode is the opposite of the serverMode flag given to Start; _endpoint is set
			// in both modes.
			return !_serverMode;
		}

		/// <summary>
		/// Receives RTCP message from network handle TCP.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event argument.</param>
		protected virtual void OnNetEvent(object sender, NetEventArgs e)
		{
			switch (NetMessage.ExtractID(e.Data))
			{
				case NetMessage.ID_MOBILE_MEDIA_FRAME_ACK:	
					MobileMediaFrameAck ack = new MobileMediaFrameAck(e.Data);
					if (!ack.IsValid) return;
					// Clients are identified by the hash of their remote endpoint. Unknown senders
					// are ignored.
					FrameEncoderClient c = (FrameEncoderClient)_clients[Util.IP2Hash(e.RemoteEndPoint)];
					if (c == null) return;
					break;
				case NetMessage.ID_PAUSE_BROADCAST:
					Logger.WriteLog(String.Format("FrameEncoder: received PAUSE_BROADCAST from {0}", e.RemoteEndPoint), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
					PauseBroadcast pause = new PauseBroadcast(e.Data);
					if (!pause.IsValid) return;
					FrameEncoderClient cl1 = (FrameEncoderClient)_clients[Util.IP2Hash(e.RemoteEndPoint)];
					if (cl1 == null) return;
					cl1.Paused = true;
					break;
				case NetMessage.ID_RESUME_BROADCAST:
					Logger.WriteLog(String.Format("FrameEncoder: received RESUME_BROADCAST from {0}", e.RemoteEndPoint), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
					ResumeBroadcast resume = new ResumeBroadcast(e.Data);
					if (!resume.IsValid) return;
					FrameEncoderClient cl2 = (FrameEncoderClient)_clients[Util.IP2Hash(e.RemoteEndPoint)];
					if (cl2 == null) return;
					cl2.Paused = false;
					break;
				case NetMessage.ID_MOBILE_END_OF_VIDEO_SESSION:
					Logger.WriteLog(String.Format("FrameEncoder: received END_OF_VIDEO_SESSION from {0}", e.RemoteEndPoint), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
					MobileEndOfVideoSession end = new MobileEndOfVideoSession (e.Data);
					if (!end.IsValid) return;
					ulong id = Util.IP2Hash(e.RemoteEndPoint);
					lock (_clients.SyncRoot)
					{
						if (_clients.ContainsKey(id))
						{
							// Only TCP server mode has a per-client server handle to close. In TCP
							// client mode and in UDP mode only the table entry is removed.
							if (eTransport.tcp.Equals(_transport) && _server != null && _server.GetCommHandler(e.RemoteEndPoint) != null) _server.GetCommHandler(e.RemoteEndPoint).UnInit();
							_clients.Remove(id);
							Logger.WriteLog(String.Format("FrameEncoder removed client {0}", e.RemoteEndPoint), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
						}
					}
					break;
				case NetMessage.ID_CAM_CONNECTION_REQUEST:
					CamConnReq cc = new CamConnReq(e.Data);
					if (!cc.IsValid) return;
					Logger.WriteLog(String.Format("FrameEncoder: received CAM_CONNECTION_REQUEST ({0}) from {1}", cc, e.RemoteEndPoint), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
					// The request is accepted only for this grabber's own GUID.
					if (cc.Guid.Equals(_owner.Guid))
					{
						ulong hash = Util.IP2Hash(e.RemoteEndPoint);
						lock (_clients.SyncRoot)
						{
							if (!_clients.ContainsKey(hash))
							{
								FrameEncoderClient client = new FrameEncoderClient(e.RemoteEndPoint, _quality, _owner.Parent.Settings.ClientSettings.StreamFrameSize, cc.PacketLength);
								_clients.Add(hash, client);
								Logger.WriteLog(String.Format("FrameEncoder added client {0}", e.RemoteEndPoint), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
							}
							else 
							{	
								((FrameEncoderClient)_clients[hash]).PacketLength = cc.PacketLength;
							}
						
							// The reply goes out while SyncRoot is held, and only when a handle
							// for the requester exists.
							if (GetCommHandler(e.RemoteEndPoint) != null) GetCommHandler(e.RemoteEndPoint).SendTo(new CamConnResp(eOriginatorType.broadcaster).Serialize(), e.RemoteEndPoint);
						}
					}
					else
					{
						Logger.WriteLog(String.Format("FrameEncoder refused to add client {0} due to invalid cam GUID", e.RemoteEndPoint), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
						// The refusal goes through the requester's own handle, as the reply above does.
						if (GetCommHandler(e.RemoteEndPoint) != null) GetCommHandler(e.RemoteEndPoint).SendTo(new CamConnResp(eOriginatorType.broadcaster, "Requested cam not found.").Serialize(), e.RemoteEndPoint);
					}
					break;
			}
		}

		/// <summary>
		/// Get network handle for specific client EP.
		/// </summary>
		/// <param name="ep">Client endpoint.</param>
		/// <returns>Network handle.</returns>
		protected CommHandler GetCommHandler(IPEndPoint ep)
		{
			switch (_transport)
			{
				case eTransport.tcp:
					// The client-mode link to the proxy is chosen only when ep matches its remote
					// end. Every other TCP endpoint is looked up on the server.
					if (IsClientMode() && _commHandler.RemoteEP.Equals(ep)) return _commHandler;
					return _server.GetCommHandler(ep);
				case eTransport.udp:
					return _commHandler;
			}

			return null;
		}

		/// <summary>
		/// Receives network error event from network hanlde UDP/TCP.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event argument.</param>
		protected void OnErrorEvent(object sender, ErrorEventArgs e)
		{
			Logger.WriteLog(e.ToString(), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
		}

		/// <summary>
		///  Receives internal event from network hanlde UDP/TCP.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event argument.</param>
		protected void OnInternalEvent(object sender, InternalEventArgs e)
		{
			switch (e.Type)
			{
				case InternalEventArgs.eType.new_connection:
					// New TCP connections are added straight away with the 65535 packet length,
					// before any connection request arrives.
					ulong hash = Util.IP2Hash((IPEndPoint)e.Data);
					lock (_clients.SyncRoot)
					{
						if (!_clients.ContainsKey(hash))
						{
							_clients.Add(hash, new FrameEncoderClient((IPEndPoint)e.Data, _quality, _owner.Parent.Settings.ClientSettings.StreamFrameSize, 65535));
							Logger.WriteLog(String.Format("FrameEncoder added client {0}", e.Data), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
						}
					}
					break;
				case InternalEventArgs.eType.connection_closed:
					ulong id = Util.IP2Hash((IPEndPoint)e.Data);
					lock (_clients.SyncRoot)
					{
						if (_clients.ContainsKey(id))
						{
							_clients.Remove(id);
							Logger.WriteLog(String.Format("FrameEncoder removed client {0}", e.Data), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
						}
					}
					break;
	
			}
		}

		/// <summary>
		/// Notifies state event listeners.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected void NotifyStateEventListeners(GrabberStateEventArgs e)
		{
			Logger.WriteLog(String.Format("FrameEncoder: {0}", e), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
			// Handlers run on the caller's thread, which is often a timer thread holding _lock.
			if (StateEventHandler != null) StateEventHandler(this, e);
		}

		/// <summary>
		/// Notifies encoder event listeners.
		/// </summary>
		/// <param name="e">Event argument.</param>
		protected void NotifyEncoderEventListeners(FrameEncoderEventArgs e)
		{
			if (EncoderEventHandler != null) EncoderEventHandler(this, e);
		}

		#endregion //Event handlers

		#region Properties

		/// <summary>
		/// Get last frame.
		/// </summary>
		public System.Drawing.Image LastFrame
		{
			get 
			{ 
				return _lastFrame;
			}
		}

		/// <summary>
		/// Adjust frame stream quality.
		/// </summary>
		public FrameStreamQuality Quality
		{
			get 
			{ 
				return _quality;
			}
			set
			{
				// The new value is copied into the existing instance, so clients created with
				// _quality see the change.
				_quality.Update(value);
				Logger.WriteLog(String.Format("FrameEncoder: updated quality: {0}", _quality), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
			}
		}

		

		#endregion //Properties
    }
}
