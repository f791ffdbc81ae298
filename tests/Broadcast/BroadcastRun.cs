using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Grabber;
using FenviVo.Net;
using FenviVo.Stubs;
using Xunit;
using GrabberDevice = FenviVo.Grabber.Grabber;

namespace FenviVo.Tests.Broadcast
{
	/// <summary>
	/// One Grabber run as MainFrame runs it (GrabControl.GetInstance, then Init) in its own working
	/// folder, signed in to the presence stand-in with an account the test marked paid, and with
	/// the media server stand-in at the directory's mobile_media_broadcaster address.
	/// </summary>
	internal sealed class BroadcastRun : IDisposable
	{
		public const string LOGIN = "cam@camhost.example";
		private static int _nextPort = 21000 + (Environment.TickCount & 0x3ff) * 8;

		public readonly string Dir = Path.Combine(Path.GetTempPath(), "fenvivo-broadcast-" + Guid.NewGuid().ToString("N"));
		public readonly List<UICallbackEventArgs> Callbacks = new List<UICallbackEventArgs>();
		public readonly PresenceStub Presence = new PresenceStub();
		public readonly MediaStub Media;
		public readonly int MediaBasePort;
		/// <summary>
		/// Where a request's answer goes (the originator endpoint of a presence-server request).
		/// </summary>
		public readonly IPEndPoint Requester;
		public GrabControl Control;
		private readonly UdpCommHandler _requester;
		private readonly ArrayList _answers = new ArrayList();
		private readonly string _savedDir = Environment.CurrentDirectory;
		private readonly IWebProxy _savedProxy = WebRequest.DefaultWebProxy;
		private ConnectivityTester _tester = null;

		/// <summary>
		/// Ports are new for every run, so no listener of an earlier run is in the way.
		/// </summary>
		public BroadcastRun(eTransport media, bool direct)
		{
			int port = Interlocked.Add(ref _nextPort, 8);
			Presence.HttpPort = port;
			Presence.PresencePort = port + 1;
			Presence.SignalingPort = port + 2;
			Media = new MediaStub(port + 3, null);
			MediaBasePort = port + 6;
			Requester = new IPEndPoint(IPAddress.Loopback, port + 4);
			_requester = new UdpCommHandler((ushort)Requester.Port);
			_requester.NetEventHandler += delegate(object sender, FenviVo.Events.NetEventArgs e) { lock (_answers) _answers.Add(e.Data); };
			Presence.MediaBasePort = MediaBasePort;
			Presence.MediaTransport = media;
			Presence.MobileMediaBroadcaster = new IPEndPoint(IPAddress.Loopback, Media.Port);
			Presence.DirectBroadcast = direct;
			Presence.PingFreq = 1000;
			Presence.ServerAbsenceTimeout = 10000;
			if (direct)
			{
				_tester = new ConnectivityTester(0);
				_tester.Start();
				Presence.ConnTesterUrl = _tester.Url;
			}

			Directory.CreateDirectory(Dir);
			Environment.CurrentDirectory = Dir;
			WebRequest.DefaultWebProxy = new WebProxy(Presence.BaseUrl, true);
			Assert.True(Presence.Start());
			Assert.True(Media.Start());
			Assert.True(_requester.Init());
			Presence.AddAccount(LOGIN, "secret");
			Presence.SetAccountStatus(LOGIN, eUserAccountStatus.sValid);
			File.WriteAllText("grabber.xml", "<grab><version>2</version><user_inf><login>" + LOGIN + "</login><psw>"
				+ Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("secret")) + "</psw></user_inf><check_for_update>False</check_for_update></grab>");
			Presence.WriteGrabberSettings("grabber.xml");
		}

		/// <summary>
		/// The Grabber's controller as MainFrame gets it, before Init.
		/// </summary>
		public GrabControl Create()
		{
			Control = GrabControl.GetInstance();
			Control.UIReflectionRequired += delegate(object sender, UICallbackEventArgs e) { lock (Callbacks) Callbacks.Add(e); };
			return Control;
		}

		/// <summary>
		/// Starts the Grabber and waits until it is signed in and knows its external address.
		/// </summary>
		public GrabControl Start()
		{
			Create().Init();
			Assert.True(WaitFor(() => Control.State == GrabControl.eState.sReady && Control.ExternalIP != null && Presence.GetGrabberStatus(LOGIN) != null, 20000));
			return Control;
		}

		public GrabberDevice Camera(int id)
		{
			foreach (GrabberDevice g in Control.Grabbers.Values)
			{
				if (g.ID == id) return g;
			}
			return null;
		}

		/// <summary>
		/// Sends a request as the presence server does and returns the answer of type replyId
		/// that the Grabber tunnels back to Requester.
		/// </summary>
		public byte[] Ask(NetMessage request, ushort replyId)
		{
			lock (_answers) _answers.Clear();
			Assert.True(Presence.SendToGrabber(LOGIN, request));
			byte[] answer = null;
			Assert.True(WaitFor(delegate
			{
				lock (_answers)
				{
					foreach (byte[] a in _answers) if (NetMessage.ExtractID(a) == replyId) answer = a;
				}
				return answer != null;
			}, 10000));
			return answer;
		}

		/// <summary>
		/// Writes a clip of count JPEG frames at 5 frames a second with the program's own writer.
		/// </summary>
		public static string WriteClip(string folder, string name, int count)
		{
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, name + ".lsm");
			CaptureFileWriter writer = new CaptureFileWriter();
			Assert.True(writer.Start(path, 5));
			for (int i = 0; i < count; i++)
			{
				using (Bitmap frame = new Bitmap(32, 24))
				{
					frame.SetPixel(i % 32, 0, Color.Red);
					byte[] jpeg = Util.Image2ByteArray(frame);
					writer.Write(jpeg, jpeg.Length);
				}
			}
			writer.Stop();
			return path;
		}

		public bool Reported(UICallbackEventArgs.eType type, object data)
		{
			lock (Callbacks) return Callbacks.Exists(e => e.Type == type && data.Equals(e.Data));
		}

		public static bool WaitFor(Func<bool> condition, int timeoutMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!condition())
			{
				if (DateTime.Now > end) return false;
				Thread.Sleep(50);
			}
			return true;
		}

		public void Dispose()
		{
			if (Control != null) GrabControl.DestroyInstance();
			Control = null;
			Media.Stop();
			Presence.Stop();
			_requester.UnInit();
			if (_tester != null) _tester.Stop();
			Environment.CurrentDirectory = _savedDir;
			WebRequest.DefaultWebProxy = _savedProxy;
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}
}
