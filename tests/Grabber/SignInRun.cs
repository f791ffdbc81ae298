using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using FenviVo.Stubs;
using Xunit;

namespace FenviVo.Tests.GrabberCore
{
	/// <summary>
	/// A Grabber run (see GrabberRun) against the presence stand-in in the same process: grabber.xml
	/// points at the stand-in, and the addresses fixed in the code reach it through the proxy
	/// setting. The media server address is a closed port, so the archive device never streams.
	/// </summary>
	internal sealed class SignInRun : IDisposable
	{
		public const string LOGIN = "ann@camhost.example";
		public const string PASSWORD = "secret";
		private static int _nextPort = 33000 + (Environment.TickCount & 0x1ff) * 8;

		public readonly GrabberRun Run = new GrabberRun();
		public readonly PresenceStub Presence = new PresenceStub();

		/// <summary>
		/// With saved false the Grabber starts with no account in grabber.xml; otherwise with
		/// LOGIN and PASSWORD saved. The stand-in holds LOGIN with the given billing status, or
		/// no account when status is null.
		/// </summary>
		public SignInRun(bool saved, eUserAccountStatus? status) : this(saved, status, eTransport.udp)
		{
		}

		public SignInRun(bool saved, eUserAccountStatus? status, eTransport signalling)
		{
			int port = Interlocked.Add(ref _nextPort, 8);
			Presence.HttpPort = port;
			Presence.PresencePort = port + 1;
			Presence.SignalingPort = port + 2;
			Presence.MobileMediaBroadcaster = new IPEndPoint(IPAddress.Loopback, port + 3);
			Presence.SignalingTransport = signalling;
			Presence.PingFreq = 200;
			Presence.ServerAbsenceTimeout = 1500;
			WebRequest.DefaultWebProxy = new WebProxy(Presence.BaseUrl, true);
			Assert.True(Presence.Start());
			if (status != null)
			{
				Presence.AddAccount(LOGIN, PASSWORD);
				Presence.SetAccountStatus(LOGIN, status.Value);
			}
			if (saved)
			{
				SaveCredentials(LOGIN, PASSWORD);
			}
			Presence.WriteGrabberSettings("grabber.xml");
		}

		/// <summary>
		/// Writes grabber.xml with these credentials, pointed at the stand-in.
		/// </summary>
		public void SaveCredentials(string login, string password)
		{
			GrabberRun.SaveCredentials(login, password);
			Presence.WriteGrabberSettings("grabber.xml");
		}

		public GrabControl Control { get { return Run.Control; } }

		public GrabControl Start()
		{
			return Run.Start();
		}

		/// <summary>
		/// What the registration panel does: fills in the user, then raises the UI event.
		/// </summary>
		public void Panel(UIEventArgs.eType type, string login, string password)
		{
			if (type == UIEventArgs.eType.Register) Control.Settings.User.Guid = Control.Settings.Guid;
			Control.Settings.User.Login = login;
			Control.Settings.User.Password = password;
			Control.OnUIEvent(this, new UIEventArgs(type));
		}

		public bool WaitForState(GrabControl.eState state)
		{
			return Poll.Until(() => Control.State == state && Run.Reported(UICallbackEventArgs.eType.state, (byte)state), 8000);
		}

		public bool WaitForReport(UICallbackEventArgs.eType type, object data)
		{
			return Poll.Until(() => Run.Reported(type, data), 8000);
		}

		public void Dispose()
		{
			Run.Dispose();
			Presence.Stop();
		}
	}
}
