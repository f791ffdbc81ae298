using System;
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
	/// The rules the broadcasting jobs rest on.
	/// </summary>
	public class BroadcastRuleTests
	{
		/// <summary>
		/// A frame longer than the packet length goes as numbered UDP fragments that the media
		/// server joins again; a new client is sent to at once; a second frame within
		/// 5000 / FrameRate ms is held back, and a new rate in the shared quality applies at once.
		/// </summary>
		[Fact]
		public void UdpClient_SplitsFramesAndThrottlesByFrameRate()
		{
			int port = 20000 + (Environment.TickCount & 0xff) * 2;
			MediaStub media = new MediaStub(port, null);
			UdpCommHandler udp = new UdpCommHandler((ushort)(port + 1));
			try
			{
				Assert.True(media.Start());
				Assert.True(udp.Init());
				Guid cam = Guid.NewGuid();
				IPEndPoint server = new IPEndPoint(IPAddress.Loopback, port);
				udp.SendTo(new CamIDReport(eOriginatorType.broadcaster, cam, "", "cam").Serialize(), server);
				FrameStreamQuality quality = new FrameStreamQuality(5, 90, cam);
				FrameEncoderClient client = new FrameEncoderClient(server, quality, new Size(160, 120), 256);
				Bitmap frame = new Bitmap(320, 240);
				for (int x = 0; x < 320; x++) frame.SetPixel(x, x % 240, Color.FromArgb(x % 256, 255 - x % 256, 0));

				Assert.True(client.HandleFrame(frame, 1000, udp));
				Assert.True(media.WaitFrames(cam, 1, 3000));
				byte[] jpeg = media.GetLastFrame(cam);
				Assert.True(jpeg.Length > 256);
				Assert.Equal(new Size(160, 120), Util.ByteArray2Image(jpeg).Size);
				Assert.Equal(1000, media.GetCamera(cam).LastTimestamp);

				Assert.True(client.HandleFrame(frame, 2000, udp));
				Thread.Sleep(300);
				Assert.Equal(1, media.GetCamera(cam).Frames);
				quality.FrameRate = 50;
				Assert.True(client.HandleFrame(frame, 3000, udp));
				Assert.True(media.WaitFrames(cam, 2, 3000));
				Assert.Equal(3000, media.GetCamera(cam).LastTimestamp);
			}
			finally
			{
				udp.UnInit();
				media.Stop();
			}
		}

		/// <summary>
		/// PauseBroadcast from the media server stops the camera's frames; ResumeBroadcast starts
		/// them again.
		/// </summary>
		[Fact]
		public void MediaServerPauseAndResume_StopAndRestartTheFrames()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				GrabControl control = run.Start();
				GrabberDevice cam = run.Camera(0);
				Assert.True(control.SendGrabberActivationAllowedRequest(cam, eGrabberMode.mobile));
				Assert.True(run.Media.WaitFrames(cam.Guid, 1, 10000));

				Assert.True(run.Media.Pause(cam.Guid));
				Thread.Sleep(300);
				int paused = run.Media.GetCamera(cam.Guid).Frames;
				Thread.Sleep(1500);
				Assert.Equal(paused, run.Media.GetCamera(cam.Guid).Frames);
				Assert.Equal(eGrabberState.running, cam.State);

				Assert.True(run.Media.Resume(cam.Guid));
				Assert.True(run.Media.WaitFrames(cam.Guid, paused + 1, 5000));
			}
		}

		/// <summary>
		/// A refused start shows the presence server's reason and starts nothing.
		/// </summary>
		[Fact]
		public void RefusedStart_ShowsTheReason()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				run.Start();
				GrabberDevice cam = run.Camera(0);
				Assert.True(run.Presence.SendToGrabber(BroadcastRun.LOGIN, new GrabberActivationAllowedResp(eOriginatorType.presence_server, cam.Guid, eActivationType.local, eGrabberMode.mobile, "Too many cameras")));
				Assert.True(Poll.Until(delegate
				{
					lock (run.Callbacks) return run.Callbacks.Exists(e => e.Type == UICallbackEventArgs.eType.notification && "Too many cameras".Equals(((Notification)e.Data).Data));
				}, 5000));
				Thread.Sleep(500);
				Assert.Equal(eGrabberState.idle, cam.State);
				Assert.Null(run.Media.GetCamera(cam.Guid));
			}
		}

		/// <summary>
		/// Play and set_position keep the requested frame only while more than 10 s of the clip
		/// (whole seconds) remain after it; otherwise playback starts at the first frame. The
		/// frames carry their number as timestamp, and about one in five is sent.
		/// </summary>
		[Fact]
		public void ArchivePosition_KeptOnlyWithMoreThanTenSecondsLeft()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				run.Start();
				GrabberDevice archive = run.Camera(SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID);
				// 200 frames at 5 a second: 40 s.
				string clip = BroadcastRun.WriteClip(Path.Combine(run.Dir, "capture"), "clip", 200);
				Assert.True(Poll.Until(() => run.Media.GetCamera(archive.Guid) != null, 5000));

				Assert.True(Plays(run, archive, clip, ePlayerCommand.play, 100, 101));
				Assert.True(Plays(run, archive, clip, ePlayerCommand.set_position, 160, 2));
				Assert.True(Plays(run, archive, clip, ePlayerCommand.set_position, 145, 146));
				Assert.True(Plays(run, archive, clip, ePlayerCommand.play, 146, 2));
			}
		}

		private static bool Plays(BroadcastRun run, GrabberDevice archive, string clip, ePlayerCommand command, long position, long first)
		{
			Assert.True(archive.SetMedia(clip, command, position));
			return Poll.Until(delegate
			{
				long frame = run.Media.GetCamera(archive.Guid).LastTimestamp;
				return frame >= first && frame < first + 6;
			}, 5000);
		}

		/// <summary>
		/// Every 50 frames the free space of a drive path is checked; below the profile's minimum,
		/// capture is switched off and the file is closed at 100 frames.
		/// </summary>
		[Fact]
		public void LowDiskSpace_SwitchesCaptureOff()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				GrabControl control = run.Start();
				GrabberDevice cam = run.Camera(0);
				// A drive path, "C:" as a folder of the working folder.
				string folder = Path.Combine(Path.Combine(run.Dir, "C:"), "capture");
				Directory.CreateDirectory(folder);
				cam.Profile.CaptureDir = "C:/capture";
				cam.Profile.MinFreeDriveSpaceMB = int.MaxValue;
				cam.Profile.SaveCapture = true;

				Assert.True(control.SendGrabberActivationAllowedRequest(cam, eGrabberMode.mobile));
				Assert.True(Poll.Until(() => !cam.Profile.SaveCapture, 40000));
				CaptureFileReader reader = new CaptureFileReader();
				Assert.True(reader.Start(Assert.Single(Directory.GetFiles(folder))));
				Assert.Equal(100UL, reader.FramesCount);
				reader.Stop();
			}
		}

		/// <summary>
		/// A null frame (the archive player's end-of-clip checkpoint) goes to a UDP client as one
		/// empty fragment carrying the timestamp, as it does over TCP.
		/// </summary>
		[Fact]
		public void UdpClient_SendsANullFrameAsOneEmptyFragment()
		{
			int port = 20520 + (Environment.TickCount & 0x3f) * 2;
			UdpCommHandler receiver = new UdpCommHandler((ushort)port);
			UdpCommHandler udp = new UdpCommHandler((ushort)(port + 1));
			System.Collections.ArrayList got = new System.Collections.ArrayList();
			receiver.NetEventHandler += delegate(object sender, NetEventArgs e) { lock (got) got.Add(e.Data); };
			try
			{
				Assert.True(receiver.Init());
				Assert.True(udp.Init());
				FrameEncoderClient client = new FrameEncoderClient(new IPEndPoint(IPAddress.Loopback, port), new FrameStreamQuality(5, 90, Guid.NewGuid()), new Size(160, 120), 256);

				Assert.True(client.HandleFrame(null, 42, udp));
				Assert.True(Poll.Until(delegate { lock (got) return got.Count > 0; }, 3000));
				MobileMediaFrame frame = new MobileMediaFrame((byte[])got[0]);
				Assert.True(frame.IsValid);
				Assert.Equal(42, frame.Timestamp);
				Assert.Equal(1, frame.Serial);
				Assert.Equal(1, frame.Total);
				Assert.Empty(frame.Data);
			}
			finally
			{
				udp.UnInit();
				receiver.UnInit();
			}
		}

		/// <summary>
		/// MobileEndOfVideoSession from the media server over the camera's TCP link ends the
		/// session: the Grabber sends no more frames to it.
		/// </summary>
		[Fact]
		public void MediaServerEndOfVideoSession_StopsTheFramesToIt()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				GrabControl control = run.Start();
				GrabberDevice cam = run.Camera(0);
				Assert.True(control.SendGrabberActivationAllowedRequest(cam, eGrabberMode.mobile));
				Assert.True(run.Media.WaitFrames(cam.Guid, 1, 10000));

				IPEndPoint link = run.Media.GetCamera(cam.Guid).Link;
				CommHandler ch = FenviVo.Tests.GrabberUI.MainFrameRun.Field<TcpServer>(run.Media, "_tcp").GetCommHandler(link);
				Assert.True(ch.SendTo(new MobileEndOfVideoSession(eOriginatorType.media_server).Serialize(), link));
				Thread.Sleep(500);
				int ended = run.Media.GetCamera(cam.Guid).Frames;
				Thread.Sleep(1500);
				Assert.Equal(ended, run.Media.GetCamera(cam.Guid).Frames);
			}
		}

		/// <summary>
		/// In direct broadcast the Grabber is the server and pings no media server, so its frames
		/// keep reaching a viewer past the 5 s re-registration of a client-mode grabber.
		/// </summary>
		[Fact]
		public void DirectBroadcast_KeepsServingTheViewerPastFiveSeconds()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, true))
			{
				GrabControl control = run.Start();
				GrabberDevice cam = run.Camera(0);
				Assert.True(control.SendGrabberActivationAllowedRequest(cam, eGrabberMode.mobile));
				Assert.True(Poll.Until(() => cam.State == eGrabberState.running, 10000));
				ViewerClient viewer = new ViewerClient(new IPEndPoint(IPAddress.Loopback, run.MediaBasePort), cam.Guid, null);
				try
				{
					Assert.True(viewer.Connect(65535, BroadcastRun.LOGIN));
					Assert.True(viewer.WaitFrames(1, 10000));
					Thread.Sleep(6500);
					int frames = viewer.Frames;
					Assert.True(viewer.WaitFrames(frames + 2, 5000));
					Assert.Equal(eGrabberState.running, cam.State);
				}
				finally
				{
					viewer.Close();
				}
			}
		}
	}
}
