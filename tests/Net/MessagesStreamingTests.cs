/*
 * Checks that streaming, archive, tunnel and address messages keep their fields when passed
 * through Wire.RoundTrip with their message ID, and that Wire.Rejects and Wire.RejectsXml refuse
 * malformed or cut-short forms of them. Each test builds a message with an originator shorthand,
 * round-trips it and compares the read-back fields against the values it was built with. The
 * fields are often packed into object arrays so that one Assert.Equal covers several fields and
 * their exact types. Messages with no payload are only round-tripped. Random byte buffers use
 * fixed seeds, so every run sends the same data.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using FenviVo.Common;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	/// <summary>Live streaming, archive, relaying through the presence server, external and client IP.</summary>
	public class MessagesStreamingTests
	{
		/// <summary>
		/// Shorthand aliases for the originator types, so each constructor call fits on one line: B
		/// is broadcaster, P presence_server, M mobile and S media_server.
		/// </summary>
		const eOriginatorType B = eOriginatorType.broadcaster, P = eOriginatorType.presence_server, M = eOriginatorType.mobile,
			S = eOriginatorType.media_server;

		[Fact]
		public void LiveStreamingMessagesReadBack()
		{
			Guid g = Guid.NewGuid();
			CamIDReport id = Wire.RoundTrip<CamIDReport>(new CamIDReport(B, g, "owner1", "Office & <Hall>"), NetMessage.ID_CAM_ID_REPORT);
			// The alias holds an ampersand and angle brackets, and it must come back character for
			// character.
			Assert.Equal(new object[] { g, "owner1", "Office & <Hall>" }, new object[] { id.Guid, id.Owner, id.Alias });

			// Covers a non-empty owner and the empty string, and the empty owner must read back as
			// empty rather than be lost.
			foreach (string owner in new[] { "mob1", "" })
			{
				// PacketLength 1400 and the camera Guid must survive for both owners.
				CamConnReq cc = Wire.RoundTrip<CamConnReq>(new CamConnReq(S, 1400, g, owner), NetMessage.ID_CAM_CONNECTION_REQUEST);
				Assert.Equal(new object[] { 1400, g, owner }, new object[] { cc.PacketLength, cc.Guid, cc.Owner });
			}

			// Built without a description, the response reads back as success with an empty
			// Description. Built with one, it reads back as failure carrying that text.
			CamConnResp ok = Wire.RoundTrip<CamConnResp>(new CamConnResp(B), NetMessage.ID_CAM_CONNECTION_RESPONSE);
			Assert.True(ok.Success);
			Assert.Equal("", ok.Description);
			CamConnResp refused = Wire.RoundTrip<CamConnResp>(new CamConnResp(B, "not your camera"), NetMessage.ID_CAM_CONNECTION_RESPONSE);
			Assert.False(refused.Success);
			Assert.Equal("not your camera", refused.Description);

			// Frame data of 3000 bytes from a Random seeded with 7, so every run sends the same
			// bytes.
			byte[] jpeg = new byte[3000];
			new Random(7).NextBytes(jpeg);
			// Offset 1000 and length 1500 select bytes 1000 to 2499 of the buffer. The read-back
			// Data must be exactly that slice, not the whole array.
			MobileMediaFrame frame = Wire.RoundTrip<MobileMediaFrame>(new MobileMediaFrame(S, 987654321L, 2, 3, eFrameFormat.jpeg, jpeg, 1000, 1500),
				NetMessage.ID_MOBILE_MEDIA_FRAME);
			// The casts to byte matter: object arrays compare boxed values, and a boxed int 2 does
			// not equal a boxed byte 2, so each literal must match its property's type.
			Assert.Equal(new object[] { 987654321L, (byte)2, (byte)3, eFrameFormat.jpeg }, new object[] { frame.Timestamp, frame.Serial, frame.Total, frame.Format });
			Assert.Equal(jpeg.Skip(1000).Take(1500), frame.Data);
			// a fragment over 32767 bytes: its length goes out as an unsigned 16-bit value
			byte[] big = new byte[40000];
			// Seed 8 gives a different reproducible buffer, and all 40000 bytes, sent from offset
			// 0, must come back intact.
			new Random(8).NextBytes(big);
			Assert.Equal(big, Wire.RoundTrip<MobileMediaFrame>(new MobileMediaFrame(S, 1L, 1, 1, eFrameFormat.jpeg, big, 0, big.Length),
				NetMessage.ID_MOBILE_MEDIA_FRAME).Data);

			// These four carry only an originator, so there is nothing to compare and the round
			// trip itself is the check.
			Wire.RoundTrip<MobileMediaFrameAck>(new MobileMediaFrameAck(M), NetMessage.ID_MOBILE_MEDIA_FRAME_ACK);
			Wire.RoundTrip<PauseBroadcast>(new PauseBroadcast(M), NetMessage.ID_PAUSE_BROADCAST);
			Wire.RoundTrip<ResumeBroadcast>(new ResumeBroadcast(M), NetMessage.ID_RESUME_BROADCAST);
			Wire.RoundTrip<MobileEndOfVideoSession>(new MobileEndOfVideoSession(M), NetMessage.ID_MOBILE_END_OF_VIDEO_SESSION);

			// Frame rate 12, image percentage 75 and the camera Guid, which the request and
			// response checks read back as bytes and a Guid.
			FrameStreamQuality q = new FrameStreamQuality(12, 75, g);
			// The request also carries Wire.EP, which must come back as OriginatorIP.
			MobileSetMediaStreamQualityReq qreq = Wire.RoundTrip<MobileSetMediaStreamQualityReq>(new MobileSetMediaStreamQualityReq(M, q, Wire.EP),
				NetMessage.ID_MOBILE_SET_MEDIA_STREAM_QUALITY_REQ);
			Assert.Equal(new object[] { (byte)12, (byte)75, g, Wire.EP }, new object[] { qreq.Quality.FrameRate, qreq.Quality.ImagePercentage, qreq.Quality.Cam, qreq.OriginatorIP });

			// One response without a description and one with one. Comparing Successful and
			// ErrorDescription with the sent object rather than with literals lets the same loop
			// check both outcomes.
			foreach (MobileSetMediaStreamQualityResp sent in new[] { new MobileSetMediaStreamQualityResp(B, q),
				new MobileSetMediaStreamQualityResp(B, q, "frame rate too high") })
			{
				MobileSetMediaStreamQualityResp got = Wire.RoundTrip<MobileSetMediaStreamQualityResp>(sent, NetMessage.ID_MOBILE_SET_MEDIA_STREAM_QUALITY_RESP);
				Assert.Equal(new object[] { (byte)12, (byte)75, g }, new object[] { got.Quality.FrameRate, got.Quality.ImagePercentage, got.Quality.Cam });
				Assert.Equal(sent.Successful, got.Successful);
				Assert.Equal(sent.ErrorDescription, got.ErrorDescription);
			}
		}

		[Fact]
		public void ArchiveListingAndPlayerCommandsReadBack()
		{
			// The listing request carries only the originator endpoint.
			Assert.Equal(Wire.EP, Wire.RoundTrip<MobileCapturedFilesInfoReq>(new MobileCapturedFilesInfoReq(M, Wire.EP),
				NetMessage.ID_MOBILE_CAPTURED_FILES_INFO_REQ).OriginatorIP);

			// The device status is compared through Wire.SameBinaryStatus rather than field by
			// field.
			GrabberStatus device = Wire.Status("Office", null);
			// Two CaptureInfo entries with different names, durations, times and frame rates, and
			// the list must keep their order.
			ArrayList files = new ArrayList { new CaptureInfo("2012-03-04T05.06.07.lsm", 61000, 1330837567000, 10), new CaptureInfo("b.lsm", 5, 6, 25) };
			MobileCapturedFilesInfoResp list = Wire.RoundTrip<MobileCapturedFilesInfoResp>(new MobileCapturedFilesInfoResp(B, device, files),
				NetMessage.ID_MOBILE_CAPTURED_FILES_INFO_RESP);
			Wire.SameBinaryStatus(device, list.Device);
			Assert.Equal(2, list.Info.Count);
			for (int i = 0; i < 2; i++)
			{
				// Entries are compared by their four fields, each sent entry against the read-back
				// entry at the same index.
				CaptureInfo a = (CaptureInfo)files[i], b = (CaptureInfo)list.Info[i];
				Assert.Equal(new object[] { a.Name, a.Duration, a.DateTime, a.FrameRate }, new object[] { b.Name, b.Duration, b.DateTime, b.FrameRate });
			}

			// set_position is sent with a Position of 42000, which must come back as a long.
			MobileArchivePlayerCmdReq cmd = Wire.RoundTrip<MobileArchivePlayerCmdReq>(
				new MobileArchivePlayerCmdReq(M, Wire.EP, "b.lsm", ePlayerCommand.set_position, 42000L), NetMessage.ID_MOBILE_ARCHIVE_PLAYER_CMD_REQ);
			Assert.Equal(new object[] { Wire.EP, "b.lsm", ePlayerCommand.set_position, 42000L }, new object[] { cmd.OriginatorIP, cmd.Name, cmd.Command, cmd.Position });

			// A player response for a pause command carrying an error description.
			MobileArchivePlayerCmdResp resp = Wire.RoundTrip<MobileArchivePlayerCmdResp>(
				new MobileArchivePlayerCmdResp(B, "b.lsm", ePlayerCommand.pause, "not playing"), NetMessage.ID_MOBILE_ARCHIVE_PLAYER_CMD_RESP);
			Assert.Equal(new object[] { "b.lsm", ePlayerCommand.pause, "not playing" }, new object[] { resp.Name, resp.Command, resp.ErrorDescription });
		}

		[Fact]
		public void TunnelTransporterRelaysTheInnerMessageToItsDestination()
		{
			// The inner message is the serialized bytes of an unrelated message type, which the
			// tunnel carries as a payload.
			byte[] inner = new GrabberActivationResp(B, "CAM-1", eGrabberState.running).Serialize();
			IPEndPoint dest = new IPEndPoint(IPAddress.Parse("127.0.0.2"), 50123);
			// Both the destination address and the port must survive.
			TunnelTransporter t = Wire.RoundTrip<TunnelTransporter>(new TunnelTransporter(B, dest, inner), NetMessage.ID_TUNNEL_TRANSPORTER);
			Assert.Equal(dest, t.DestinationIP);
			Assert.Equal(inner, t.TransportedMessage);
			// Rebuilding a message from the carried bytes must give a valid message with its state
			// intact, so the bytes pass through unchanged.
			GrabberActivationResp relayed = new GrabberActivationResp(t.TransportedMessage);
			Assert.True(relayed.IsValid);
			Assert.Equal(eGrabberState.running, relayed.State);
		}

		[Fact]
		public void ExternalClientAndLocalStationAddressesReadBack()
		{
			IPEndPoint ext = new IPEndPoint(IPAddress.Parse("192.0.2.10"), 33000);
			Wire.RoundTrip<ExternalIpReq>(new ExternalIpReq(B), NetMessage.ID_EXTERNAL_IP_REQ);
			// ExternalIpResp exposes the address as ExternalIP and MobileExternalIPResp as ip, and
			// both must equal the endpoint sent, port included.
			Assert.Equal(ext, Wire.RoundTrip<ExternalIpResp>(new ExternalIpResp(P, ext), NetMessage.ID_EXTERNAL_IP_RESP).ExternalIP);
			Wire.RoundTrip<MobileExternalIPReq>(new MobileExternalIPReq(M), NetMessage.ID_MOBILE_EXTERNAL_IP_REQ);
			Assert.Equal(ext, Wire.RoundTrip<MobileExternalIPResp>(new MobileExternalIPResp(P, ext), NetMessage.ID_MOBILE_EXTERNAL_IP_RESP).ip);

			// The client report also carries a user agent string, which must come back unchanged.
			ClientIpReport cip = Wire.RoundTrip<ClientIpReport>(new ClientIpReport(P, ext, "Mozilla/4.0"), NetMessage.ID_CLIENT_IP_REPORT);
			Assert.Equal(ext, cip.IP);
			Assert.Equal("Mozilla/4.0", cip.UserAgent);
			Assert.Equal(ext, Wire.RoundTrip<MobileClientIpReport>(new MobileClientIpReport(P, ext), NetMessage.ID_MOBILE_CLIENT_IP_REPORT).IP);

			// The arguments are user, host and IP in that order, as the assertion in the loop
			// below checks.
			LocalStationParameters lsp = new LocalStationParameters("cam1", "station-1", "10.0.0.5");
			// The report and the response carry the same parameters, so one loop checks both.
			foreach (LocalStationParameters got in new[] {
				Wire.RoundTrip<LocalStationsParametersReport>(new LocalStationsParametersReport(B, lsp), NetMessage.ID_LOCAL_STATION_PARAMETERS_REPORT).Parameters,
				Wire.RoundTrip<LocalStationsParametersResp>(new LocalStationsParametersResp(P, lsp), NetMessage.ID_LOCAL_STATION_PARAMETERS_RESP).Parameters })
				Assert.Equal(new[] { "cam1", "station-1", "10.0.0.5" }, new[] { got.User, got.Host, got.IP });
			// Acknowledgement and request forms without a payload, which are round-tripped only.
			Wire.RoundTrip<LocalStationsParametersReportAck>(new LocalStationsParametersReportAck(P), NetMessage.ID_LOCAL_STATION_PARAMETERS_REPORT_ACK);
			Wire.RoundTrip<LocalStationsParametersReq>(new LocalStationsParametersReq(B), NetMessage.ID_LOCAL_STATION_PARAMETERS_REQ);
			Wire.RoundTrip<LocalStationsParametersReq2>(new LocalStationsParametersReq2(B), NetMessage.ID_LOCAL_STATION_PARAMETERS_REQ_2);

			// entries without an IP are dropped by the reader
			LocalStationsParametersResp2 all = Wire.RoundTrip<LocalStationsParametersResp2>(new LocalStationsParametersResp2(P,
				new ArrayList { lsp, new LocalStationParameters("cam2", "station-2", "10.0.0.6"), new LocalStationParameters("cam3", "x", "") }),
				NetMessage.ID_LOCAL_STATION_PARAMETERS_RESP_2);
			// Three entries were sent, and the third, whose IP is empty, is not read back.
			Assert.Equal(2, all.Parameters.Count);
			// Each entry's string form joins user, host and IP with slashes, so one comparison
			// checks both entries and their order.
			Assert.Equal("cam1/station-1/10.0.0.5|cam2/station-2/10.0.0.6", all.Parameters[0] + "|" + all.Parameters[1]);
		}

		[Fact]
		public void MalformedOrShortStreamingMessagesStayInvalid()
		{
			Guid g = Guid.NewGuid();
			Wire.RejectsXml<CamIDReport>(new CamIDReport(B, g, "o", "a"));
			// The same CamConnReq is refused at two different byte counts, so more than one cut
			// point is covered.
			Wire.Rejects<CamConnReq>(new CamConnReq(S, 1, g, "owner"), 3 + 4 + 16 + 1 + 2);
			Wire.Rejects<CamConnReq>(new CamConnReq(S, 1, g, "owner"), 3 + 4 + 16);
			Wire.Rejects<CamConnResp>(new CamConnResp(B, "descr"), 3 + 4);
			Wire.Rejects<MobileMediaFrame>(new MobileMediaFrame(S, 1, 1, 1, eFrameFormat.jpeg, new byte[100], 0, 100), 3 + 13 + 50);
			FrameStreamQuality q = new FrameStreamQuality(1, 2, g);
			Wire.Rejects<MobileSetMediaStreamQualityReq>(new MobileSetMediaStreamQualityReq(M, q, Wire.EP), 3 + 18 + 5);
			Wire.Rejects<MobileSetMediaStreamQualityResp>(new MobileSetMediaStreamQualityResp(B, q, "descr"), 3 + 18 + 4);
			Wire.Rejects<MobileCapturedFilesInfoReq>(new MobileCapturedFilesInfoReq(M, Wire.EP), 3 + 5);
			Wire.Rejects<MobileCapturedFilesInfoResp>(new MobileCapturedFilesInfoResp(B, Wire.Status("a", null), new ArrayList()), 3 + 2 + 40);
			Wire.Rejects<MobileArchivePlayerCmdReq>(new MobileArchivePlayerCmdReq(M, Wire.EP, "name.lsm", ePlayerCommand.play, 0), 3 + 6 + 1 + 8 + 1);
			Wire.Rejects<MobileArchivePlayerCmdResp>(new MobileArchivePlayerCmdResp(B, "name.lsm", ePlayerCommand.play, "descr"), 3 + 1 + 8 + 1 + 1 + 2);
			// Here the tunnel carries a three-byte payload.
			Wire.Rejects<TunnelTransporter>(new TunnelTransporter(B, Wire.EP, new byte[] { 1, 0, 1 }), 3 + 6);
			Wire.RejectsXml<ExternalIpResp>(new ExternalIpResp(P, Wire.EP));
			Wire.Rejects<MobileExternalIPResp>(new MobileExternalIPResp(P, Wire.EP), 3 + 5);
			Wire.RejectsXml<ClientIpReport>(new ClientIpReport(P, Wire.EP, "ua"));
			Wire.Rejects<MobileClientIpReport>(new MobileClientIpReport(P, Wire.EP), 3 + 5);
			LocalStationParameters lsp = new LocalStationParameters("u", "h", "1.2.3.4");
			Wire.RejectsXml<LocalStationsParametersReport>(new LocalStationsParametersReport(B, lsp));
			Wire.RejectsXml<LocalStationsParametersResp>(new LocalStationsParametersResp(P, lsp));
			Wire.RejectsXml<LocalStationsParametersResp2>(new LocalStationsParametersResp2(P, new ArrayList { lsp }));
			Wire.RejectsXml<LocalStationsParametersReq>(new LocalStationsParametersReq(B));
		}
	}
}
