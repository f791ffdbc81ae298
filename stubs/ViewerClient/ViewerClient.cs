// Stand-in for a viewer (mobile or PC client) of a direct broadcast, a program we cannot have: it
// connects to the Grabber's own TcpServer (ExternalIP : media_base_port + camera ID), asks for a camera
// with CamConnReq and collects the MobileMediaFrame frames the Grabber sends it.
using System;
using System.IO;
using System.Net;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Net;

namespace FenviVo.Stubs
{
	/// <summary>
	/// Viewer-side client of a direct broadcast.
	/// </summary>
	public class ViewerClient
	{
		private IPEndPoint _grabber = null;
		private Guid _cam = Guid.Empty;
		private string _folder = null;
		private TcpCommHandler _link = null;
		private byte[] _lastFrame = null;
		private int _frames = 0;
		private CamConnResp _answer = null;

		/// <summary>
		/// grabber: the Grabber's listening endpoint; cam: the camera GUID; folder (may be null)
		/// receives every frame as a .jpg file.
		/// </summary>
		public ViewerClient(IPEndPoint grabber, Guid cam, string folder)
		{
			_grabber = grabber;
			_cam = cam;
			_folder = folder;
		}

		/// <summary>
		/// Connects and sends CamConnReq for the camera (packets up to packetLength bytes).
		/// </summary>
		public bool Connect(int packetLength, string owner)
		{
			_link = new TcpCommHandler(_grabber);
			_link.NetEventHandler += new NetEventHandler(OnNetEvent);
			if (!_link.Init()) return false;
			return _link.Send(new CamConnReq(eOriginatorType.mobile, packetLength, _cam, owner).Serialize());
		}

		public void Close()
		{
			if (_link != null) _link.UnInit();
			_link = null;
		}

		/// <summary>
		/// Prints a line for each frame (for the command line).
		/// </summary>
		public bool Verbose = false;

		public byte[] LastFrame { get { return _lastFrame; } }
		public int Frames { get { return _frames; } }

		/// <summary>
		/// The Grabber's CamConnResp, or null while none came.
		/// </summary>
		public CamConnResp Answer { get { return _answer; } }

		/// <summary>
		/// Waits until at least count frames came; false on timeout.
		/// </summary>
		public bool WaitFrames(int count, int timeoutMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (_frames < count && DateTime.Now < end) System.Threading.Thread.Sleep(50);
			return _frames >= count;
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			switch (NetMessage.ExtractID(e.Data))
			{
				case NetMessage.ID_CAM_CONNECTION_RESPONSE:
					_answer = new CamConnResp(e.Data);
					if (Verbose) Console.WriteLine(_answer);
					break;
				case NetMessage.ID_MOBILE_MEDIA_FRAME:
					// Over TCP each frame comes whole, in one message.
					MobileMediaFrame frame = new MobileMediaFrame(e.Data);
					if (!frame.IsValid || frame.Data.Length == 0) return;
					_lastFrame = frame.Data;
					_frames++;
					if (Verbose) Console.WriteLine("frame {0}: {1} B, timestamp {2}", _frames, frame.Data.Length, frame.Timestamp);
					if (_folder != null)
					{
						Directory.CreateDirectory(_folder);
						File.WriteAllBytes(Path.Combine(_folder, String.Format("{0:D6}.jpg", _frames)), frame.Data);
					}
					break;
			}
		}

		/// <summary>
		/// FenviVo.ViewerClient.exe host port camera-guid [folder]: prints each frame until Enter, or
		/// until it is killed when there is no console input.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("usage: FenviVo.ViewerClient.exe <host> <port> <camera guid> [frames folder]");
				return 2;
			}
			ViewerClient viewer = new ViewerClient(new IPEndPoint(IPAddress.Parse(args[0]), Int32.Parse(args[1])), new Guid(args[2]), (args.Length > 3) ? args[3] : null);
			viewer.Verbose = true;
			if (!viewer.Connect(65535, ""))
			{
				Console.WriteLine("cannot connect to " + args[0] + ":" + args[1]);
				return 1;
			}
			Console.WriteLine("connected; Enter stops");
			if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			Console.WriteLine("{0} frames, answer: {1}", viewer.Frames, viewer.Answer);
			viewer.Close();
			return 0;
		}
	}
}
