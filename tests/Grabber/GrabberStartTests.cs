using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using FenviVo.Tests.Common;
using Xunit;
using GrabberDevice = FenviVo.Grabber.Grabber;

namespace FenviVo.Tests.GrabberCore
{
	/// <summary>
	/// One Grabber run as the program makes it (GrabControl.GetInstance, then Init as
	/// MainFrame.OnLoad does), in its own working folder. The addresses fixed in the code go
	/// through a proxy setting that points at a closed loopback port, so they fail at once.
	/// </summary>
	internal sealed class GrabberRun : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "fenvivo-grabber-" + Guid.NewGuid().ToString("N"));
		public readonly List<UICallbackEventArgs> Callbacks = new List<UICallbackEventArgs>();
		public GrabControl Control;
		private readonly string _savedDir = Environment.CurrentDirectory;
		private readonly IWebProxy _savedProxy = WebRequest.DefaultWebProxy;

		public GrabberRun()
		{
			Directory.CreateDirectory(Dir);
			Environment.CurrentDirectory = Dir;
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port);
			closed.Stop();
		}

		public GrabControl Create()
		{
			Control = GrabControl.GetInstance();
			Control.UIReflectionRequired += delegate(object sender, UICallbackEventArgs e) { lock (Callbacks) Callbacks.Add(e); };
			return Control;
		}

		public GrabControl Start()
		{
			Create().Init();
			return Control;
		}

		public void Stop()
		{
			GrabControl old = Control;
			GrabControl.DestroyInstance();
			Control = null;
			// A ping under way may still mark the old controller's settings changed, and their
			// finalizer would save them later in another test's folder: it ends, and they are saved here.
			System.Threading.Thread.Sleep(200);
			old.Settings.Save();
		}

		/// <summary>
		/// Writes grabber.xml in the working folder with these credentials saved.
		/// </summary>
		public static void SaveCredentials(string login, string password)
		{
			File.WriteAllText("grabber.xml", "<grab><version>2</version><user_inf><login>" + login + "</login><psw>"
				+ Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)) + "</psw></user_inf><check_for_update>False</check_for_update></grab>");
		}

		public bool Reported(UICallbackEventArgs.eType type, object data)
		{
			lock (Callbacks) return Callbacks.Exists(e => e.Type == type && Equals(data, e.Data));
		}

		public void Dispose()
		{
			if (Control != null) Stop();
			Environment.CurrentDirectory = _savedDir;
			WebRequest.DefaultWebProxy = _savedProxy;
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}

		public static GrabberProfile ProfileOf(GrabControl control, int id)
		{
			foreach (GrabberDevice g in control.Grabbers.Values)
			{
				if (g.ID == id) return g.Profile;
			}
			return null;
		}
	}

	public class GrabberStartTests
	{
		[Fact]
		public void Start_MakesAGrabberPerCameraAndTheArchive_AndReportsConnecting()
		{
			using (GrabberRun run = new GrabberRun())
			{
				GrabControl control = run.Start();

				SortedList devices = Capture.EnumerateVideoDevices();
				Assert.Equal(devices.Count + 1, control.Grabbers.Count);
				foreach (DictionaryEntry device in devices)
				{
					Assert.Equal(device.Value, GrabberRun.ProfileOf(control, (int)device.Key).Grabber);
				}
				Assert.Equal(SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_NAME, GrabberRun.ProfileOf(control, SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID).Grabber);

				Assert.Equal(GrabControl.eState.sDisconnected, control.State);
				Assert.True(run.Reported(UICallbackEventArgs.eType.state, (byte)GrabControl.eState.sDisconnected));
				Assert.True(run.Reported(UICallbackEventArgs.eType.info, "Connecting..."));
			}
		}

		[Fact]
		public void SettingsAndProfilesWrittenByOneRun_AreReadByTheNext()
		{
			using (GrabberRun run = new GrabberRun())
			{
				GrabControl control = run.Start();
				control.Settings.User = new UserInfo("bob@camhost.example", "pa ss", control.Settings.Guid);
				control.Settings.CheckForUpdate = false;
				GrabberRun.ProfileOf(control, 0).Alias = "Front door";
				GrabberRun.ProfileOf(control, 0).MinFreeDriveSpaceMB = 250;
				GrabberRun.ProfileOf(control, 0).On = new DateTime(2000, 1, 1, 8, 30, 15);
				GrabberRun.ProfileOf(control, 0).Off = new DateTime(2000, 1, 1, 17, 45, 0);
				GrabberRun.ProfileOf(control, 0).AlwaysOn = true;
				run.Stop();

				control = run.Start();
				Assert.Equal("bob@camhost.example", control.Settings.User.Login);
				Assert.Equal("pa ss", control.Settings.User.Password);
				Assert.False(control.Settings.CheckForUpdate);
				Assert.Equal("Front door", GrabberRun.ProfileOf(control, 0).Alias);
				Assert.Equal(250, GrabberRun.ProfileOf(control, 0).MinFreeDriveSpaceMB);
				Assert.Equal(new TimeSpan(8, 30, 15), GrabberRun.ProfileOf(control, 0).On.TimeOfDay);
				Assert.Equal(new TimeSpan(17, 45, 0), GrabberRun.ProfileOf(control, 0).Off.TimeOfDay);
				Assert.True(GrabberRun.ProfileOf(control, 0).AlwaysOn);
				// Each device found its saved profile again instead of adding a new one.
				Assert.Equal(control.Grabbers.Count, new GrabberProfileDatabase("grabprofdb.xml").Load().Count);
			}
		}

		/// <summary>
		/// The presence server is looked up at grabber.xml's ip_settings_url for the saved login,
		/// not at the built-in directory.
		/// </summary>
		[Fact]
		public void SavedIpSettingsUrlAndLogin_PickThePresenceServer()
		{
			using (GrabberRun run = new GrabberRun())
			using (LoopbackHttp directory = new LoopbackHttp())
			{
				directory.Body = "<server><presence><ip><address>127.0.0.1</address><port>17007</port></ip></presence></server>";
				File.WriteAllText("grabber.xml", "<grab><version>2</version><user_inf><login>bob@camhost.example</login><psw></psw></user_inf>"
					+ "<ip_settings_url>" + directory.Url + "ip.xml?user=</ip_settings_url><client_settings_url>" + directory.Url + "cs.xml?user=</client_settings_url></grab>");

				GrabControl control = run.Create();

				IPEndPoint[] ip = control.Settings.PresenceServer.IP;
				Assert.Equal(new IPEndPoint(IPAddress.Loopback, 17007), ip[ip.Length - 1]);
				Assert.Contains(directory.Requests, r => r.StartsWith("GET /ip.xml?user=bob "));
			}
		}
	}
}
