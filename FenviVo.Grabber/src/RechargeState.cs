/*
 * Handles the state for an expired account. Entry stops scheduled tasks, shows the expired status
 * and posts a recharge link, then the state waits for presence-server ping replies. Each reply's
 * account status picks the next state through _app.SetState. Only sign-out is acted on from the
 * UI, and internal and error events are ignored. Init must run before any handler, because it is
 * where _app is assigned.
 */
using System;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Net;

namespace FenviVo.Grabber
{
    // RechargeState
    class RechargeState : ConnectedState
    {
        /// <summary>
        /// The first call builds the instance tagged with GrabControl.eState.sRecharge, and later
        /// calls return that same object.
        /// </summary>
        public static RechargeState GetInstance()
        {
            if (_this == null)
                _this = new RechargeState(GrabControl.eState.sRecharge);

            return _this;
        }

        #region Protected methods

        protected RechargeState(GrabControl.eState state) : base(state) {}

        #endregion

        #region Init and uninit

        /// <summary>
        /// _app is assigned before any UI or task call because every member below reads it. The UI
        /// then gets the state code, then the status text, then the recharge link.
        /// </summary>
        public override void Init(GrabControl app)
        {
            Generic.Logger.WriteLog("Entering " + ToString(), Generic.Logger.LOG_INTERNAL);

            _app = app;
            // Scheduled tasks stop on entry so nothing keeps capturing while the service is
            // expired.
            _app.StopScheduledTasks();

            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.state, (byte)_state));
            // The recharge link appends the stored login as a query value. For example,
            // RechargeUrl "R" and login "bob" give "R?login=bob".
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.info, "Service is expired"));
            // Notify user about subscription expiration
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification,
                                                     new Notification(new UrlLink("Service is expired.\nClick here to recharge.",
                                                                                  string.Format("{0}?login={1}",
                                                                                                _app.Settings.ClientSettings.RechargeUrl,
                                                                                                _app.Settings.User.Login)),
                                                                      -1,
                                                                      Notification.eType.tUrlLink)));
        }

        /// <summary>
        /// Leaving only logs; nothing started by Init needs undoing here.
        /// </summary>
        public override void UnInit()
        {
            Generic.Logger.WriteLog("Leaving " + ToString(), Generic.Logger.LOG_INTERNAL);
        }

        #endregion

        #region Message handling

        public override void HandleNetEvent(object sender, NetEventArgs e)
        {
            // The base handler sees every message before the switch below, so shared
            // connected-state handling still runs while expired.
            base.HandleNetEvent(sender, e);

            switch (NetMessage.ExtractID(e.Data))
            {
                case (ushort)NetMessage.ID_PING_REPLY:
                    {
                        PingReply resp = new PingReply(e.Data);
                        // Replies that fail validation or come from another originator are
                        // dropped, and the state does not change.
                        if (resp.IsValid && resp.OriginatorType == Common.eOriginatorType.presence_server)
                        {
                            // The reply goes to the app before its status is examined, so the app
                            // is updated even when a transition follows.
                            _app.HandlePingReply(resp);

                            // Any ping while expired is checked again: an active or
                            // about-to-expire account goes back through authentication instead of
                            // straight to ready, so the full sign-in entry steps repeat.
                            switch (resp.UserAccountStatus)
                            {
                                // About-to-expire and valid share one branch, since both mean the
                                // account can be used again.
                                case eUserAccountStatus.sAboutToExpire:
                                case eUserAccountStatus.sValid:
                                    {
                                        _app.SetState(AuthenticationState.GetInstance());
                                    }
                                    break;

                                // An account that is still expired matches no case and keeps this
                                // state, so the next ping checks it again.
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
            }
        }

        /// <summary>
        /// Sign-out is the only UI action acted on here; any other type reaches default and is
        /// ignored.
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

        /// <summary>
        /// Internal events do nothing in this state, and neither do error events below.
        /// </summary>
        public override void HandleInternalEvent(object sender, InternalEventArgs e)
        {
        }

        public override void HandleErrorEvent(object sender, ErrorEventArgs e)
        {

        }

        #endregion

        #region Object representation

        /// <summary>
        /// This text appears in the entering and leaving log lines.
        /// </summary>
        public override string ToString()
        {
            return "RechargeState";
        }

        #endregion

        #region Private data

        /// <summary>
        /// Single shared instance created on first GetInstance; fields persist between entries.
        /// </summary>
        protected static RechargeState _this = null;

        #endregion
    }
}
