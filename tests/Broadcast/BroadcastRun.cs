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
using FenviVo.Tests.GrabberCore;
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

		public readonly GrabberRun Run = new GrabberRun();
		public readonly PresenceStub Presence = new PresenceStub();
		public readonly MediaStub Media;
		public readonly int MediaBasePort;
		/// <summary>
		/// Where a request's answer goes (the originator endpoint of a presence-server request).
		/// </summary>
		public readonly IPEndPoint Requester;
		private readonly UdpCommHandler _requester;
		private readonly ArrayList _answers = new ArrayList();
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

			WebRequest.DefaultWebProxy = new WebProxy(Presence.BaseUrl, true);
			Assert.True(Presence.Start());
			Assert.True(Media.Start());
			Assert.True(_requester.Init());
			Presence.AddAccount(LOGIN, "secret");
			Presence.SetAccountStatus(LOGIN, eUserAccountStatus.sValid);
			GrabberRun.SaveCredentials(LOGIN, "secret");
			Presence.WriteGrabberSettings("grabber.xml");
		}

		/// <summary>
		/// The Grabber's controller as MainFrame gets it, before Init.
		/// </summary>
		public GrabControl Create()
		{
			return Run.Create();
		}

		public GrabControl Control { get { return Run.Control; } }
		public string Dir { get { return Run.Dir; } }
		public List<UICallbackEventArgs> Callbacks { get { return Run.Callbacks; } }

		/// <summary>
		/// Starts the Grabber and waits until it is signed in and knows its external address.
		/// </summary>
		public GrabControl Start()
		{
			Create().Init();
			Assert.True(Poll.Until(() => Control.State == GrabControl.eState.sReady && Control.ExternalIP != null && Presence.GetGrabberStatus(LOGIN) != null, 20000));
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
			Assert.True(Poll.Until(delegate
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
			return Run.Reported(type, data);
		}

		public void Dispose()
		{
			Run.Dispose();
			Media.Stop();
			Presence.Stop();
			_requester.UnInit();
			if (_tester != null) _tester.Stop();
		}
	}
}
