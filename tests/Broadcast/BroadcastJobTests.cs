using System;
using System.IO;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Grabber;
using FenviVo.Net;
using FenviVo.Stubs;
using FenviVo.Tests.GrabberUI;
using Xunit;
using GrabberDevice = FenviVo.Grabber.Grabber;

namespace FenviVo.Tests.Broadcast
{
	/// <summary>
	/// The broadcasting jobs, each end to end through GrabControl against the presence and media
	/// server stand-ins.
	/// </summary>
	public class BroadcastJobTests
	{
		/// <summary>
		/// The camera panel's Start asks the presence server, which allows it; frames reach the
		/// media server over the transport the ping reply names; the buttons, the log row and the
		/// tray icon follow the state; Stop ends it.
		/// </summary>
		[Theory]
		[InlineData(eTransport.tcp)]
		[InlineData(eTransport.udp)]
		public void PanelStartAndStop_StreamFramesToTheMediaServer(eTransport transport)
		{
			using (BroadcastRun run = new BroadcastRun(transport, false))
			{
				run.Create();
				int step = 0;
				MainFrameRun.Run(delegate(MainFrame f)
				{
					GrabberPanel panel = MainFrameRun.Find<GrabberPanel>(f);
					if (panel == null) return false;
					GrabberDevice cam = MainFrameRun.Field<GrabberDevice>(panel, "_grabber");
					Control start = MainFrameRun.Field<Control>(panel, "_btnStart");
					ListView log = MainFrameRun.Find<ListView>(panel);
					Icon[] icons = MainFrameRun.Field<Icon[]>(f, "_iconApp");
					Icon tray = MainFrameRun.Field<NotifyIcon>(f, "_taskbarIcon").Icon;
					switch (step)
					{
						case 0:
							MainFrameRun.Click(start);
							step = 1;
							return false;
						case 1:
							// The log row comes in its own UI message, after the Start button's.
							if (start.Enabled || log.Items[log.Items.Count - 1].SubItems[1].Text != "Running" || !run.Media.WaitFrames(cam.Guid, 2, 100)) return false;
							Assert.Equal(eGrabberState.running, cam.State);
							Assert.Equal(transport == eTransport.tcp, run.Media.GetCamera(cam.Guid).Tcp);
							// The frames show the camera's moving picture: not black (the right edge of the
							// stand-in's picture is bright blue or the white bar), and not all alike.
							byte[] first = run.Media.GetLastFrame(cam.Guid);
							Assert.True(run.Media.WaitFrames(cam.Guid, run.Media.GetCamera(cam.Guid).Frames + 1, 5000));
							Assert.NotEqual(first, run.Media.GetLastFrame(cam.Guid));
							Bitmap picture = (Bitmap)Util.ByteArray2Image(run.Media.GetLastFrame(cam.Guid));
							Assert.InRange(picture.GetPixel(picture.Width - 1, picture.Height / 2).B, 128, 255);
							Assert.Same(icons[2], tray);
							MainFrameRun.Click(MainFrameRun.Field<Control>(panel, "_btnStop"));
							step = 2;
							return false;
					}
					if (!start.Enabled) return false;
					Assert.Equal(eGrabberState.idle, cam.State);
					Assert.Equal("Idle", log.Items[log.Items.Count - 1].SubItems[1].Text);
					Assert.Same(icons[1], tray);
					int frames = run.Media.GetCamera(cam.Guid).Frames;
					System.Threading.Thread.Sleep(1500);
					Assert.Equal(frames, run.Media.GetCamera(cam.Guid).Frames);
					MainFrameRun.FileMenu(f, "E&xit").PerformClick();
					return true;
				}, 60);
			}
		}

