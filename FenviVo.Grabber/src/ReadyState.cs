/*
 * Runs the grabber client's ready state, which it enters once the user is signed in and leaves for
 * another state when the presence server reports a different account status. On entry it saves
 * settings, refreshes device profiles, reports the platform and asks the presence server for the
 * external IP address. The reply starts a periodic camera-status broadcast and the archive device.
 * After that, requests relayed through the presence server start or stop grabbers, change their
 * settings, list recorded .lsm files and drive the archive player. Replies go back to the
 * requester wrapped in a TunnelTransporter.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Threading;

using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Net;

namespace FenviVo.Grabber
{
    // ReadyState
    class ReadyState : ConnectedState
    {
        /// <summary>
        /// Lazily creates one shared instance, so fields keep their values between visits to this
        /// state; Init resets the ones that must start fresh.
        /// </summary>
        public static ReadyState GetInstance()
        {
            if (_this == null)
                _this = new ReadyState(GrabControl.eState.sReady);

            return _this;
        }

        #region Protected methods

        protected ReadyState(GrabControl.eState state)
            : base(state)
        {
        }

        #endregion

        #region Init and uninit

        public override void Init(GrabControl app)
        {
            Generic.Logger.WriteLog("Entering " + ToString(), Generic.Logger.LOG_INTERNAL);

            // Backdating by 10 days makes the first "about to expire" ping reply in each visit
            // well past the 12-hour throttle, so it notifies at once.
            _lastExpirationNotification = DateTime.Now.Subtract(TimeSpan.FromDays(10));

            _app = app;

            // Settings are persisted on every entry into the ready state.
            _app.Settings.Save();

            // The state id is sent as a byte, so the UI learns which state is active before it
            // gets the status text.
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.state, (byte)_state));
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Ready"));

            // Refresh user's devices settings in case administrator modified them via profile settings through the web interface
            foreach (Grabber grabber in _app.Grabbers.Values)
                grabber.Profile.Refresh(_app.Settings.IPSettingsUrl, _app.Settings.User.Login);

            // Get external ip-address and set grabber ip address redirectors
            _app.NetHandler.SendMessageToPresenceServer(new MobilePlatformReport(Common.eOriginatorType.broadcaster, 
                                                                                 Environment.OSVersion.ToString(), 
                                                                                 "",
                                                                                 _app.Settings.MediaTransport));

            // The external IP request is placed in _message and the control timer is started with
            // due time 0 and period 5000. The answer arrives as ID_EXTERNAL_IP_RESP in
            // HandleNetEvent.
            _message = new ExternalIpReq(Common.eOriginatorType.broadcaster);
            StartControlTimer(0, 5000);

            if (_app.Settings.CheckForUpdate)
            {
                // A negative CompareTo result means the running version orders before the latest
                // one advertised in the client settings. Only then is the download link shown,
                // with -1 passed as its duration argument.
                if (_app.Version.CompareTo(_app.Settings.ClientSettings.LatestGrabberVersion) < 0)
                {
                    // Notify user about new version availability
                    _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification,
                                                             new Notification(new UrlLink("Newer version available.\nClick here to download.",
                                                                                          _app.Settings.ClientSettings.LatestGrabber),
                                                                              -1,
                                                                              Notification.eType.tUrlLink)));
                }
            }
        }

        /// <summary>
        /// Stops the preview broadcast and the application's scheduled tasks before the state is
        /// left.
        /// </summary>
        public override void UnInit()
        {
            StopCamPreviewTimer();
            _app.StopScheduledTasks();

            Generic.Logger.WriteLog("Leaving " + ToString(), Generic.Logger.LOG_INTERNAL);
        }

        #endregion

        #region Camera preview

        /// <summary>
        /// Stops any existing timer first, so at most one preview timer is alive and a restart
        /// replaces the old schedule. Both values are in milliseconds, as System.Threading.Timer
        /// takes them.
        /// </summary>
        protected void StartCamPreviewTimer(long dueTime, long period)
        {
            StopCamPreviewTimer();
            _camPreviewTimer = new System.Threading.Timer(new TimerCallback(OnPreviewTimer), null, dueTime, period);
        }

        /// <summary>
        /// Safe to call repeatedly: a null field means no timer is running, and the field is
        /// cleared after Dispose so the next start creates a new one.
        /// </summary>
        protected void StopCamPreviewTimer()
        {
            if (_camPreviewTimer != null)
            {
                _camPreviewTimer.Dispose();
                _camPreviewTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread at each preview tick. It stays silent until the external IP
        /// is known, then broadcasts the status of all grabbers from an ArrayList copy of the
        /// current grabber values.
        /// </summary>
        protected void OnPreviewTimer(object state)
        {
            if(_app.ExternalIP != null)
                _app.DistributeGrabberStatus(new System.Collections.ArrayList(_app.Grabbers.Values));
        }

        #endregion

        #region Message Handling

        /// <summary>
        /// The base class handles the message first, then this state acts on its own message IDs.
        /// Any ID not listed here is ignored.
        /// </summary>
        public override void HandleNetEvent(object sender, NetEventArgs e)
        {
            base.HandleNetEvent(sender, e);

            switch (NetMessage.ExtractID(e.Data))
            {
                // Only a valid reply from the presence server is acted on. The application
                // processes it first, then an unauthenticated session moves to the authentication
                // state.
                case (ushort)NetMessage.ID_PING_REPLY:
                    {
                        PingReply resp = new PingReply(e.Data);
                        if (resp.IsValid && resp.OriginatorType == Common.eOriginatorType.presence_server)
                        {
                            _app.HandlePingReply(resp);

                            if (!resp.Authenticated)
                            {
                                _app.SetState(AuthenticationState.GetInstance());
                            }

                            // Each account status sets the UI text or moves to the matching state:
                            // expired to recharge, disabled to disabled, and not registered to
                            // registration. A valid account shows the service name from
                            // UserInfo.ServiceTypes, indexed by the reply's service type.
                            switch (resp.UserAccountStatus)
                            {
                                case eUserAccountStatus.sValid:
                                    {
                                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, string.Format("{0}", UserInfo.ServiceTypes[(int)resp.ServiceType])));
                                    }
                                    break;

                                case eUserAccountStatus.sAboutToExpire:
                                    {
                                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Service is about to expire"));

                                        DateTime currrentTime = DateTime.Now;
                                        // Example: if a notice was shown at 08:00, a reply at
                                        // 14:00 gives 6 hours, which is under 12, so nothing is
                                        // shown. A reply at 20:30 gives 12.5 hours, so the
                                        // recharge link is shown again and the time is reset.
                                        TimeSpan notine = currrentTime.Subtract(_lastExpirationNotification);
                                        if (notine.CompareTo(TimeSpan.FromHours(12)) < 0)
                                            break;

                                        // Notify user about subscription expiration
                                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification,
                                                                                 new Notification(new UrlLink("Service is about to expire.\nClick here to recharge.",
                                                                                                              string.Format("{0}?login={1}", 
                                                                                                                            _app.Settings.ClientSettings.RechargeUrl, 
                                                                                                                            _app.Settings.User.Login)),
                                                                                                  -1,
                                                                                                  Notification.eType.tUrlLink)));

                                        // The throttle is measured from when the notice was sent,
                                        // not from when the status first appeared.
                                        _lastExpirationNotification = DateTime.Now;
                                    }
                                    break;

                                case eUserAccountStatus.sExpired:
                                    {
                                        _app.SetState(RechargeState.GetInstance());
                                    }
                                    break;

                                case eUserAccountStatus.sDisabled:
                                    {
                                        _app.SetState(DisabledState.GetInstance());
                                    }
                                    break;

                                case eUserAccountStatus.sNotRegistered:
                                    {
                                        _app.SetState(RegistrationState.GetInstance());
                                    }
                                    break;
                            }
                        }
                    }
                    break;

                // Grabbers are keyed by upper-case id, so the requested id is upper-cased before
                // lookup. An unknown grabber ends the case without any reply.
                case NetMessage.ID_GRABBER_ACTIVATION_REQ:
                    {
                        GrabberActivationReq req = new GrabberActivationReq(e.Data);
                        if (req.IsValid)
                        {
                            if (!_app.Grabbers.Contains(req.Grabber.ToUpper()))
                                break;

                            Grabber grabber = _app.Grabbers[req.Grabber.ToUpper()] as Grabber;

							// Start or stop capturing process
                            if (req.Mode == Common.eMode.on)
                            {
                                // A start request only acts when the grabber is idle or in error.
                                // For a grabber that is already running, the profile is left alone
                                // and the reply simply reports its current state.
                                if (Common.eGrabberState.idle == grabber.State || Common.eGrabberState.error == grabber.State)
                                {
                                    // The remote request overrides the profile's capture, public
                                    // and mode settings before starting, and marks the grabber as
                                    // mobile-driven.
                                    grabber.Profile.SaveCapture = req.Capture;
                                    grabber.Profile.Public = req.Public;
                                    grabber.Profile.Mode = Common.eGrabberMode.mobile;

                                    grabber.Start(_app.Settings.DirectBroadcast, _app.Settings.MediaTransport, true);

                                    _app.DistributeGrabberActivationReport(grabber, 
                                                                           Common.eMode.on, 
                                                                           Common.eActivationType.remote);
                                }
                            }
                            else if (Common.eMode.off == req.Mode)
                            {
                                // A stop request is carried out whatever the grabber's current
                                // state.
                                grabber.Stop();
                                _app.DistributeGrabberActivationReport(grabber, 
                                                                       Common.eMode.off, 
                                                                       Common.eActivationType.remote);
                            }
                            // A reply is sent for every valid request on a known grabber, even
                            // when the mode was neither on nor off. It carries the upper-cased
                            // GUID string, the state after the action and the last error text,
                            // tunneled to the requester's IP.
                            _app.NetHandler.SendMessageToPresenceServer(new TunnelTransporter(Common.eOriginatorType.broadcaster, req.OriginatorIP, new GrabberActivationResp(Common.eOriginatorType.broadcaster,
                                                                                                                                                                                       grabber.Guid.ToString().ToUpper(),
                                                                                                                                                                                       grabber.State,
                                                                                                                                                                                       grabber.LastErrorDescription).Serialize()));
                        }
                    }
                    break;

                // Same flow as ID_GRABBER_ACTIVATION_REQ, but the request's grabber id is a
                // non-string value converted with ToString, and the reply carries the grabber's
                // Guid value rather than a string.
                case NetMessage.ID_MOBILE_GRABBER_ACTIVATION_REQ:
                    {
                        MobileGrabberActivationReq req = new MobileGrabberActivationReq(e.Data);
                        if (req.IsValid)
                        {
                            if (!_app.Grabbers.Contains(req.Grabber.ToString().ToUpper()))
                                break;

                            Grabber grabber = _app.Grabbers[req.Grabber.ToString().ToUpper()] as Grabber;

                            // Start or stop capturing process
                            if (req.Mode == Common.eMode.on)
                            {
                                if (Common.eGrabberState.idle == grabber.State || Common.eGrabberState.error == grabber.State)
                                {
                                    grabber.Profile.SaveCapture = req.Capture;
                                    grabber.Profile.Public = req.Public;
                                    grabber.Profile.Mode = Common.eGrabberMode.mobile;

                                    grabber.Start(_app.Settings.DirectBroadcast, _app.Settings.MediaTransport, true);

                                    _app.DistributeGrabberActivationReport(grabber, Common.eMode.on, Common.eActivationType.remote);
                                }
                            }
                            else if (Common.eMode.off == req.Mode)
                            {
                                grabber.Stop();
                                _app.DistributeGrabberActivationReport(grabber, 
                                                                       Common.eMode.off, 
                                                                       Common.eActivationType.remote);
                            }

                            _app.NetHandler.SendMessageToPresenceServer(new TunnelTransporter(Common.eOriginatorType.broadcaster, 
                                                                                              req.OriginatorIP, 
                                                                                              new MobileGrabberActivationResp(Common.eOriginatorType.broadcaster,
                                                                                                                              grabber.Guid,
                                                                                                                              grabber.State,
                                                                                                                              grabber.LastErrorDescription).Serialize()));
                        }
                    }
                    break;

				// Updates the profile's mode, public flag and capture flag in place. Instead of
				// replying to the requester, the new status is broadcast to all listeners.
				case NetMessage.ID_SET_GRABBER_PARAM_REQ:
					{
						SetGrabberParamReq req = new SetGrabberParamReq(e.Data);
						if (req.IsValid)
						{
							if (!_app.Grabbers.Contains(req.Grabber.ToUpper()))
								break;

							Grabber grabber = _app.Grabbers[req.Grabber.ToUpper()] as Grabber;

							grabber.Profile.Mode = req.GrabberMode;

							grabber.Profile.Public = req.Public;

							grabber.Profile.SaveCapture = req.Capture;

							_app.DistributeGrabberStatus(grabber);
						}
					}
					break;

                // Reply to an activation the client asked permission for. When allowed, the
                // grabber is started without checking its current state, and both an activation
                // report and a status update are sent. A missing grabber is ignored.
                case NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_RESP:
                    {
                        GrabberActivationAllowedResp resp = new GrabberActivationAllowedResp(e.Data);
                        if (resp.IsValid)
                        {
                            if (resp.Allowed)
                            {
                                if (!_app.Grabbers.Contains(resp.Guid.ToString().ToUpper()))
                                    break;

                                Grabber grabber = _app.Grabbers[resp.Guid.ToString().ToUpper()] as Grabber;

                                grabber.Start(_app.Settings.DirectBroadcast, _app.Settings.MediaTransport, true);

                                _app.DistributeGrabberActivationReport(grabber, 
                                                                       Common.eMode.on, 
                                                                       resp.ActivationType);
                                _app.DistributeGrabberStatus(grabber);
                            }
                            else
                            {
                                // A refusal only shows the server's reason as a warning, with
                                // 10000 as the notification's duration argument. The grabber is
                                // not touched.
                                _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification, 
                                                                         new Notification(resp.Reason, 
                                                                                          10000,
                                                                                          Notification.eType.tWarning)));
                            }
                        }
                    }
                    break;

                // The camera id comes from inside the quality object.
                case NetMessage.ID_MOBILE_SET_MEDIA_STREAM_QUALITY_REQ:
                    {
                        MobileSetMediaStreamQualityReq req = new MobileSetMediaStreamQualityReq(e.Data);
                        if (req.IsValid)
                        {
                            if (!_app.Grabbers.Contains(req.Quality.Cam.ToString().ToUpper()))
                                break;

                            Grabber grabber = _app.Grabbers[req.Quality.Cam.ToString().ToUpper()] as Grabber;
                            // The reply echoes the grabber's FrameStreamQuality as read back after
                            // assignment, not the request's value.
                            grabber.FrameStreamQuality = req.Quality;

							_app.NetHandler.SendMessageToPresenceServer(new TunnelTransporter(Common.eOriginatorType.broadcaster,
																							  req.OriginatorIP,
																							  new MobileSetMediaStreamQualityResp(Common.eOriginatorType.broadcaster, grabber.FrameStreamQuality).Serialize()));

                        }
                    }
                    break;

                // Any valid reply (re)starts the preview broadcast at once with the configured
                // interval. StartCamPreviewTimer replaces any earlier timer, so repeated replies
                // do not stack timers. The archive device is started as well.
                case NetMessage.ID_EXTERNAL_IP_RESP:
                    {
                        ExternalIpResp req = new ExternalIpResp(e.Data);
                        if (req.IsValid)
                        {
                            StartCamPreviewTimer(0, _app.Settings.ClientSettings.PreviewUpdateInterval);
                            
                            StartArchiveDevice();
                        }
                    }
                    break;
				
				// Builds one reply covering all grabbers: the archive device contributes a status
				// record, and every other grabber contributes the .lsm recordings in its capture
				// folder. If no archive device exists, the status stays null in the reply.
				case NetMessage.ID_MOBILE_CAPTURED_FILES_INFO_REQ:
					{
						MobileCapturedFilesInfoReq req = new MobileCapturedFilesInfoReq(e.Data);
						if (req.IsValid)
						{
							// Send response to request just received
							GrabberStatus grabberStatistics = null;

							ArrayList archivedRecords = new ArrayList();
							foreach (Grabber grabber in _app.Grabbers.Values)
							{
								//Archived clips also have to be included from Master Camera! 
								if (grabber.ID == SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID)	
								{
									// The status is built from the archive device's profile, state
									// and last frame. The error text is filled only when the
									// device is in the error state and is empty otherwise.
									grabberStatistics = new GrabberStatus(	new GrabberStatus(_app.Settings.User.Login, 
																							  _app.ExternalIP, 
																							  System.Net.Dns.GetHostName(),
																							  grabber.Profile.Alias,
                                                                                              grabber.Profile.Grabber,
																							  _app.Settings.MediaTransport,
																							  grabber.Profile.PublishingPoint,
																							  grabber.Profile.On.ToString(),
																							  grabber.Profile.Off.ToString(),
																							  grabber.Profile.AlwaysOn,
																							  grabber.State,
																							  grabber.Profile.Mode,
																							  grabber.Guid,
																							  grabber.Profile.SaveCapture,
																							  grabber.Profile.Public,
																							  Common.eGrabberState.error == grabber.State ? grabber.LastErrorDescription : "",
																							  grabber.LastFrame));
								}
								else
								// Archive records shall be from .lsm files
								{
									// The try covers one grabber's folder. A missing folder or
									// unreadable file is logged, skips the rest of that folder,
									// and the loop moves on to the next grabber.
									try
									{
										// The pattern "*lsm" also matches names ending in "lsm"
										// without a dot. Such names are still listed, but they
										// keep their full name because the suffix strip below only
										// removes ".lsm".
										string[] capFiles = Directory.GetFiles(grabber.Profile.CaptureDir, 
																			   string.Format("*{0}", "lsm"));

										for (int i = 0; i < capFiles.Length; ++i)
										{
											CaptureFileReader captureFile = new CaptureFileReader();
											// A file that the reader cannot start is left out of
											// the list without any log entry.
											if (captureFile.Start(capFiles[i]))
											{
												// Keeps the text after the last backslash. For
												// example, "C:\caps\clip1.lsm" becomes "clip1.lsm",
												// while a path with no backslash is kept whole.
												string name = capFiles[i].LastIndexOf("\\") >= 0 ? capFiles[i].Substring(capFiles[i].LastIndexOf("\\") + 1, capFiles[i].Length - capFiles[i].LastIndexOf("\\") - 1) : capFiles[i];

												if (name.EndsWith(".lsm"))
													name = name.Substring(0, name.Length - ".lsm".Length);

												// Each record holds the bare name, the duration in
												// whole milliseconds, the creation time as Unix
												// milliseconds and the frame rate cast to a byte.
												archivedRecords.Add(new CaptureInfo(name, (long)captureFile.Duration.TotalMilliseconds, Generic.Util.DateTimeToUnixMilliseconds(captureFile.CreationTime), (byte)captureFile.FrameRate));

												captureFile.Stop();
											}
										}
									}
									catch (Exception e1)
									{
										Generic.Logger.WriteLog(string.Format("{0}: {1}", this, e1.Message), Generic.Logger.LOG_ERROR);
										Generic.Logger.WriteLog(e1.StackTrace, Generic.Logger.LOG_ERROR);
									}
								}
							}

							_app.NetHandler.SendMessageToPresenceServer(new TunnelTransporter(Common.eOriginatorType.broadcaster,
																							  req.OriginatorIP,
																							  new MobileCapturedFilesInfoResp(Common.eOriginatorType.broadcaster, grabberStatistics, archivedRecords).Serialize()));
						}
					}
					break;

				// Finds the named recording in any non-archive capture folder and hands it to the
				// archive device along with the requested command and position. A reply with an
				// empty or explanatory error text is always sent back.
				case NetMessage.ID_MOBILE_ARCHIVE_PLAYER_CMD_REQ:
					{
						MobileArchivePlayerCmdReq req = new MobileArchivePlayerCmdReq(e.Data);
						if (req.IsValid)
						{
							MobileArchivePlayerCmdResp cmdResp = null; 
							// The requester sends the bare clip name; ".lsm" is added back to
							// match the file's whole name (or whole path, as listed where paths use
							// '/'), so "1.lsm" does not match "clip1.lsm", and the first hit wins.
							string name = req.Name + ".lsm";
							string path = null;
							// Look up the file in the capture folders
							foreach (Grabber grabber in _app.Grabbers.Values)
							{
								// The archive device's own folder is not searched; only ordinary
								// capture folders are.
								if (grabber.ID != SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID)
								{
									try
									{
										string[] capFiles = Directory.GetFiles(grabber.Profile.CaptureDir,
																			  string.Format("*{0}", "lsm"));
									// The inner break only leaves this file loop. The check after
									// the catch block then stops the grabber loop once a file has
									// been found and still exists.
									for (int i = 0; i < capFiles.Length; ++i)
									{
										if (Path.GetFileName(capFiles[i]).Equals(name) || capFiles[i].Equals(name))
										{
											path = capFiles[i];																					
											break;
										}																				
									}															
									}
									catch (Exception e1)
									{
										Generic.Logger.WriteLog(string.Format("{0}: {1}", this, e1.Message), Generic.Logger.LOG_ERROR);
										Generic.Logger.WriteLog(e1.StackTrace, Generic.Logger.LOG_ERROR);
									
									}

									if (path != null && File.Exists(path))
									{
										break;
									}
								}
							}

							// File.Exists is checked again because the file can disappear between
							// listing and use. A missing file yields the "doesn't exist" reply.
							if (path != null && File.Exists(path))
							{
								Grabber archiveDevice = null;
								// The first grabber with the archive device id plays the clip.
								// Without one, the reply reports the player as inaccessible.
								foreach (Grabber grabber in _app.Grabbers.Values)
								{
									if (grabber.ID == SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID)
									{
										archiveDevice = grabber;
										break;
									}
								}


								if (archiveDevice != null)
								{
									// The result of SetMedia decides between an empty error text
									// and the failure message. The reply repeats the request's
									// name and command either way.
									if (archiveDevice.SetMedia(path, req.Command, req.Position))
										cmdResp = new MobileArchivePlayerCmdResp(Common.eOriginatorType.broadcaster, req.Name, req.Command, "");
									else
										cmdResp = new MobileArchivePlayerCmdResp(Common.eOriginatorType.broadcaster, req.Name, req.Command, "Archive player failed to perform specified command!");
								}
								else
									cmdResp = new MobileArchivePlayerCmdResp(Common.eOriginatorType.broadcaster, req.Name, req.Command, "Archive player inaccessible!");
							}
							else
								cmdResp = new MobileArchivePlayerCmdResp(Common.eOriginatorType.broadcaster, req.Name, req.Command, "Required file doesn't exist!");

							_app.NetHandler.SendMessageToPresenceServer(new TunnelTransporter(Common.eOriginatorType.broadcaster,
																							  req.OriginatorIP,
																							  cmdResp.Serialize()));
						}
					}break;

            }
        }

        /// <summary>
        /// Starts each grabber whose id equals the archive device id, using the same broadcast and
        /// transport settings as a camera. It is called once the external IP is known.
        /// </summary>
        void StartArchiveDevice()
        {
            foreach (Grabber grabber in _app.Grabbers.Values)
                if (SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID == grabber.ID)
                    grabber.Start(_app.Settings.DirectBroadcast, _app.Settings.MediaTransport, true);
        }

        /// <summary>
        /// Only sign-out is handled here; the application does the work and any resulting state
        /// change. Other UI events are ignored in this state.
        /// </summary>
        public override void HandleUIEvent(object sender, UIEventArgs e)
        {
            switch (e.Type)
            {
                case UIEventArgs.eType.SignOut:
                    {
                        _app.SignOut();
                    }
                    break;

                default:
                    break;
            }
        }

        public override void HandleInternalEvent(object sender, InternalEventArgs e)
        {
            switch (e.Type)
            {
                case InternalEventArgs.eType.sPreviewUpdateLow:
                    {
                        // A low preview-update signal restarts the broadcast after a one-second
                        // delay at the configured interval, replacing the current timer.
                        StartCamPreviewTimer(1000, _app.Settings.ClientSettings.PreviewUpdateInterval);
                    }
                    break;
            }
        }

        /// <summary>
        /// Errors are not handled in this state.
        /// </summary>
        public override void HandleErrorEvent(object sender, FenviVo.Events.ErrorEventArgs e)
        {
        }

        #endregion

        #region Object representation

        /// <summary>
        /// Used in the "Entering" and "Leaving" log lines and as the prefix of error log entries.
        /// </summary>
        public override string ToString()
        {
            return "ReadyState";
        }

        #endregion

        #region Private data
        /// <summary>
        /// The single shared instance returned by GetInstance; it stays null until first use.
        /// </summary>
        protected static ReadyState _this = null;
        /// <summary>
        /// Time of the last expiration notice. Init resets it on every entry, so the throttle does
        /// not carry over between visits.
        /// </summary>
        protected DateTime _lastExpirationNotification = DateTime.Now.Subtract(TimeSpan.FromDays(10));
        /// <summary>
        /// Null while no preview timer is running; only StartCamPreviewTimer and
        /// StopCamPreviewTimer change it.
        /// </summary>
        protected System.Threading.Timer _camPreviewTimer = null;
        #endregion
    }
}
