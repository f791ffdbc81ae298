/*
 * Runs the broadcaster side of the program. One process-wide instance owns a grabber per video
 * device plus the archive device, their saved profiles, a keep-alive pinger and a NetHandler
 * channel to the presence server. Network, UI, error and internal events are each serialized by
 * their own lock and handed to the current AppState, which SetState swaps. A one-second scheduler
 * timer starts and stops grabbers by their profile's time window, and grabber status changes go to
 * the presence server and the UI. GetInstance and then Init must run before use; DestroyInstance
 * saves profiles and ends the session.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net;
using FenviVo.Generic;
using FenviVo.Net;
using FenviVo.Common;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	public class GrabControl
	{
		public enum eSchedulerState
		{
			sAuto,
			sManual
		}

		public enum eState
		{
			sDisconnected,
			sRegistration,
			sAuthentication,
			sReady,
			sRecharge,
			sDisabled
		}

		private const string PROFILE_DB_FILE = "grabprofdb.xml"; // file contains grabbers' profiles
		
		/// <summary>
		/// Ping period in ms, used when the client settings give no positive PingFreq.
		/// </summary>
		private const int INTERVAL_BETWEEN_PINGS = 2000;
		private const int PRESENCE_SERVER_ABSENCE_TIMEOUT = 5000; // ms
		/// <summary>
		/// Scheduler tick in ms. OnSchedulerEvent resets a changed interval back to it, and
		/// OnKeepAlive divides PingFreq by it to get whole seconds.
		/// </summary>
		private const int SCHEDULE_TIMER_INTERVAL = 1000;
		/// <summary>
		/// Minimum gap between any two scheduler starts or stops, shared by all grabbers, so one
		/// scheduler pass acts on at most one grabber.
		/// </summary>
		private TimeSpan BETWEEN_GRABBERS_START_INTERVAL = new TimeSpan(0,0,5);

		private static GrabControl _this = null;

		private AppState			_state = null;
		private Settings			_settings = null;
		/// <summary>
		/// Grabbers keyed by the upper-case string of their GUID (see InitGrabber).
		/// </summary>
		private SortedList			_grabbers = null;
		/// <summary>
		/// Profiles loaded from the database. GetProfile appends new ones, so SaveConfiguration
		/// writes them back.
		/// </summary>
		private ArrayList			_grabberProfiles = null;
		private GrabberProfileDatabase _db = null;
		protected System.Timers.Timer	_tmrScheduler = null;
		/// <summary>
		/// Time of the last scheduler start or stop, checked against
		/// BETWEEN_GRABBERS_START_INTERVAL.
		/// </summary>
		private DateTime			_lastGrabberStarted = DateTime.Now;
		private NetHandler			_netHandler = null;
		private Timer				_tmrKeepAlive = null;
		/// <summary>
		/// Arrival time of the last ping reply, written by HandlePingReply and read by OnKeepAlive
		/// under _pingerLock.
		/// </summary>
		private DateTime			_lastPingReply = DateTime.Now;
		private IPEndPoint			_externalIP = null;
		
		// lock object locking event sinks - avoid system-wide deadlock
		private object _internalEventLock = null;
		private object _netEventLock = null;
		private object _uiEventLock = null;
		private object _uiCallbackEventLock = null;
		private object _errorEventLock = null;
		/// <summary>
		/// Guards _lastPingReply and the RTT reporting, which the timer callback and ping replies
		/// share.
		/// </summary>
		private object _pingerLock = null;
		
		public event UICallbackEventHandler UIReflectionRequired = null;
		public event FenviVo.Net.ConnectivityEventHandler ConnectivityChanged = null;

		/// <summary>
		/// The log is opened before the constructor runs, so construction can log. Later calls
		/// return the same instance until DestroyInstance clears it.
		/// </summary>
		public static GrabControl GetInstance()
		{
			if(_this == null)
			{
				Logger.OpenLog("fenvivograbber.log", null);
				_this = new GrabControl();
			}

			return _this;
		}

		/// <summary>
		/// Settings come from grabber.xml and profiles from the profile database. Every video device
		/// gets a grabber with its profile, found by device name and ID or made and added to the
		/// saved list; the archive device comes last.
		/// </summary>
		private GrabControl()
		{
			_internalEventLock = new object();
			_netEventLock = new object();
			_uiEventLock = new object();
			_uiCallbackEventLock = new object();
			_errorEventLock = new object();
			_pingerLock = new object();

			_settings = new Settings("grabber.xml");
			_settings.Load();

			_grabbers = new SortedList();
			_db = new GrabberProfileDatabase(PROFILE_DB_FILE);
			LoadConfiguration();

			foreach(DictionaryEntry device in Grabber.EnumerateDevices())
			{
				InitGrabber((int)device.Key, GetProfile((int)device.Key, (string)device.Value));
			}
			InitGrabber(SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID, GetProfile(SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID, SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_NAME));
		}

		/// <summary>
		/// Matches on both device ID and device name. With no match, a default profile (min free
		/// space 100, mobile mode, not always on) is made and appended, so the next
		/// SaveConfiguration stores it.
		/// </summary>
		private GrabberProfile GetProfile(int id, string grabber)
		{
			foreach(GrabberProfile profile in _grabberProfiles)
			{
				if(profile.ID == id && grabber.Equals(profile.Grabber))
				{
					return profile;
				}
			}

			GrabberProfile newProfile = new GrabberProfile("", 100, false, "", id, grabber, eGrabberMode.mobile, false);
			_grabberProfiles.Add(newProfile);
			return newProfile;
		}

		/// <summary>
		/// OnDestroy runs only when an instance exists. The log is closed and the field cleared
		/// either way, so a later GetInstance builds a fresh instance and reopens the log.
		/// </summary>
		public static void DestroyInstance()
		{
			if(_this != null)
			{
				_this.OnDestroy();
			}

			Logger.CloseLog();
			_this = null;
			GC.Collect();
		}
		
		private void OnDestroy()
		{
			// Scheduler and grabbers are stopped before profiles are saved and grabbers
			// uninitialized.
			StopScheduledTasks();
			SaveConfiguration();

			foreach(Grabber g in _this._grabbers.Values)
			{
				g.UnInit();
			}
			// The pinger stops before the channel closes. A ping failing on a closed channel would
			// call HandleConnectionLoss, which reinitializes a TCP channel.
			StopPinger();
			
			if(_netHandler != null)
			{
				// send end of session
				_netHandler.SendMessageToPresenceServer(new EndOfSessionReport(eOriginatorType.broadcaster));
				// uninit net handler
				_netHandler.UnInit();
			}

			_settings.Save();
		}

		/// <summary>
		/// Init closes the current channel and opens a new one. The user is then replaced with
		/// empty credentials that keep only the Guid.
		/// </summary>
		public void SignOut()
		{
			// send end of session
			_netHandler.SendMessageToPresenceServer(new EndOfSessionReport(eOriginatorType.broadcaster));
			// uninit and init net handler, thus, all messages from presence server 
			// that has not been received / processed will be dropped
			_netHandler.Init();

			// clear current user credentials
			_settings.User = new UserInfo("", "", _settings.Guid);
			_settings.Save();

			SetState(DisconnectedState.GetInstance());
		}
		
		/// <summary>
		/// Setting an equal state does nothing. Otherwise the old state is uninitialized before the
		/// new one is given this controller in Init.
		/// </summary>
		public void SetState(AppState state)
		{
			if(_state != null && _state.Equals(state))
			{
				return;
			}

			if(_state != null)
			{
				_state.UnInit();
			}
			_state = state;
			_state.Init(this);	
		}

		/// <summary>
		/// Raises UIReflectionRequired under its own lock, so UI callbacks coming from different
		/// timer and event threads run one at a time.
		/// </summary>
		public void SetUI(object sender, UICallbackEventArgs e)
		{
			lock(_uiCallbackEventLock)
			{
				if(UIReflectionRequired != null)
				{
					UIReflectionRequired(sender, e);
				}
			}	
		}
		// state & ui events
		public void OnUIEvent(object sender, UIEventArgs e)
		{
			// Exceptions from the state's handler are logged with their stack trace and do not
			// reach the caller.
			try
			{
				lock(_uiEventLock)
				{
					_state.HandleUIEvent(sender, e);
				}
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERROR);
			}
		}

		private void OnNetEvent(object sender, global::FenviVo.Events.NetEventArgs e)
		{
			try
			{
				lock(_netEventLock)
				{
					_state.HandleNetEvent(sender, e);
				}
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERROR);
			}
		}
		
		/// <summary>
		/// Connectivity loss is handled here whatever the current state is; every other error type
		/// goes to the state.
		/// </summary>
		private void OnErrorEvent(object sender, ErrorEventArgs e)
		{
			lock(_errorEventLock)
			{
				Logger.WriteLog("### " + e.ToString());
				switch(e.Type)
				{
					case ErrorEventArgs.eType.NetworkConnectivityLost:
						HandleConnectionLoss();
						break;
					default:
						_state.HandleErrorEvent(sender, e);
						break;
				}
			}
		}

		private void OnInternalEvent(object sender, InternalEventArgs e)
		{
			lock(_internalEventLock)
			{
				_state.HandleInternalEvent(sender, e);
			}
		}

		public void NotifyConnectivityListeners(FenviVo.Net.ConnectivityEventArgs e)
		{
			if(ConnectivityChanged != null)
			{
				ConnectivityChanged(this, e);
			}
		}
		
		/// <summary>
		/// Init runs before the handlers are attached, so any state event raised inside Init is not
		/// seen here. A duplicate GUID key makes SortedList.Add throw.
		/// </summary>
		private void InitGrabber(int id, GrabberProfile profile)
		{
			Grabber grabber = new Grabber(id, profile, this);
			grabber.Init();
			grabber.StateEventHandler += new GrabberStateEventHandler(OnGrabberStateEvent);
			grabber.EncoderEventHandler += new FrameEncoderEventHandler(OnEncoderEvent);
			_grabbers.Add(grabber.Guid.ToString().ToUpper(), grabber);
		}

		/// <summary>
		/// The pinger starts even if the channel did not open (no server yet): its failed send is
		/// a connection loss, which reloads the settings and opens the channel again.
		/// </summary>
		public void Init()
		{
			// A state is set first, so net events arriving once the channel opens have a state to
			// handle them.
			SetState(DisconnectedState.GetInstance());
			_netHandler = new NetHandler(_settings, new global::FenviVo.Events.NetEventHandler(OnNetEvent), new ErrorEventHandler(OnErrorEvent));
			_netHandler.Init();	//listen
			StartPinger();
		}
		
		//Handle error from frame encoder
		private void OnEncoderEvent(object sender, FrameEncoderEventArgs e)
		{
			_state.HandleInternalEvent(sender, new InternalEventArgs(InternalEventArgs.eType.GrabberError, e.Data));
		}

		/// <summary>
		/// Reports the changed grabber to the presence server. It then sets UI mode 0 when this
		/// grabber runs, or 1 when no grabber runs, and finally tells the state.
		/// </summary>
		public void OnGrabberStateEvent(object sender, GrabberStateEventArgs e)
		{
			DistributeGrabberStatus((Grabber)sender);
			
			if(FenviVo.Common.eGrabberState.running == e.State)
			{
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.mode, (byte)0));
			}
			else
			{
				// check if there's some grabber in running state
				bool res = false;
				foreach(Grabber g in _grabbers.Values)
				{
					if(g.State == FenviVo.Common.eGrabberState.running)
					{
						res = true;
						break;
					}
				}
				if(!res)
				{
					SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.mode, (byte)1));
				}
			}

			_state.HandleInternalEvent(sender, new InternalEventArgs(InternalEventArgs.eType.GrabberStatusChanged));
		}

		/// <summary>
		/// Builds one status entry per grabber except the archive device and sends them in one
		/// GrabberStatusResp. The error description is filled in only for grabbers in the error
		/// state. An empty or archive-only list still sends a response with no entries.
		/// </summary>
		public void DistributeGrabberStatus(ArrayList grabbers)
		{
			ArrayList	statusRepresentation = new ArrayList();
			foreach(Grabber grabber in grabbers)
			{
				if(grabber.ID != SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID)
				{
					statusRepresentation.Add(
						new GrabberStatus(
						_externalIP,
						Dns.GetHostName(),
						grabber.Profile.Alias, 
						grabber.Profile.Grabber,
						_settings.MediaTransport,
						grabber.Profile.PublishingPoint,
						grabber.Profile.On.ToString(),
						grabber.Profile.Off.ToString(),
						grabber.Profile.AlwaysOn,
						grabber.State,
						grabber.Profile.Mode,
						grabber.Guid,
						grabber.Profile.SaveCapture,
						grabber.Profile.Public,
						(FenviVo.Common.eGrabberState.error == grabber.State) ? grabber.LastErrorDescription : "",
						grabber.LastFrame
						)
					);
				}	
			}
			
			_netHandler.SendMessageToPresenceServer(new GrabberStatusResp(eOriginatorType.broadcaster, _settings.User.Login, statusRepresentation, ""));
		}

		/// <summary>
		/// Single-grabber form; for the archive device nothing is sent.
		/// </summary>
		public void DistributeGrabberStatus(Grabber g)
		{
			if(g.ID != SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID)
			{
				ArrayList statusRepresentation = new ArrayList();
				statusRepresentation.Add(
					new GrabberStatus(
					_externalIP,
					Dns.GetHostName(),
					g.Profile.Alias,  
					g.Profile.Grabber,
					_settings.MediaTransport,
					g.Profile.PublishingPoint,
					g.Profile.On.ToString(),
					g.Profile.Off.ToString(),
					g.Profile.AlwaysOn,
					g.State,
					g.Profile.Mode,
					g.Guid,
					g.Profile.SaveCapture,
					g.Profile.Public, 
					(FenviVo.Common.eGrabberState.error == g.State) ? g.LastErrorDescription : "",
					g.LastFrame
					)
				);
	
				_netHandler.SendMessageToPresenceServer(new GrabberStatusResp(eOriginatorType.broadcaster, _settings.User.Login, statusRepresentation, ""));				
			}
		}
		/// <summary>
		/// Notifies presence server about grabber activation/deactivation.
		/// </summary>
		public void DistributeGrabberActivationReport(Grabber g, FenviVo.Common.eMode mode, eActivationType activeType)
		{
			_netHandler.SendMessageToPresenceServer(new GrabberActivationReport(
				eOriginatorType.broadcaster,
				g.Profile.Alias,
				activeType,
				mode,
				1,
				g.Profile.PublishingPoint,
				g.Profile.Public,
				g.Profile.Mode));
		}
		/// <summary>
		/// Tells the UI whether the request could be sent and returns the same result.
		/// </summary>
		public bool SendRegistrationRequest(UserInfo user)
		{
			bool res = _netHandler.SendMessageToPresenceServer(new RegistrationReq(eOriginatorType.broadcaster, user));
			SetUI(
				this, 
				new UICallbackEventArgs(
				UICallbackEventArgs.eType.info, 
				res ? "Registering, please wait..." : "Registration request hasn not been sent"));
			return res;
		}

		public bool SendAuthenticationRequest(UserInfo user)
		{
			return _netHandler.SendMessageToPresenceServer(new FenviVo.Net.AuthenticationReq(eOriginatorType.broadcaster, user));
		}

		public bool SendGrabberActivationAllowedRequest(Grabber g, FenviVo.Common.eGrabberMode mode)
		{
			return _netHandler.SendMessageToPresenceServer(
				new GrabberActivationAllowedReq(eOriginatorType.broadcaster, 1, g.Guid, eActivationType.local, mode));
		}

		/// <summary>
		/// Replaces the in-memory profile list with the file contents. It always returns true; an
		/// unreadable file yields an empty or partial list.
		/// </summary>
		public bool LoadConfiguration()
		{
			_grabberProfiles = _db.Load();
			return true;
		}
	
		public bool SaveConfiguration()
		{
			return _db.Save(_grabberProfiles);
		}
		
		/// <summary>
		/// Each call makes a new one-second auto-reset timer; IsSchedulerActive is true while the
		/// field is set. UI scheduler state 0 means running.
		/// </summary>
		public void StartScheduledTasks()
		{
			_tmrScheduler = new System.Timers.Timer(SCHEDULE_TIMER_INTERVAL);
			_tmrScheduler.Elapsed += new System.Timers.ElapsedEventHandler(OnSchedulerEvent);
			_tmrScheduler.AutoReset = true;
			_tmrScheduler.Enabled = true;
			
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.schedulerState, (byte)0));
		}

		/// <summary>
		/// Stops the timer and every grabber, whatever started it, and sets UI scheduler state 1.
		/// </summary>
		public void StopScheduledTasks()
		{
			if(_tmrScheduler != null)
			{
				_tmrScheduler.Stop();
				_tmrScheduler = null;
			}

			foreach(Grabber g in _grabbers.Values)
			{
				g.Stop();
			}

			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.schedulerState, (byte)1));
		}

		/// <summary>
		/// Ticks after StopScheduledTasks cleared the field are ignored, since a
		/// System.Timers.Timer can still raise Elapsed after Stop.
		/// </summary>
		protected void OnSchedulerEvent(Object source, System.Timers.ElapsedEventArgs e)
		{
			if(IsSchedulerActive)
			{
				if(SCHEDULE_TIMER_INTERVAL != ((System.Timers.Timer)source).Interval)
				{
					((System.Timers.Timer)source).Interval = SCHEDULE_TIMER_INTERVAL;
				}
				Schedule();
			}
		}

		/// <summary>
		/// Walks all grabbers: an idle one inside its window is started, and a running one outside
		/// it is stopped. Example: with grabbers A and B both due at 10:00:00, A starts on the
		/// first tick. B fails the 5 s check until a tick at 10:00:05 or later.
		/// </summary>
		public void Schedule()
		{		
			foreach(Grabber grabber in _grabbers.Values)
			{
				if(ShouldGrabberBeActive(grabber.Profile))
				{
					if(FenviVo.Common.eGrabberState.idle == grabber.State)
					{
						// True when at least 5 s have passed since the last scheduler start or
						// stop.
						if(DateTime.Now.Subtract(BETWEEN_GRABBERS_START_INTERVAL).CompareTo(_lastGrabberStarted) >= 0)
						{
							Logger.WriteLog(String.Format("scheduler starts grabber {0}", grabber.Profile.Grabber));
							grabber.Start(_settings.DirectBroadcast, _settings.MediaTransport, true);
							_lastGrabberStarted = DateTime.Now;
						} 
					}
				}
				else
				{
					if(FenviVo.Common.eGrabberState.running == grabber.State)
					{
						if(DateTime.Now.Subtract(BETWEEN_GRABBERS_START_INTERVAL).CompareTo(_lastGrabberStarted) >= 0)
						{
							Logger.WriteLog(String.Format("scheduler stops grabber {0}", grabber.Profile.Grabber));
							grabber.Stop();
							_lastGrabberStarted = DateTime.Now;
						}
					}
				}
			}
		}

		/// <summary>
		/// AlwaysOn wins. Otherwise only the time of day of On and Off counts, placed on today's
		/// date, and the window includes On but excludes Off. Example: On 08:00 and Off 18:00 give
		/// active at 08:00:00 and inactive at 18:00:00.
		/// </summary>
		public bool ShouldGrabberBeActive(GrabberProfile profile)
		{
			if(profile.AlwaysOn)
			{
				return true;
			} 
			
			DateTime now = DateTime.Now;
			DateTime s = new DateTime(now.Year, now.Month, now.Day, profile.On.Hour, profile.On.Minute, profile.On.Second, 0);
			DateTime e = new DateTime(now.Year, now.Month, now.Day, profile.Off.Hour, profile.Off.Minute, profile.Off.Second, 0);
			
			return (now.CompareTo(s) >= 0 && now.CompareTo(e) < 0);
		}

		/// <summary>
		/// Due time 0 sends the first ping at once, then every PingFreq ms, or every
		/// INTERVAL_BETWEEN_PINGS ms while the client settings could not be read (no server yet).
		/// </summary>
		private bool StartPinger() 
		{		
			_tmrKeepAlive = new Timer(new TimerCallback(OnKeepAlive), null, 0, (_settings.ClientSettings.PingFreq > 0) ? _settings.ClientSettings.PingFreq : INTERVAL_BETWEEN_PINGS);
			return true;
		}

		private bool StopPinger() 
		{
			if (_tmrKeepAlive != null)
			{
				_tmrKeepAlive.Dispose();
				_tmrKeepAlive = null;
			}

			return true;
		}

		/// <summary>
		/// Runs on a timer thread each ping period: it checks how old the last reply is, then
		/// always sends a new ping.
		/// </summary>
		private void OnKeepAlive(object param) 
		{
			int d;

			lock(_pingerLock)
			{
				// check that presence server is alive
				d = Util.SystemDateTimeTicksToMs(DateTime.Now.Subtract(_lastPingReply).Ticks);
				if(d > _settings.ClientSettings.PingFreq)
				{
					if(d >= _settings.ClientSettings.ServerAbsenceTimeout)
					{
						HandleConnectionLoss();
					}

					// compute RTT
					d = System.Math.Abs(Util.SystemDateTimeTicksToMs((_lastPingReply.Ticks - DateTime.Now.Subtract(new TimeSpan(0, 0, _settings.ClientSettings.PingFreq/SCHEDULE_TIMER_INTERVAL)).Ticks)/2));
					NotifyConnectivityListeners(new FenviVo.Net.ConnectivityEventArgs(d));
				}
			}

			// A failed send counts as connection loss, including when NetHandler has no channel or
			// no server address.
			if(!_netHandler.SendMessageToPresenceServer(new Ping(eOriginatorType.broadcaster, _settings.User.Login, Version)))
			{
				HandleConnectionLoss();
			}
		}

		/// <summary>
		/// Moves to the disconnected state and reloads client and presence server settings for the
		/// current login. The channel is reopened only when Transport is TCP, which also covers
		/// having no channel.
		/// </summary>
		private void HandleConnectionLoss()
		{
			SetState(DisconnectedState.GetInstance());
			// read IP settings file and Presence server settings file
			_settings.ClientSettings = new ClientSettings(_settings.ClientSettingsUrl, _settings.User.Login);
			_settings.PresenceServer = new PresenceServer(_settings.IPSettingsUrl, _settings.User.Login);
			// reinitialize the net handler only when TCP transport is in use
			switch(_netHandler.Transport)
			{
				case eTransport.tcp:
					_netHandler.Init();
					break;
				default:
					break;
			}
		}
		
		public SortedList Grabbers
		{
			get{return _grabbers;}
		}

		/// <summary>
		/// True from StartScheduledTasks until StopScheduledTasks.
		/// </summary>
		public bool IsSchedulerActive
		{
			get{return null != _tmrScheduler;}
		}

		/// <summary>
		/// A change of media transport restarts every running grabber so it uses the new
		/// transport; an idle one takes it at its next start.
		/// </summary>
		public void HandlePingReply(FenviVo.Net.PingReply msg)
		{
			lock(_pingerLock)
			{
				// The reply time is recorded first, so the RTT below and OnKeepAlive's age check
				// both use it.
				_lastPingReply = DateTime.Now;
				_settings.User.ServiceType = msg.ServiceType;
				// if our transport has been changed
				if(_settings.MediaTransport != msg.MediaTransport)
				{
					_settings.MediaTransport = msg.MediaTransport;
					foreach(Grabber grabber in _grabbers.Values)
					{
						switch(grabber.State)
						{
							case FenviVo.Common.eGrabberState.running:
								grabber.Stop();
								grabber.Start(_settings.DirectBroadcast, _settings.MediaTransport, true);
								break;
							default:
								break;
						}
					}
				}
				
				// compute RTT
				int	d = Util.SystemDateTimeTicksToMs((_lastPingReply.Ticks - msg.Timestamp)/2);
				NotifyConnectivityListeners(new FenviVo.Net.ConnectivityEventArgs(d));						
			}
		}

		// check there's possibility to start one more grabber
		public bool CanGrabberBeStarted(Grabber grabber)
		{
			try
			{
				Yield y = _settings.ServicePolicy.GetYield(_settings.User.ServiceType);
				if(y.MaximumBitrate >= 1)
				{
					int active = 0;
					foreach(Grabber g in _grabbers.Values)
					{
						// cnt if neither ready nor in error
						if(FenviVo.Common.eGrabberState.idle != g.State && FenviVo.Common.eGrabberState.error != g.State)
						{
							active++;
						}
					}

					if(active < y.SimultaneousBroadcast)
					{
						return true;
					}
				}	
			}
			catch(Exception e)
			{}

			return false;
		}
		
		public void DownloadLatestVersion()
		{
			new Thread(new ThreadStart(UpdateDownloadThreadProc)).Start();
		}
		private void UpdateDownloadThreadProc()
		{
			
		}


		public NetHandler NetHandler
		{
			get{return _netHandler;}
		}

		public DateTime LastPingReply
		{
			get{return _lastPingReply;}
		}

		/// <summary>
		/// Setting it recomputes DirectBroadcast from IsConnectionDirect.
		/// </summary>
		public IPEndPoint ExternalIP
		{
			get{return _externalIP;}
			set
			{
				_externalIP = value;
				_settings.DirectBroadcast = IsConnectionDirect;
			}
		}

		public bool IsConnectionDirect	// v_zavisimosti ot togo, na kakom hosta zapuwena soft
		{
			get
			{
				bool bRes = false;
				IPAddress[] hostAddresses = Dns.GetHostByName(Dns.GetHostName()).AddressList;
				IPAddress[] localAddresses = new IPAddress[hostAddresses.Length + 1];

				for(int i = 0; i < hostAddresses.Length; i++)
				{
					localAddresses[i] = hostAddresses[i];
				}
				localAddresses[localAddresses.Length-1] = IPAddress.Parse("127.0.0.1");

				for(int i = 0; i < localAddresses.Length && !bRes; i++)
				{
					bRes = Util.CompareByteArrays(_externalIP.Address.GetAddressBytes(), localAddresses[i].GetAddressBytes());
				}

				return bRes;			
			}
		}

		public Settings Settings
		{
			get{return _settings;}
		}

		/// <summary>
		/// Assembly version, sent in every ping.
		/// </summary>
		public Version Version
		{
			get
			{
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		/// <summary>
		/// Reports sDisconnected until the first SetState.
		/// </summary>
		public eState State
		{
			get
			{
				if(_state == null)
				{
					return eState.sDisconnected;
				}
				
				return _state.State;
			}
		}

		public FenviVo.Common.ClientSettings ClientSettings
		{
			get{return _settings.ClientSettings;}
		}
	}
}