		/// <summary>
		/// With direct broadcast allowed and the external address this host's, the Grabber serves
		/// viewers itself: a viewer that asks for the camera gets its frames; one that asks for
		/// another camera is told so.
		/// </summary>
		[Fact]
		public void DirectBroadcast_ServesTheViewerThatAsksForTheCamera()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, true))
			{
				GrabControl control = run.Start();
				Assert.True(control.Settings.DirectBroadcast);
				GrabberDevice cam = run.Camera(0);
				Assert.True(control.SendGrabberActivationAllowedRequest(cam, eGrabberMode.mobile));
				Assert.True(Poll.Until(() => cam.State == eGrabberState.running, 10000));
				Assert.Equal("fenvivo://127.0.0.1:" + run.MediaBasePort, cam.Profile.PublishingPoint);

				IPEndPoint grabber = new IPEndPoint(IPAddress.Loopback, run.MediaBasePort);
				ViewerClient viewer = new ViewerClient(grabber, cam.Guid, null);
				ViewerClient stranger = new ViewerClient(grabber, Guid.NewGuid(), null);
				try
				{
					Assert.True(viewer.Connect(65535, BroadcastRun.LOGIN));
					Assert.True(viewer.WaitFrames(2, 10000));
					Assert.True(viewer.Answer.Success);
					Assert.NotNull(Util.ByteArray2Image(viewer.LastFrame));
					Assert.Null(run.Media.GetCamera(cam.Guid));

					Assert.True(stranger.Connect(65535, BroadcastRun.LOGIN));
					Assert.True(Poll.Until(() => stranger.Answer != null, 5000));
					Assert.False(stranger.Answer.Success);
					Assert.Equal("Requested cam not found.", stranger.Answer.Description);
				}
				finally
				{
					viewer.Close();
					stranger.Close();
				}
			}
		}

		/// <summary>
		/// The presence server starts and stops a camera (GrabberActivationReq and the mobile
		/// MobileGrabberActivationReq); each answer comes back through TunnelTransporter.
		/// </summary>
		[Fact]
		public void PresenceServerStartsAndStopsACamera_AnswerTunnelledBack()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				run.Start();
				GrabberDevice cam = run.Camera(0);
				string guid = cam.Guid.ToString().ToUpper();

				GrabberActivationResp on = new GrabberActivationResp(run.Ask(new GrabberActivationReq(eOriginatorType.presence_server, run.Requester, guid, eMode.on, false, true), NetMessage.ID_GRABBER_ACTIVATION_RESP));
				Assert.True(on.IsValid);
				Assert.True(run.Media.WaitFrames(cam.Guid, 1, 10000));
				Assert.True(cam.Profile.Public);
				new GrabberActivationResp(run.Ask(new GrabberActivationReq(eOriginatorType.presence_server, run.Requester, guid, eMode.off, false, false), NetMessage.ID_GRABBER_ACTIVATION_RESP));
				Assert.True(Poll.Until(() => cam.State == eGrabberState.idle, 5000));

				// The answer holds the camera GUID after the 3-byte header.
				byte[] mobile = run.Ask(new MobileGrabberActivationReq(eOriginatorType.mobile, run.Requester, cam.Guid, false, false), NetMessage.ID_MOBILE_GRABBER_ACTIVATION_RESP);
				byte[] sent = new byte[16];
				Array.Copy(mobile, 3, sent, 0, 16);
				Assert.Equal(cam.Guid, new Guid(sent));
				Assert.True(Poll.Until(() => cam.State == eGrabberState.running, 10000));
				run.Ask(new MobileGrabberActivationReq(eOriginatorType.mobile, run.Requester, cam.Guid), NetMessage.ID_MOBILE_GRABBER_ACTIVATION_RESP);
				Assert.True(Poll.Until(() => cam.State == eGrabberState.idle, 5000));
				Assert.True(Poll.Until(() => run.Presence.ActivationReports.Count == 4, 5000));
			}
		}

		/// <summary>
		/// Asked for its status, the Grabber sends every camera's state with a JPEG preview of a
		/// streaming camera at the preview size.
		/// </summary>
		[Fact]
		public void StatusRequest_AnsweredWithStateAndPreview()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				GrabControl control = run.Start();
				GrabberDevice cam = run.Camera(0);
				Assert.True(control.SendGrabberActivationAllowedRequest(cam, eGrabberMode.mobile));
				Assert.True(run.Media.WaitFrames(cam.Guid, 1, 10000));

				GrabberStatusResp before = run.Presence.GetGrabberStatus(BroadcastRun.LOGIN);
				Assert.True(run.Presence.SendToGrabber(BroadcastRun.LOGIN, new GrabberStatusReq(eOriginatorType.presence_server, "", run.Requester)));
				Assert.True(Poll.Until(() => run.Presence.GetGrabberStatus(BroadcastRun.LOGIN) != before, 5000));
				GrabberStatus status = null;
				foreach (GrabberStatus s in run.Presence.GetGrabberStatus(BroadcastRun.LOGIN).GrabberStatus)
				{
					if (s.Guid == cam.Guid) status = s;
				}
				Assert.Equal(eGrabberState.running, status.State);
				Assert.Equal(control.ClientSettings.PreviewFrameSize, status.Preview.Size);
			}
		}

		/// <summary>
		/// SetGrabberParamReq changes mode, public and capture; MobileSetMediaStreamQualityReq
		/// changes the stream's frame rate and JPEG quality and is answered through the tunnel.
		/// </summary>
		[Fact]
		public void ParameterAndQualityRequests_ChangeTheCamera()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				run.Start();
				GrabberDevice cam = run.Camera(0);
				cam.Profile.CaptureDir = Path.Combine(run.Dir, "capture");
				Directory.CreateDirectory(cam.Profile.CaptureDir);

				Assert.True(run.Presence.SendToGrabber(BroadcastRun.LOGIN, new SetGrabberParamReq(eOriginatorType.presence_server, run.Requester, cam.Guid.ToString().ToUpper(), true, true, eGrabberMode.web)));
				Assert.True(Poll.Until(() => cam.Profile.SaveCapture, 5000));
				Assert.True(cam.Profile.Public);
				Assert.Equal(eGrabberMode.web, cam.Profile.Mode);

				MobileSetMediaStreamQualityResp resp = new MobileSetMediaStreamQualityResp(run.Ask(new MobileSetMediaStreamQualityReq(eOriginatorType.mobile, new FrameStreamQuality(10, 55, cam.Guid), run.Requester), NetMessage.ID_MOBILE_SET_MEDIA_STREAM_QUALITY_RESP));
				Assert.Equal(10, resp.Quality.FrameRate);
				Assert.Equal(55, resp.Quality.ImagePercentage);
				Assert.Equal(10, cam.FrameStreamQuality.FrameRate);
				Assert.Equal(55, cam.FrameStreamQuality.ImagePercentage);
			}
		}

		/// <summary>
		/// Capture switched on from the Profile dialog while broadcasting, with a folder chosen,
		/// records the broadcast to a .lsm file in that folder that the program's reader plays back.
		/// </summary>
		[Fact]
		public void CaptureOnFromTheProfileDialog_RecordsTheBroadcastInTheChosenFolder()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				run.Create();
				string folder = Path.Combine(run.Dir, "capture");
				Directory.CreateDirectory(folder);
				int step = 0, frames = 0;
				MainFrameRun.Run(delegate(MainFrame f)
				{
					GrabberPanel panel = MainFrameRun.Find<GrabberPanel>(f);
					if (panel == null) return false;
					GrabberDevice cam = MainFrameRun.Field<GrabberDevice>(panel, "_grabber");
					switch (step)
					{
						case 0:
							MainFrameRun.Click(MainFrameRun.Field<Control>(panel, "_btnStart"));
							step = 1;
							return false;
						case 1:
							if (!run.Media.WaitFrames(cam.Guid, 1, 100)) return false;
							MainFrameRun.WithDialog<GrabberProfileDlg>(() => MainFrameRun.Click(MainFrameRun.Field<GradientButton>(panel, "_btnProfile")), d =>
							{
								MainFrameRun.Named<CheckBox>(d, "_chkCapture").Checked = true;
								MainFrameRun.Named<TextBox>(d, "_txtCaptureDir").Text = folder;
								MainFrameRun.Named<Button>(d, "_btnOk").PerformClick();
							});
							frames = run.Media.GetCamera(cam.Guid).Frames;
							step = 2;
							return false;
						case 2:
							if (!run.Media.WaitFrames(cam.Guid, frames + 3, 100)) return false;
							MainFrameRun.Click(MainFrameRun.Field<Control>(panel, "_btnStop"));
							step = 3;
							return false;
					}
					if (cam.State != eGrabberState.idle) return false;
					MainFrameRun.FileMenu(f, "E&xit").PerformClick();
					return true;
				}, 60);

				string[] clips = Directory.GetFiles(folder, "*.lsm");
				Assert.Single(clips);
				CaptureFileReader reader = new CaptureFileReader();
				Assert.True(reader.Start(clips[0]));
				Assert.Equal(5, reader.FrameRate);
				Assert.True(reader.FramesCount >= 2);
				Assert.NotNull(Util.ByteArray2Image(reader.ReadNext()));
				reader.Stop();
			}
		}

		/// <summary>
		/// The clips of the capture folders are listed; play, pause, position and stop stream a
		/// clip's frames through the archive device; a clip that does not exist gets an error text.
		/// </summary>
		[Fact]
		public void ArchiveRequests_ListAndPlayTheRecordedClips()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				run.Start();
				GrabberDevice archive = run.Camera(SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID);
				run.Camera(0).Profile.CaptureDir = Path.Combine(run.Dir, "capture");
				BroadcastRun.WriteClip(run.Camera(0).Profile.CaptureDir, "clip", 200);

				MobileCapturedFilesInfoResp list = new MobileCapturedFilesInfoResp(run.Ask(new MobileCapturedFilesInfoReq(eOriginatorType.mobile, run.Requester), NetMessage.ID_MOBILE_CAPTURED_FILES_INFO_RESP));
				Assert.Equal(archive.Guid, list.Device.Guid);
				CaptureInfo clip = (CaptureInfo)Assert.Single(list.Info);
				Assert.EndsWith("clip", clip.Name);
				Assert.Equal(40000, clip.Duration);

				Assert.Equal("", Command(run, "clip", ePlayerCommand.play, 0).ErrorDescription);
				Assert.True(run.Media.WaitFrames(archive.Guid, 2, 10000));
				Assert.Equal("", Command(run, "clip", ePlayerCommand.pause, 0).ErrorDescription);
				int paused = run.Media.GetCamera(archive.Guid).Frames;
				System.Threading.Thread.Sleep(1500);
				Assert.Equal(paused, run.Media.GetCamera(archive.Guid).Frames);
				Assert.Equal("", Command(run, "clip", ePlayerCommand.set_position, 100).ErrorDescription);
				Assert.True(run.Media.WaitFrames(archive.Guid, paused + 1, 5000));
				Assert.Equal("", Command(run, "clip", ePlayerCommand.stop, 0).ErrorDescription);

				Assert.Equal("Required file doesn't exist!", Command(run, "nothing", ePlayerCommand.play, 0).ErrorDescription);
			}
		}

		private static MobileArchivePlayerCmdResp Command(BroadcastRun run, string clip, ePlayerCommand command, long position)
		{
			MobileArchivePlayerCmdResp resp = new MobileArchivePlayerCmdResp(run.Ask(new MobileArchivePlayerCmdReq(eOriginatorType.mobile, run.Requester, clip, command, position), NetMessage.ID_MOBILE_ARCHIVE_PLAYER_CMD_RESP));
			Assert.Equal(command, resp.Command);
			return resp;
		}
	}
}
