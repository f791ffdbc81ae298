using System;
using System.Threading;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using Xunit;
using GrabberDevice = FenviVo.Grabber.Grabber;

namespace FenviVo.Tests.GrabberCore
{
	/// <summary>
	/// The state machine's rules and branches the sign-in jobs rest on.
	/// </summary>
	public class SignInRuleTests
	{
		/// <summary>
		/// Billing changes reach every signed-in state through the pings: each account status
		/// from Ready, Recharge and Disabled.
		/// </summary>
		[Fact]
		public void AccountStatus_MovesBetweenReadyRechargeAndDisabled()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sReady));

				run.Presence.SetAccountStatus(SignInRun.LOGIN, eUserAccountStatus.sAboutToExpire);
				Assert.True(run.WaitForReport(UICallbackEventArgs.eType.info, "Service is about to expire"));
				Assert.Equal(GrabControl.eState.sReady, run.Control.State);

				Step(run, eUserAccountStatus.sExpired, GrabControl.eState.sRecharge);
				Step(run, eUserAccountStatus.sDisabled, GrabControl.eState.sDisabled);
				Step(run, eUserAccountStatus.sValid, GrabControl.eState.sReady);
				Step(run, eUserAccountStatus.sDisabled, GrabControl.eState.sDisabled);
				Step(run, eUserAccountStatus.sExpired, GrabControl.eState.sRecharge);
				Step(run, eUserAccountStatus.sAboutToExpire, GrabControl.eState.sReady);
			}
		}

		private static void Step(SignInRun run, eUserAccountStatus status, GrabControl.eState state)
		{
			lock (run.Run.Callbacks) run.Run.Callbacks.Clear();
			run.Presence.SetAccountStatus(SignInRun.LOGIN, status);
			Assert.True(run.WaitForState(state), status + " should lead to " + state);
		}

		[Fact]
		public void SavedCredentialsRefused_LeadToRegistration()
		{
			using (SignInRun run = new SignInRun(false, null))
			{
				run.Presence.AddAccount(SignInRun.LOGIN, "changed");
				run.Presence.SetAccountStatus(SignInRun.LOGIN, eUserAccountStatus.sValid);
				run.SaveCredentials(SignInRun.LOGIN, SignInRun.PASSWORD);
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sRegistration));
				Assert.True(run.Run.Reported(UICallbackEventArgs.eType.state, (byte)GrabControl.eState.sAuthentication));
				Assert.True(run.Run.Reported(UICallbackEventArgs.eType.info, "Wrong password"));
			}
		}

		/// <summary>
		/// A sign-in request that gets no answer is sent again until one comes.
		/// </summary>
		[Fact]
		public void UnansweredSignIn_IsSentAgain()
		{
			using (SignInRun run = new SignInRun(false, eUserAccountStatus.sValid))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sRegistration));
				run.Presence.StopPresence();
				run.Panel(UIEventArgs.eType.SignIn, SignInRun.LOGIN, SignInRun.PASSWORD);
				Thread.Sleep(300);
				Assert.True(run.Presence.StartPresence());
				Thread.Sleep(1000);
				Assert.Equal(GrabControl.eState.sRegistration, run.Control.State);
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
			}
		}

		/// <summary>
		/// A media transport named by the pings that differs from the Grabber's own is taken
		/// over without starting a camera nobody asked to start.
		/// </summary>
		[Fact]
		public void MediaTransportFromPings_StartsNoIdleCamera()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid))
			{
				run.Presence.MediaTransport = eTransport.udp;
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
				Assert.Equal(eTransport.udp, run.Control.Settings.MediaTransport);
				Thread.Sleep(500);
				foreach (GrabberDevice g in run.Control.Grabbers.Values)
				{
					if (g.ID >= 0) Assert.Equal(eGrabberState.idle, g.State);
				}
			}
		}

		/// <summary>
		/// Over TCP signalling the lost link itself starts the reconnection.
		/// </summary>
		[Fact]
		public void TcpSignalling_LostServerGivesConnecting_ItsReturnSignsInAgain()
		{
			using (SignInRun run = new SignInRun(true, eUserAccountStatus.sValid, eTransport.tcp))
			{
				run.Start();
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
				lock (run.Run.Callbacks) run.Run.Callbacks.Clear();
				run.Presence.StopPresence();
				Assert.True(run.WaitForState(GrabControl.eState.sDisconnected));
				Assert.True(run.Presence.StartPresence());
				Assert.True(run.WaitForState(GrabControl.eState.sReady));
			}
		}
	}
}
