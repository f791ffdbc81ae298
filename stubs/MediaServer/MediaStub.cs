// Stand-in for the broadcaster-side media server (IP directory node mobile_media_broadcaster), a host
// we cannot have. It takes grabber links over TCP and over UDP at one loopback port, learns each link's
// camera from its CamIDReport, puts MobileMediaFrame fragments back together into whole JPEG frames,
// keeps the latest frame of each camera (and can write every frame to a folder), and sends
// PauseBroadcast / ResumeBroadcast the way FrameEncoder expects of it.
using System;
using System.Collections;
using System.IO;
using System.Net;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Net;

namespace FenviVo.Stubs
{
	/// <summary>
	/// Media server stand-in (broadcaster side).
	/// </summary>
	public class MediaStub
	{
		/// <summary>
		/// One grabber link (a TCP connection or a UDP sender endpoint).
		/// </summary>
		private class Link
		{
			public Guid Cam = Guid.Empty;
			public bool Tcp = false;
			public long Base = 0;
			public byte[][] Parts = null;
		}

		/// <summary>
		/// What is known of one camera.
		/// </summary>
		public class Camera
		{
			public Guid Guid = Guid.Empty;
			public string Owner = "";
			public string Alias = "";
			public byte[] LastFrame = null;
			public long LastTimestamp = 0;
			public int Frames = 0;
			public bool Paused = false;
			public IPEndPoint Link = null;
			public bool Tcp = false;
		}

		private int _port = 0;
		private string _folder = null;
		private TcpServer _tcp = null;
		private UdpCommHandler _udp = null;
		private Hashtable _links = new Hashtable();
		private Hashtable _cameras = new Hashtable();
		private object _lock = new object();

		/// <summary>
		/// Port for both TCP and UDP; folder (may be null) receives every whole frame as a .jpg file.
		/// </summary>
		public MediaStub(int port, string folder)
		{
			_port = port;
			_folder = folder;
		}

		public bool Start()
		{
			_tcp = new TcpServer(_port);
			_tcp.MaxConnections = 150;
			_tcp.CommHandlerTimeToLive = TimeSpan.MaxValue;
			_tcp.NetEventHandler += new NetEventHandler(OnTcpNetEvent);
			_tcp.InternalEventHandler += new InternalEventHandler(OnInternalEvent);
			_udp = new UdpCommHandler((ushort)_port);
			_udp.NetEventHandler += new NetEventHandler(OnUdpNetEvent);
			if (_tcp.Init() && _udp.Init()) return true;
			Stop();
			return false;
		}

		public void Stop()
		{
			if (_tcp != null) _tcp.UnInit();
			if (_udp != null) _udp.UnInit();
			_tcp = null;
			_udp = null;
		}

		public int Port { get { return _port; } }

		/// <summary>
		/// Prints a line for each camera report and whole frame (for the command line).
		/// </summary>
		public bool Verbose = false;

		/// <summary>
		/// The camera with this GUID, or null when no CamIDReport named it yet.
		/// </summary>
		public Camera GetCamera(Guid cam)
		{
			lock (_lock)
			{
				return (Camera)_cameras[cam];
			}
		}

		/// <summary>
		/// Latest whole frame (JPEG bytes) of the camera, or null.
		/// </summary>
		public byte[] GetLastFrame(Guid cam)
		{
			Camera c = GetCamera(cam);
			return (c == null) ? null : c.LastFrame;
		}

		/// <summary>
		/// Waits until the camera has sent at least count whole frames; false on timeout.
		/// </summary>
		public bool WaitFrames(Guid cam, int count, int timeoutMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (DateTime.Now < end)
			{
				Camera c = GetCamera(cam);
				if (c != null && c.Frames >= count) return true;
				System.Threading.Thread.Sleep(50);
			}
			return false;
		}

		/// <summary>
		/// Sends PauseBroadcast to the camera's link.
		/// </summary>
		public bool Pause(Guid cam)
		{
			return SetPaused(cam, true);
		}

		/// <summary>
		/// Sends ResumeBroadcast to the camera's link.
		/// </summary>
		public bool Resume(Guid cam)
		{
			return SetPaused(cam, false);
		}

		private bool SetPaused(Guid cam, bool paused)
		{
			Camera c = GetCamera(cam);
			if (c == null) return false;
			c.Paused = paused;
			return SendState(c);
		}

