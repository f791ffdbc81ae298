/*
 * Implements the client's connection states as a state pattern. GrabControl holds one AppState at
 * a time, moves between them with SetState, and forwards network, UI, internal and error events to
 * the current state. Each shown Init sets _app, and UnInit is where a state ends its own work.
 * Each concrete state is a singleton created on first GetInstance call, so fields such as _app,
 * _message and _controlTimer keep their values between visits. DisconnectedState reads the account
 * status from the presence server's ping replies and picks the next state. ConnectedState resends
 * one pending message on a timer and handles version notices, status requests and external-address
 * replies for the states derived from it.
 */
using System;
using System.Threading;
using System.Collections;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Grabber {
    /// <summary>
    /// Base of every state. The event handlers do nothing by default, so a state overrides only the
    /// events it reacts to. Handlers use _app, which stays null until Init has run.
    /// </summary>
    public abstract class AppState {
        public abstract void			Init(GrabControl app);
        public abstract void			UnInit();
        protected GrabControl			_app = null;
        public  GrabControl.eState		State { get { return _state; } }
        /// <summary>
        /// Set by the constructor argument, so the initializer value never outlives construction.
        /// </summary>
        protected GrabControl.eState	_state = GrabControl.eState.sDisconnected;
        protected AppState(GrabControl.eState state) {
            _state = state;
        }
        public virtual void             HandleNetEvent(object sender, NetEventArgs e) {}
        public virtual void				HandleUIEvent(object sender, UIEventArgs e) {}
        public virtual void             HandleInternalEvent(object sender, InternalEventArgs e) {}
        public virtual void             HandleErrorEvent(object sender, ErrorEventArgs e) {}
    }

    /// <summary>
    /// Shared base for states that talk to the presence server. A subclass sets _message and starts
    /// the control timer to resend it; a later reply handler stops the timer.
    /// </summary>
    internal abstract class ConnectedState : AppState {
        /// <summary>
        /// At most one timer is live, because StartControlTimer disposes any previous one before
        /// creating the next.
        /// </summary>
        protected Timer					_controlTimer = null;
        /// <summary>
        /// The request the timer resends. While it is null the timer still fires but sends nothing.
        /// </summary>
        protected NetMessage			_message = null;

        protected ConnectedState(GrabControl.eState state) : base(state) {
        }

        public override void Init(GrabControl app) {
            Logger.WriteLog("Entering " + this.ToString(), Logger.LOG_INTERNAL);

            _app = app;
		}

		/// <summary>
		/// The control timer is not stopped here. A subclass that starts the timer stops it in its
		/// own UnInit, as AuthenticationState does.
		/// </summary>
		public override void UnInit() {
            Logger.WriteLog("Leaving " + this.ToString(), Logger.LOG_INTERNAL);
		}

        /// <summary>
        /// Times are milliseconds for System.Threading.Timer. With dueTime 0 and period 5000, the
        /// first send happens at once and the next ones every five seconds. The callback runs on a
        /// thread-pool thread.
        /// </summary>
        protected void StartControlTimer(Int64 dueTime, Int64 period) {
            StopControlTimer();
            _controlTimer = new Timer(new TimerCallback(OnControlTimer), null, dueTime, period);
        }

        protected void StopControlTimer() {
            if (_controlTimer != null) {
                _controlTimer.Dispose();
                _controlTimer = null;
            }
        }

        /// <summary>
        /// _message is read again at each tick, so replacing it changes what later ticks send
        /// without restarting the timer.
        /// </summary>
        protected void OnControlTimer(object state) {
            if (_message != null) {
                _app.NetHandler.SendMessageToPresenceServer(_message);
            }
        }

        public override void HandleNetEvent(object sender, NetEventArgs e) {
            base.HandleNetEvent(sender, e);

            // ExtractID reads only the message ID. Each case then parses the whole payload and
            // ignores it unless IsValid is true.
            switch (NetMessage.ExtractID(e.Data)) {
            // generic
            case NetMessage.ID_PING_REPLY:
                PingReply   ping = new PingReply(e.Data);

                // Only replies from the presence server count. The ping is handed to the
                // application first, and then a required update moves the client to DisabledState.
                // An optional update has no case here.
                if (ping.IsValid && 
                    eOriginatorType.presence_server == ping.OriginatorType) {

                    _app.HandlePingReply(ping);
                    switch (ping.VersionUpdate) {
                    case eVersionUpdateStatus.vNewerRequired:
                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification,
                                                                 new Notification(new UrlLink("Newer version must be installed, visit homepage for details or click here to download.", _app.ClientSettings.LatestGrabber),
                                                                                  20000,
                                                                                  Notification.eType.tUrlLink)));
                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Update required"));
                        // An immediate update disables the client for as long as the pings
                        // require it.
                        _app.SetState(DisabledState.GetInstance());
                        break;
                    }
                }
                break;

            case NetMessage.ID_GRABBER_STATUS_REQ:
                // Before an external address is known, status requests are dropped. After that,
                // the status of all grabbers is sent from a new ArrayList copied from
                // Grabbers.Values.
                if (_app.ExternalIP != null) {
                    GrabberStatusReq request = new GrabberStatusReq(e.Data);

                    if (request.IsValid) {
                        _app.DistributeGrabberStatus(new ArrayList(_app.Grabbers.Values));
                    }
                }
                break;

            case NetMessage.ID_EXTERNAL_IP_RESP:
                ExternalIpResp resp = new ExternalIpResp(e.Data);

                if (resp.IsValid) {
                    _app.ExternalIP = resp.ExternalIP;
                    // Once the address is known, resending its request stops and every grabber's status is
                    // sent out again with it.
                    if (_message is ExternalIpReq) StopControlTimer();
                    _app.DistributeGrabberStatus(new ArrayList(_app.Grabbers.Values));

                    // Connectivity is tested again only while direct broadcast is on, and the test
                    // result replaces the flag. A failed test turns it off, so later address
                    // replies skip the test until the flag is set again.
                    if (_app.Settings.DirectBroadcast) {
                        _app.Settings.DirectBroadcast = new Net.ConnectivityValidator(_app.Settings.ClientSettings.ConnTesterUrl,
                                                                                      new System.Net.IPEndPoint(_app.ExternalIP.Address, _app.ClientSettings.MediaBasePort),
                                                                                      _app.Settings.ClientSettings.ConnTimeout).ValidateConnectivity();
                    }
                }
                break;
            }
		}

		public override void HandleUIEvent(object sender, UIEventArgs e) {
            base.HandleUIEvent(sender, e);
		}

		public override void HandleInternalEvent(object sender, InternalEventArgs e) {}

		public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}

        public override string ToString() {
            return "ConnectedState";
        }
    }
	
	/// <summary>
	/// Singleton state that sends an authentication request for the configured user every five
	/// seconds until the presence server answers.
	/// </summary>
	internal class AuthenticationState : ConnectedState {
        protected static AuthenticationState _this = null;
        
        public static AuthenticationState GetInstance() {
            if (null == _this) {
                _this = new AuthenticationState(GrabControl.eState.sAuthentication);
            }
            return _this;
        }
    
        protected AuthenticationState(GrabControl.eState state) : base(state) {
        }

        public override void Init(GrabControl app) {
            Logger.WriteLog("Entering " + this.ToString(), Logger.LOG_INTERNAL);

            _app = app;				
            // The UI receives the numeric state value and then a status text.
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.state, (byte)_state));
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Authenticating..."));
            _message = new AuthenticationReq(eOriginatorType.broadcaster, _app.Settings.User);
            // _message is assigned before the timer starts, so the immediate first tick already
            // sends the request.
            StartControlTimer(0, 5000);
		}

		public override void UnInit() {
            // Stopping the timer here ends the resends whenever this state is left.
            StopControlTimer();
            Logger.WriteLog("Leaving " + this.ToString(), Logger.LOG_INTERNAL);
		}

		public override void HandleNetEvent(object sender, NetEventArgs e) {
            // The base handler runs first. A ping that requires an update can therefore switch to
            // DisabledState before this switch looks at the same message.
            base.HandleNetEvent(sender, e);

			switch (NetMessage.ExtractID(e.Data)) {
			// generic
			case NetMessage.ID_PING_REPLY:
                PingReply   ping = new PingReply(e.Data);

                if (ping.IsValid && 
                    eOriginatorType.presence_server == ping.OriginatorType) {

                    _app.HandlePingReply(ping);
                }
				break;

            case NetMessage.ID_AUTHENTICATION_RESP:
                AuthenticationResp resp = new AuthenticationResp(e.Data);

                if (resp.IsValid && 
                    eOriginatorType.presence_server == resp.OriginatorType) {

                    // rOk marks the settings as authenticated and enters ReadyState. Any other
                    // result is shown as info text and as a warning, resending stops, and the
                    // client moves to RegistrationState.
                    switch (resp.Result) {
                    case eAuthenticationResult.rOk:
                        _app.Settings.IsAuthenticated = true;
                        _app.SetState(ReadyState.GetInstance());
                        break;

                    default:
                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, resp.ErrorDescription));
                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(resp.ErrorDescription, Notification.eType.tWarning)));
                        StopControlTimer();
                        _app.SetState(RegistrationState.GetInstance());
                        break;
                    }
                }
                break;
            }
		}
		
		public override void HandleUIEvent(object sender, UIEventArgs e) {
			switch (e.Type) {
			// generic
            case UIEventArgs.eType.RetrySignIn:
                _message = new AuthenticationReq(eOriginatorType.broadcaster, _app.Settings.User);
                StartControlTimer(0, 5000);
				break;

            // Only RetrySignIn and SignOut are handled. Other UI events are ignored because the
            // base handler is not called.
            case UIEventArgs.eType.SignOut:
                _app.SignOut();
				break;
			}
		}
		
		public override void HandleInternalEvent(object sender, InternalEventArgs e) {}

		public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}

        public override string ToString() {
            return "AuthenticationState";
        }
    }

	/// <summary>
	/// Reached from ConnectedState when an update is required and from DisconnectedState for a
	/// disabled account. It starts no timer and shows only its state, then waits for ping replies
	/// to pick the next state.
	/// </summary>
	internal class DisabledState : ConnectedState {
        protected static DisabledState _this = null;
        
        public static DisabledState GetInstance() {
            if (null == _this) {
                _this = new DisabledState(GrabControl.eState.sDisabled);
            }
            return _this;
        }
    
        protected DisabledState(GrabControl.eState state) : base(state) {
        }

        public override void Init(GrabControl app) {
            Logger.WriteLog("Entering " + this.ToString(), Logger.LOG_INTERNAL);

            _app = app;				
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.state, (byte)_state));
		}

		public override void UnInit() {
            Logger.WriteLog("Leaving " + this.ToString(), Logger.LOG_INTERNAL);
		}

		public override void HandleNetEvent(object sender, NetEventArgs e) {
			// The base handler is not called, so while disabled, update notices, status requests
			// and external-address replies are ignored. Only the account status in a ping that
			// no longer requires an update leads out of this state.
			switch (NetMessage.ExtractID(e.Data)) {
			// generic
			case (ushort)NetMessage.ID_PING_REPLY:
                PingReply   ping = new PingReply(e.Data);

                if (ping.IsValid && 
                    eOriginatorType.presence_server == ping.OriginatorType) {

                    _app.HandlePingReply(ping);
                    // While the update is still required, the ping is recorded but no transition
                    // happens.
                    if (eVersionUpdateStatus.vNewerRequired == ping.VersionUpdate) {
                        break;
                    }
                    // sDisabled has no case, so a ping still reporting a disabled account leaves
                    // the client in this state.
                    switch (ping.UserAccountStatus) {
                    case eUserAccountStatus.sValid:
                    case eUserAccountStatus.sAboutToExpire:
                        _app.SetState(AuthenticationState.GetInstance());
                        break;
                       
                    case eUserAccountStatus.sExpired:
                        _app.SetState(RechargeState.GetInstance());
                        break;

                    case eUserAccountStatus.sNotRegistered:
                        _app.SetState(RegistrationState.GetInstance());
                        break;
                    }
                }
                break;
			}
		}
        
		public override void HandleUIEvent(object sender, UIEventArgs e) {
			switch (e.Type) {
			// generic
            case UIEventArgs.eType.SignOut:
                _app.SignOut();
				break;
			}
		}
		
		public override void HandleInternalEvent(object sender, InternalEventArgs e) {}

		public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}

        public override string ToString() {
            return "DisabledState";
        }
    }
    
    /// <summary>
    /// Starting state, used before the presence server reports on the account. It derives from
    /// AppState directly, so it has no control timer and none of the connected-state handling.
    /// </summary>
    internal class DisconnectedState : AppState {
        protected static DisconnectedState _this = null;
        
        public static DisconnectedState GetInstance() {
            if (null == _this) {
                _this = new DisconnectedState(GrabControl.eState.sDisconnected);
            }
            return _this;
        }
    
        protected DisconnectedState(GrabControl.eState state) : base(state) {
        }

        public override void Init(GrabControl app) {
            Logger.WriteLog("Entering " + this.ToString(), Logger.LOG_INTERNAL);

            _app = app;
            // Scheduled tasks are stopped each time this state is entered, so coming back here
            // halts them.
            _app.StopScheduledTasks();                
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Connecting..."));
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.state, (byte)_state));
		}

		public override void UnInit() {
            Logger.WriteLog("Leaving " + this.ToString(), Logger.LOG_INTERNAL);
		}

		public override void HandleNetEvent(object sender, NetEventArgs e) {
			switch (NetMessage.ExtractID(e.Data)) {
			// generic
			case (ushort)NetMessage.ID_PING_REPLY:
                PingReply   ping = new PingReply(e.Data);

                if (ping.IsValid && 
                    eOriginatorType.presence_server == ping.OriginatorType) {

                    _app.HandlePingReply(ping);
                    // An optional update only shows an info notice with duration value 20000. A
                    // required update is not checked here, so the account status alone chooses the
                    // next state.
                    switch (ping.VersionUpdate) {
                    case eVersionUpdateStatus.vNewerAvailable:
                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification,
                                                                 new Notification("Newer version available, visit homepage for details",
                                                                                  20000,
                                                                                  Notification.eType.tInfo)));
                        break;
                    }

                    // Valid and about-to-expire accounts both go to authentication. A status with
                    // no case leaves the client here until the next ping.
                    switch (ping.UserAccountStatus) {
                    case eUserAccountStatus.sValid:
                    case eUserAccountStatus.sAboutToExpire:
                        _app.SetState(AuthenticationState.GetInstance());
                        break;
                       
                    case eUserAccountStatus.sExpired:
                        _app.SetState(RechargeState.GetInstance());
                        break;

                    case eUserAccountStatus.sDisabled:
                        _app.SetState(DisabledState.GetInstance());
                        break;

                    case eUserAccountStatus.sNotRegistered:
                        _app.SetState(RegistrationState.GetInstance());
                        break;
                    }
                }
				break;
			}
		}
        
		public override void HandleUIEvent(object sender, UIEventArgs e) {
			switch (e.Type) {
			// generic
            case UIEventArgs.eType.SignOut:
                _app.SignOut();
				break;
			
            // Other UI events go to the AppState default, which does nothing.
            default:
                base.HandleUIEvent(sender, e);
                break;
			}
		}
		
		public override void HandleInternalEvent(object sender, InternalEventArgs e) {}

		public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}

        public override string ToString() {
            return "DisconnectedState";
        }
    }
}
