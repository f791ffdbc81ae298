/*
 * Runs the Grabber's sign-in flow against a presence server in the same process through SignInRun,
 * raising UI events on GrabControl and checking the state it reaches and the reports it sends
 * back. SignInRun's first argument decides whether credentials are saved in grabber.xml, and its
 * second sets the account's billing status on the server. WaitForState needs both the state and a
 * matching state report. Run.Reported searches every callback recorded so far, so some tests clear
 * the callbacks first to make only later reports count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests.GrabberCore
{
	/// <summary>
	/// The sign-in jobs, each driven as MainFrame drives GrabControl, against the presence stand-in.
	/// </summary>
	public class SignInJobTests
	{
		[Fact]
		public void FirstStart_ShowsRegistration_RefusalKeepsThePanel_NewAccountSignsIn()
		{
			using (SignInRun run = new SignInRun(false, eUserAccountStatus.sValid))
			{
				run.Start();
				// With no saved credentials the Grabber goes straight to the registration state.
				Assert.True(run.WaitForState(GrabControl.eState.sRegistration));

				// The stand-in refuses a login that is taken: the panel says so and is usable again.
				run.Panel(UIEventArgs.eType.Register, SignInRun.LOGIN, "other");
				// The waitReg report with null data marks the panel as usable again, and the
				// reason for the refusal comes as a separate info report.
				Assert.True(run.WaitForReport(UICallbackEventArgs.eType.waitReg, null));
				Assert.True(run.Run.Reported(UICallbackEventArgs.eType.info, "Login " + SignInRun.LOGIN + " is already taken"));
				Assert.Equal(GrabControl.eState.sRegistration, run.Control.State);

				// Panel copies the settings Guid into the user only for Register; the new login is
				// then signed in and saved to grabber.xml.
				run.Panel(UIEventArgs.eType.Register, "bob@camhost.example", "pw");
				Assert.True(Poll.Until(() => run.Presence.IsSignedIn("bob@camhost.example"), 8000));
				// Nobody has paid for the new account.
				Assert.True(run.WaitForState(GrabControl.eState.sRecharge));
				Assert.Contains("<login>bob@camhost.example</login>", File.ReadAllText("grabber.xml"));
			}
		}

		[Fact]
		public void SignInFromPanel_WrongPasswordKeepsThePanel_RightOneSignsIn()
		{
			using (SignInRun run = new SignInRun(false, eUserAccountStatus.sValid))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sRegistration));

				run.Panel(UIEventArgs.eType.SignIn, SignInRun.LOGIN, "wrong");
				Assert.True(run.WaitForReport(UICallbackEventArgs.eType.waitReg, null));
				Assert.True(run.Run.Reported(UICallbackEventArgs.eType.info, "Wrong password"));
				// A refusal leaves the state at registration, so the right password can be tried
				// without a restart.
				Assert.Equal(GrabControl.eState.sRegistration, run.Control.State);

				run.Panel(UIEventArgs.eType.SignIn, SignInRun.LOGIN, SignInRun.PASSWORD);
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
			}
		}

		[Fact]
		public void SavedCredentials_PaidAccount_SignsInByItself()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
				Assert.True(run.Presence.IsSignedIn(SignInRun.LOGIN));
				Assert.True(run.WaitForReport(UICallbackEventArgs.eType.info, "Basic"));
			}
		}

		[Fact]
		public void UnpaidAccount_ShowsServiceExpiredAndTheRechargeLink()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sExpired))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sRecharge));
				Assert.True(run.Run.Reported(UICallbackEventArgs.eType.info, "Service is expired"));
				Notification popup = LastNotification(run);
				Assert.Equal(Notification.eType.tUrlLink, popup.Type);
				// The link is the server's base URL, then the recharge path, then the login as a
				// query parameter.
				Assert.Equal(run.Presence.BaseUrl + "/recharge?login=" + SignInRun.LOGIN, ((UrlLink)popup.Data).Url);
			}
		}

		[Fact]
		public void DisabledAccount_ShowsTheDisabledState()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sDisabled))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sDisabled));
			}
		}

		[Fact]
		public void NewerVersionRequired_StaysDisabled()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				// The second argument, true here and false in the next test, makes the newer
				// version a required update rather than a notice.
				run.Presence.SetLatestVersion(new Version(99, 0), true);
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sDisabled));
				Assert.True(run.Run.Reported(UICallbackEventArgs.eType.info, "Update required"));
				// Pings keep saying the account is paid; the Grabber stays disabled.
				System.Threading.Thread.Sleep(1000);
				// A second of pings reporting a valid account does not lift the version block.
				Assert.Equal(GrabControl.eState.sDisabled, run.Control.State);
			}
		}

		[Fact]
		public void NewerVersionAvailable_ShowsANotice()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				run.Presence.SetLatestVersion(new Version(99, 0), false);
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
				// An optional update adds an info notification and still lets the Grabber reach
				// Ready.
				Assert.Equal(Notification.eType.tInfo, LastNotification(run).Type);
			}
		}

		[Fact]
		public void Connectivity_FollowsPings_LostServerGivesConnecting_ItsReturnSignsInAgain()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				List<ConnectivityEventArgs> levels = new List<ConnectivityEventArgs>();
				// The control is created and the handler attached before Init, so connectivity
				// changes from the start are caught; levels is locked because the events arrive
				// from other threads.
				run.Run.Create().ConnectivityChanged += delegate(object sender, ConnectivityEventArgs e) { lock (levels) levels.Add(e); };
				run.Control.Init();
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
				Assert.True(Poll.Until(() => { lock (levels) return levels.Count >= 3; }, 3000));
				lock (levels) Assert.Equal(ConnectivityEventArgs.eLevel.high, levels[levels.Count - 1].Level);

				run.Presence.StopPresence();
				// Callbacks are cleared right after the loss, so WaitForState and Reported see
				// only the reports that follow it and not the earlier Ready.
				lock (run.Run.Callbacks) run.Run.Callbacks.Clear();
				Assert.True(run.WaitForState(GrabControl.eState.sDisconnected));
				Assert.True(run.Run.Reported(UICallbackEventArgs.eType.info, "Connecting..."));
				// Late replies are estimated from the time since the last one.
				lock (levels) Assert.NotEqual(ConnectivityEventArgs.eLevel.high, levels[levels.Count - 1].Level);

				// Once presence answers again, the Grabber signs in again by itself.
				Assert.True(run.Presence.StartPresence());
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
			}
		}

		/// <summary>
		/// Started while neither the presence server nor its documents answer, the Grabber keeps
		/// pinging and signs in once they come up.
		/// </summary>
		[Fact]
		public void StartedBeforeTheServer_SignsInOnceItComesUp()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				run.Presence.Stop();
				run.Start();
				System.Threading.Thread.Sleep(3000);
				// Three seconds after starting with no server, the state is still disconnected
				// rather than registration or another failure state.
				Assert.Equal(GrabControl.eState.sDisconnected, run.Control.State);

				Assert.True(run.Presence.Start());
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
			}
		}

		[Fact]
		public void SignOut_EndsTheSessionAndShowsRegistration_ExitReportsTheEnd()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
				run.Control.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.SignOut));
				// Sign-out must end the server session, return to registration and empty the saved
				// login.
				Assert.True(Poll.Until(() => !run.Presence.IsSignedIn(SignInRun.LOGIN), 3000));
				Assert.True(run.WaitForState(GrabControl.eState.sRegistration));
				Assert.Contains("<login></login>", File.ReadAllText("grabber.xml"));

				run.Panel(UIEventArgs.eType.SignIn, SignInRun.LOGIN, SignInRun.PASSWORD);
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
				// Stopping the run also ends the session on the server.
				run.Run.Stop();
				Assert.True(Poll.Until(() => !run.Presence.IsSignedIn(SignInRun.LOGIN), 3000));
			}
		}

		/// <summary>
		/// Returns the Data of the latest notification callback as a Notification, or null when
		/// none was reported; it holds the lock on Callbacks as the other readers do.
		/// </summary>
		private static Notification LastNotification(SignInRun run)
		{
			lock (run.Run.Callbacks)
			{
				UICallbackEventArgs last = run.Run.Callbacks.FindLast(e => e.Type == UICallbackEventArgs.eType.notification);
				return (last == null) ? null : (Notification)last.Data;
			}
		}
	}
}