		private bool SendState(Camera c)
		{
			byte[] msg = c.Paused ? new PauseBroadcast(eOriginatorType.media_server).Serialize() : new ResumeBroadcast(eOriginatorType.media_server).Serialize();
			if (!c.Tcp) return _udp != null && _udp.SendTo(msg, c.Link);
			CommHandler ch = (_tcp == null) ? null : _tcp.GetCommHandler(c.Link);
			return ch != null && ch.SendTo(msg, c.Link);
		}

		private void OnTcpNetEvent(object sender, NetEventArgs e)
		{
			Handle(e, true);
		}

		private void OnUdpNetEvent(object sender, NetEventArgs e)
		{
			Handle(e, false);
		}

		private void OnInternalEvent(object sender, InternalEventArgs e)
		{
			if (e.Type == InternalEventArgs.eType.connection_closed)
			{
				lock (_lock)
				{
					_links.Remove(e.Data.ToString());
				}
			}
		}

		private void Handle(NetEventArgs e, bool tcp)
		{
			Camera reply = null;
			lock (_lock)
			{
				string key = (tcp ? "tcp " : "udp ") + e.RemoteEndPoint;
				Link link = (Link)_links[key];
				if (link == null)
				{
					link = new Link();
					link.Tcp = tcp;
					_links[key] = link;
				}

				switch (NetMessage.ExtractID(e.Data))
				{
					case NetMessage.ID_CAM_ID_REPORT:
						CamIDReport report = new CamIDReport(e.Data);
						if (!report.IsValid) return;
						link.Cam = report.Guid;
						Camera c = (Camera)_cameras[report.Guid];
						if (c == null)
						{
							c = new Camera();
							c.Guid = report.Guid;
							_cameras[report.Guid] = c;
						}
						c.Owner = report.Owner;
						c.Alias = report.Alias;
						c.Link = e.RemoteEndPoint;
						c.Tcp = tcp;
						if (Verbose) Console.WriteLine("{0} {1}: camera {2} \"{3}\" of {4}", tcp ? "TCP" : "UDP", e.RemoteEndPoint, c.Guid.ToString().ToUpper(), c.Alias, c.Owner);
						// Each report is answered with the camera's broadcast state: over UDP the
						// grabber sends frames only to a server it has heard from in the last 10 s.
						reply = c;
						break;
					case NetMessage.ID_MOBILE_MEDIA_FRAME:
						MobileMediaFrame frame = new MobileMediaFrame(e.Data);
						if (!frame.IsValid || link.Cam == Guid.Empty) return;
						byte[] whole = Reassemble(link, frame);
						if (whole != null) Keep((Camera)_cameras[link.Cam], whole, frame.Timestamp - frame.Serial + 1);
						break;
				}
			}
			if (reply != null) SendState(reply);
		}

		/// <summary>
		/// Fragment n of a frame carries timestamp base + n - 1, serial n (1..total) and the total;
		/// returns the whole frame once every fragment of it is in, otherwise null.
		/// </summary>
		private static byte[] Reassemble(Link link, MobileMediaFrame frame)
		{
			if (frame.Total <= 1) return frame.Data;
			long b = frame.Timestamp - frame.Serial + 1;
			if (link.Parts == null || link.Base != b || link.Parts.Length != frame.Total)
			{
				link.Base = b;
				link.Parts = new byte[frame.Total][];
			}
			if (frame.Serial < 1 || frame.Serial > frame.Total) return null;
			link.Parts[frame.Serial - 1] = frame.Data;

			int length = 0;
			foreach (byte[] part in link.Parts)
			{
				if (part == null) return null;
				length += part.Length;
			}
			byte[] whole = new byte[length];
			int offset = 0;
			foreach (byte[] part in link.Parts)
			{
				Buffer.BlockCopy(part, 0, whole, offset, part.Length);
				offset += part.Length;
			}
			link.Parts = null;
			return whole;
		}

		private void Keep(Camera c, byte[] frame, long timestamp)
		{
			if (c == null) return;
			// An empty frame marks the end of an archive clip.
			if (frame.Length == 0) return;
			c.LastFrame = frame;
			c.LastTimestamp = timestamp;
			c.Frames++;
			if (Verbose) Console.WriteLine("camera {0}: frame {1}, {2} B, timestamp {3}", c.Guid.ToString().ToUpper(), c.Frames, frame.Length, timestamp);
			if (_folder != null)
			{
				try
				{
					Directory.CreateDirectory(_folder);
					File.WriteAllBytes(Path.Combine(_folder, String.Format("{0}_{1:D6}.jpg", c.Guid.ToString().ToUpper(), c.Frames)), frame);
				}
				catch (Exception ex)
				{
					Console.WriteLine("### " + ex.Message);
				}
			}
		}
	}
}
