/*
 * Runs the registration state, entered when the presence server reports an unregistered account,
 * and clears the stored login and password on entry. A Register or SignIn action from the UI
 * stores the matching request in _message and starts the control timer, with a 10000 period for
 * registration and 5000 for sign-in. A successful registration saves settings and moves to
 * authentication, and a successful sign-in moves straight to the ready state. Any failure stops
 * the timer, shows the server's error text and returns the UI to waiting for registration input.
 */
using System;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Net;

namespace FenviVo.Grabber
{
    // RegistrationState
    class RegistrationState : ConnectedState
    {
        /// <summary>
        /// Lazily created shared instance, reused each time the application enters this state.
        /// </summary>
        public static RegistrationState GetInstance()
        {
            if (_this == null)
                _this = new RegistrationState(GrabControl.eState.sRegistration);

            return _this;
        }

        #region Protected methods

        protected RegistrationState(GrabControl.eState state) : base(state) {}

        #endregion

        #region Init and uninit

        public override void Init(GrabControl app)
        {
            Generic.Logger.WriteLog("Entering " + ToString(), Generic.Logger.LOG_INTERNAL);

            _app = app;

            // Blanking the credentials means a registration or sign-in uses whatever the UI
            // supplies afterwards, not a previously stored account.
            _app.Settings.User.Login    = "";
            _app.Settings.User.Password = "";

            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.state, (byte)_state));
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Welcome to FenviVo, please register"));
        }

        /// <summary>
        /// Clearing _message and stopping the control timer ensures no registration or sign-in
        /// request outlives this state.
        /// </summary>
        public override void UnInit()
        {
            _message = null;
            StopControlTimer();
            Generic.Logger.WriteLog("Leaving " + ToString(), Generic.Logger.LOG_INTERNAL);
        }

        #endregion

        #region Message handling

        public override void HandleNetEvent(object sender, NetEventArgs e)
        {
            base.HandleNetEvent(sender, e);

            switch (NetMessage.ExtractID(e.Data))
            {
                // Ping replies are passed to the application only when valid and sent by the
                // presence server; the account status they carry is not acted on here.
                case NetMessage.ID_PING_REPLY:
                    {
                        PingReply resp = new PingReply(e.Data);
                        if (resp.IsValid && resp.OriginatorType == Common.eOriginatorType.presence_server)
                        {
                            _app.HandlePingReply(resp);
                        }
                    }
                    break;

                case (ushort)NetMessage.ID_REGISTRATION_RESP:
                    {
                        RegistrationResp req = new RegistrationResp(e.Data);

                        // Invalid replies, or replies from anything other than the presence
                        // server, are dropped without stopping the timer.
                        if (!req.IsValid || req.OriginatorType != Common.eOriginatorType.presence_server)
                            break;

                        switch (req.UserAccountStatus)
                        {
                            // An account that is about to expire still counts as registered.
                            // Settings are saved before moving to authentication, so the
                            // registered credentials are persisted first.
                            case eUserAccountStatus.sAboutToExpire:
                            case eUserAccountStatus.sValid:
                                {
                                    _app.Settings.Save();
                                    _app.SetState(AuthenticationState.GetInstance());
                                }
                                break;

                            // Any other status stops the control timer, shows the error as both
                            // text and a notification with 10000 as its duration argument, and
                            // asks the UI to wait for new registration input.
                            default:
                                StopControlTimer();
                                _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, req.ErrorDescription));
                                _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(req.ErrorDescription, 10000, Notification.eType.tError)));
                                _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.waitReg));
                                break;
                        }
                    }
                    break;

                case NetMessage.ID_AUTHENTICATION_RESP:
                    {
                        AuthenticationResp resp = new AuthenticationResp(e.Data);
                        if (resp.IsValid && resp.OriginatorType == Common.eOriginatorType.presence_server)
                        {
                            switch (resp.Result)
                            {
                                // A successful sign-in marks the settings as authenticated and
                                // skips the authentication state, going directly to ready.
                                case eAuthenticationResult.rOk:
                                    {
                                        _app.Settings.IsAuthenticated = true;
                                        _app.SetState(ReadyState.GetInstance());
                                    }
                                    break;

                                // The notification here is built without the 10000 duration
                                // argument used for registration errors. The control timer is
                                // stopped last, after the UI has been updated.
                                default:
                                    {
                                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, resp.ErrorDescription));
                                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(resp.ErrorDescription, Notification.eType.tError)));
                                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.waitReg));
                                        StopControlTimer();
                                    }
                                    break;
                            }
                        }
                    }
                    break;
            }
        }

        public override void HandleUIEvent(object sender, UIEventArgs e)
        {
            switch (e.Type)
            {
                // The registration request captures the current user settings when it is created,
                // and the control timer starts with due time 0 and period 10000.
                case UIEventArgs.eType.Register:
                    {
                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Registering, please wait..."));
                        _message = new RegistrationReq(Common.eOriginatorType.broadcaster, _app.Settings.User);
                        StartControlTimer(0, 10000);
                    }
                    break;

                case UIEventArgs.eType.SignIn:
                    {
                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Authenticating, please wait..."));
                        // Sign-in uses the same mechanism as registration, but with an
                        // authentication request and a 5000 period.
                        _message = new AuthenticationReq(Common.eOriginatorType.broadcaster, _app.Settings.User);
                        StartControlTimer(0, 5000);
                    }
                    break;
            }
        }

        public override void HandleInternalEvent(object sender, InternalEventArgs e) {}

        public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}

        #endregion

        #region Object representation

        public override string ToString()
        {
            return "RegistrationState";
        }

        #endregion

        #region Private data
        protected static RegistrationState _this = null;
        #endregion
    }
}
