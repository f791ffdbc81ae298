/*
 * Round-trips every grabber-related message and checks that what is read back matches what was
 * sent. The messages cover PC and mobile activation, activation permission, grabber parameters and
 * grabber status. Each one is serialized, parsed back through its byte[] constructor by
 * Wire.RoundTrip, and then compared field by field. The final test truncates or empties each
 * message's bytes and expects IsValid to be false. It halves the XML bodies and cuts the binary
 * mobile bodies at fixed byte counts.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using FenviVo.Common;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	/// <summary>Grabber activation and permission (PC and mobile), grabber parameters and status.</summary>
	public class MessagesGrabberTests
	{
		/// <summary>
		/// Single-letter aliases for the originator types. RoundTrip checks that each one comes
		/// back in the header unchanged.
		/// </summary>
		const eOriginatorType B = eOriginatorType.broadcaster, P = eOriginatorType.presence_server, M = eOriginatorType.mobile;

		[Fact]
		public void ActivationRequestsFromEachConstructorReadBack()
		{
			// The three constructor overloads fill Mode, Capture, Public and GrabberMode
			// differently. Comparing against sent's own values rather than literals covers
			// whatever each overload set.
			foreach (GrabberActivationReq sent in new[] {
				new GrabberActivationReq(P, Wire.EP, "CAM-1"),
				new GrabberActivationReq(P, Wire.EP, "CAM-1", eMode.off, true, true),
				new GrabberActivationReq(P, Wire.EP, "CAM-1", eGrabberMode.mobile) })
			{
				GrabberActivationReq got = Wire.RoundTrip<GrabberActivationReq>(sent, NetMessage.ID_GRABBER_ACTIVATION_REQ);
				Assert.Equal(Wire.EP, got.OriginatorIP);
				Assert.Equal("CAM-1", got.Grabber);
				// Packing the fields into object arrays compares them element by element in one
				// assertion, and a failure prints all four together.
				Assert.Equal(new object[] { sent.Mode, sent.Capture, sent.Public, sent.GrabberMode },
					new object[] { got.Mode, got.Capture, got.Public, got.GrabberMode });
			}

			// One reply has an error state with a description and one has a running state without
			// one. ErrorDescription is compared to whatever the constructor stored in each case.
			foreach (GrabberActivationResp sent in new[] { new GrabberActivationResp(B, "CAM-1", eGrabberState.error, "no device"),
				new GrabberActivationResp(B, "CAM-1", eGrabberState.running) })
			{
				GrabberActivationResp got = Wire.RoundTrip<GrabberActivationResp>(sent, NetMessage.ID_GRABBER_ACTIVATION_RESP);
				Assert.Equal(sent.State, got.State);
				Assert.Equal(sent.ErrorDescription, got.ErrorDescription);
				// The text form must label the grabber name as grabber=.
				Assert.Contains("grabber=CAM-1", got.ToString());
			}

			// the originator is optional: none goes out and comes back as null
			GrabberActivationReq noIP = Wire.RoundTrip<GrabberActivationReq>(new GrabberActivationReq(P, null, "CAM-1", eMode.off, false, false),
				NetMessage.ID_GRABBER_ACTIVATION_REQ);
			// The mode sent as off must also come back, so the missing IP does not shift the
			// fields after it.
			Assert.Equal(new object[] { null, "CAM-1", eMode.off }, new object[] { noIP.OriginatorIP, noIP.Grabber, noIP.Mode });

			// Every report field is set to a distinct non-default value, so a dropped or swapped
			// field fails the comparison.
			GrabberActivationReport rep = Wire.RoundTrip<GrabberActivationReport>(new GrabberActivationReport(B, "Office", eActivationType.remote,
				eMode.on, 512, "pp/office", true, eGrabberMode.mobile), NetMessage.ID_GRABBER_ACTIVATION_REPORT);
			Assert.Equal(new object[] { "Office", eActivationType.remote, eMode.on, 512, "pp/office", true, eGrabberMode.mobile },
				new object[] { rep.Grabber, rep.ActivationType, rep.Mode, rep.Bitrate, rep.PublishingPoint, rep.Public, rep.GrabberMode });
		}

		[Fact]
		public void PermissionRequestAndBothRepliesReadBack()
		{
			// A fresh Guid each run, so only a real round trip of its bytes can make the values
			// match.
			Guid g = Guid.NewGuid();
			GrabberActivationAllowedReq req = Wire.RoundTrip<GrabberActivationAllowedReq>(
				new GrabberActivationAllowedReq(B, 768, g, eActivationType.remote, eGrabberMode.mobile), NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_REQ);
			Assert.Equal(new object[] { 768, g, eActivationType.remote, eGrabberMode.mobile },
				new object[] { req.Bitrate, req.Guid, req.ActivationType, req.GrabberMode });

			GrabberActivationAllowedResp yes = Wire.RoundTrip<GrabberActivationAllowedResp>(
				new GrabberActivationAllowedResp(P, g, eActivationType.remote, eGrabberMode.mobile), NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_RESP);
			// The constructor without a reason reads back as allowed, with an empty string rather
			// than null as the reason.
			Assert.Equal(new object[] { true, "", g, eActivationType.remote, eGrabberMode.mobile },
				new object[] { yes.Allowed, yes.Reason, yes.Guid, yes.ActivationType, yes.GrabberMode });

			// Passing a reason makes the reply a refusal: Allowed reads back false and the reason
			// text is kept.
			GrabberActivationAllowedResp no = Wire.RoundTrip<GrabberActivationAllowedResp>(
				new GrabberActivationAllowedResp(P, g, eActivationType.local, eGrabberMode.web, "quota used up"), NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_RESP);
			Assert.Equal(new object[] { false, "quota used up", g, eActivationType.local, eGrabberMode.web },
				new object[] { no.Allowed, no.Reason, no.Guid, no.ActivationType, no.GrabberMode });
		}

		[Fact]
		public void MobileActivationAndParameterRequestsReadBack()
		{
			Guid g = Guid.NewGuid();
			IPEndPoint far = new IPEndPoint(IPAddress.Loopback, 60001);	// port above 32767 goes out as a negative short
			MobileGrabberActivationReq on = Wire.RoundTrip<MobileGrabberActivationReq>(
				new MobileGrabberActivationReq(M, far, g, true, true), NetMessage.ID_MOBILE_GRABBER_ACTIVATION_REQ);
			// The two trailing bools land in Capture and Public, and the mode comes back on. The
			// short form below reads back as off, false, false.
			Assert.Equal(new object[] { far, g, eMode.on, true, true }, new object[] { on.OriginatorIP, on.Grabber, on.Mode, on.Capture, on.Public });

			MobileGrabberActivationReq off = Wire.RoundTrip<MobileGrabberActivationReq>(
				new MobileGrabberActivationReq(M, Wire.EP, g), NetMessage.ID_MOBILE_GRABBER_ACTIVATION_REQ);
			Assert.Equal(new object[] { Wire.EP, g, eMode.off, false, false }, new object[] { off.OriginatorIP, off.Grabber, off.Mode, off.Capture, off.Public });

			// The same running-state and error-with-description pair as the PC reply, now keyed by
			// the Guid instead of a name.
			foreach (MobileGrabberActivationResp sent in new[] { new MobileGrabberActivationResp(B, g, eGrabberState.running),
				new MobileGrabberActivationResp(B, g, eGrabberState.error, "no device") })
			{
				MobileGrabberActivationResp got = Wire.RoundTrip<MobileGrabberActivationResp>(sent, NetMessage.ID_MOBILE_GRABBER_ACTIVATION_RESP);
				Assert.Equal(new object[] { g, sent.State, sent.ErrorDescription }, new object[] { got.Grabber, got.State, got.ErrorDescription });
			}

			// Capture true and Public false differ, so swapping the two flags on the wire would
			// fail the check.
			MobileSetGrabberParamReq mset = Wire.RoundTrip<MobileSetGrabberParamReq>(
				new MobileSetGrabberParamReq(M, far, g, true, false), NetMessage.ID_MOBILE_SET_GRABBER_PARAM_REQ);
			Assert.Equal(new object[] { far, g, eMode.on, true, false }, new object[] { mset.OriginatorIP, mset.Grabber, mset.Mode, mset.Capture, mset.Public });
			MobileSetGrabberParamReq moff = Wire.RoundTrip<MobileSetGrabberParamReq>(
				new MobileSetGrabberParamReq(M, Wire.EP, g), NetMessage.ID_MOBILE_SET_GRABBER_PARAM_REQ);
			Assert.Equal(new object[] { Wire.EP, g, eMode.off, false, false }, new object[] { moff.OriginatorIP, moff.Grabber, moff.Mode, moff.Capture, moff.Public });

			foreach (MobileSetGrabberParamResp sent in new[] { new MobileSetGrabberParamResp(B, g, eGrabberState.running),
				new MobileSetGrabberParamResp(B, g, eGrabberState.error, "no device") })
			{
				MobileSetGrabberParamResp got = Wire.RoundTrip<MobileSetGrabberParamResp>(sent, NetMessage.ID_MOBILE_SET_GRABBER_PARAM_RESP);
				Assert.Equal(new object[] { g, sent.State, sent.ErrorDescription }, new object[] { got.Grabber, got.State, got.ErrorDescription });
			}

			// The PC parameter request sets Capture and Public explicitly and carries a
			// GrabberMode that the mobile form does not have.
			SetGrabberParamReq set = Wire.RoundTrip<SetGrabberParamReq>(
				new SetGrabberParamReq(P, Wire.EP, "CAM-1", true, false, eGrabberMode.mobile), NetMessage.ID_SET_GRABBER_PARAM_REQ);
			Assert.Equal(new object[] { Wire.EP, "CAM-1", true, false, eGrabberMode.mobile },
				new object[] { set.OriginatorIP, set.Grabber, set.Capture, set.Public, set.GrabberMode });
		}

		[Fact]
		public void StatusRequestsAndListsReadBack()
		{
			GrabberStatusReq req = Wire.RoundTrip<GrabberStatusReq>(new GrabberStatusReq(P, "cam1", Wire.EP), NetMessage.ID_GRABBER_STATUS_REQ);
			Assert.Equal("cam1", req.User);
			Assert.Equal(Wire.EP, req.OriginatorIP);

			// Two statuses: one with an 8x8 bitmap preview and one with none, so both the present
			// and the absent image case go through.
			GrabberStatus a = Wire.Status("Office", new Bitmap(8, 8)), b = Wire.Status("Hall", null);
			// The list order must be kept, because the read-back entries are compared by index.
			GrabberStatusResp resp = Wire.RoundTrip<GrabberStatusResp>(new GrabberStatusResp(B, "cam1", new ArrayList { a, b }, "viewer1"),
				NetMessage.ID_GRABBER_STATUS_RESP);
			Assert.Equal("cam1", resp.Sender);
			Assert.Equal("viewer1", resp.Receiver);
			Assert.Equal(2, resp.GrabberStatus.Count);
			Wire.SameXmlStatus(a, (GrabberStatus)resp.GrabberStatus[0]);
			Wire.SameXmlStatus(b, (GrabberStatus)resp.GrabberStatus[1]);
			// Owner is checked on its own because SameXmlStatus leaves it out.
			Assert.Equal("owner1", ((GrabberStatus)resp.GrabberStatus[0]).Owner);
			// The preview comes back as an image of the same size. Its pixels are not compared.
			Assert.Equal(new Size(8, 8), ((GrabberStatus)resp.GrabberStatus[0]).Preview.Size);
			Assert.Null(((GrabberStatus)resp.GrabberStatus[1]).Preview);

			Assert.Equal(Wire.EP, Wire.RoundTrip<MobileGrabberStatusReq>(new MobileGrabberStatusReq(M, Wire.EP), NetMessage.ID_MOBILE_GRABBER_STATUS_REQ).OriginatorIP);

			// The mobile reply uses the binary status form, so SameBinaryStatus applies and the
			// preview is not checked.
			MobileGrabberStatusResp mresp = Wire.RoundTrip<MobileGrabberStatusResp>(new MobileGrabberStatusResp(B, new ArrayList { a, b }),
				NetMessage.ID_MOBILE_GRABBER_STATUS_RESP);
			Assert.Equal(2, mresp.GrabberStatus.Count);
			Wire.SameBinaryStatus(a, (GrabberStatus)mresp.GrabberStatus[0]);
			Wire.SameBinaryStatus(b, (GrabberStatus)mresp.GrabberStatus[1]);

			// Both values of the removed flag, so a flag fixed at either value would fail one
			// pass.
			foreach (bool removed in new[] { false, true })
			{
				MobileGrabberStatusChangedNotif n = Wire.RoundTrip<MobileGrabberStatusChangedNotif>(
					new MobileGrabberStatusChangedNotif(B, a, removed), NetMessage.ID_MOBILE_GRABBER_STATUS_CHANGED_NOTIF);
				Assert.Equal(removed, n.Removed);
				Wire.SameBinaryStatus(a, n.GrabberStatus);
			}

			// The platform, IMEI and transport strings travel in the mobile binary form.
			MobilePlatformReport plat = Wire.RoundTrip<MobilePlatformReport>(new MobilePlatformReport(M, "Symbian S60", "3520990017614", eTransport.wap),
				NetMessage.ID_MOBILE_PLATFORM_REPORT);
			Assert.Equal(new object[] { "Symbian S60", "3520990017614", eTransport.wap }, new object[] { plat.Platform, plat.IMEI, plat.Transport });
		}

		[Fact]
		public void MalformedOrShortGrabberMessagesStayInvalid()
		{
			// XML-bodied messages go through RejectsXml, which halves the body. Binary mobile
			// messages go through Rejects with an explicit byte count: the 3-byte header plus a
			// body prefix shorter than the whole message.
			Guid g = Guid.NewGuid();
			Wire.RejectsXml<GrabberActivationReq>(new GrabberActivationReq(P, Wire.EP, "CAM-1"));
			Wire.RejectsXml<GrabberActivationResp>(new GrabberActivationResp(B, "CAM-1", eGrabberState.idle));
			Wire.RejectsXml<GrabberActivationReport>(new GrabberActivationReport(B, "x", eActivationType.local, eMode.on, 1, "", false, eGrabberMode.web));
			Wire.RejectsXml<GrabberActivationAllowedReq>(new GrabberActivationAllowedReq(B, 1, g, eActivationType.local, eGrabberMode.web));
			Wire.RejectsXml<GrabberActivationAllowedResp>(new GrabberActivationAllowedResp(P, g, eActivationType.local, eGrabberMode.web));
			Wire.RejectsXml<SetGrabberParamReq>(new SetGrabberParamReq(P, Wire.EP, "CAM-1", true, false, eGrabberMode.web));
			Wire.RejectsXml<GrabberStatusReq>(new GrabberStatusReq(P, "cam1", Wire.EP));
			// With an empty list and no cut length, only the null, too-short and header-only
			// buffers are tried.
			Wire.Rejects<GrabberStatusResp>(new GrabberStatusResp(B, "cam1", new ArrayList(), "v"));
			Wire.Rejects<MobileGrabberActivationReq>(new MobileGrabberActivationReq(M, Wire.EP, g), 3 + 24);
			Wire.Rejects<MobileGrabberActivationResp>(new MobileGrabberActivationResp(B, g, eGrabberState.error, "descr"), 3 + 18 + 2);
			Wire.Rejects<MobileSetGrabberParamReq>(new MobileSetGrabberParamReq(M, Wire.EP, g), 3 + 24);
			Wire.Rejects<MobileSetGrabberParamResp>(new MobileSetGrabberParamResp(B, g, eGrabberState.error, "descr"), 3 + 18 + 2);
			Wire.Rejects<MobileGrabberStatusReq>(new MobileGrabberStatusReq(M, Wire.EP), 3 + 5);
			// A status without a preview is the entry used in the cut mobile status messages
			// below.
			GrabberStatus a = Wire.Status("Office", null);
			// The header plus a prefix of a one-entry list. Parsing must see that the entry is
			// incomplete instead of reading past the end.
			Wire.Rejects<MobileGrabberStatusResp>(new MobileGrabberStatusResp(B, new ArrayList { a }), 3 + 2 + 30);
			Wire.Rejects<MobileGrabberStatusChangedNotif>(new MobileGrabberStatusChangedNotif(B, a), 3 + 1 + 30);
			// Cutting to 3 + 4 bytes keeps the header and only the start of the body, so the
			// report must not read as valid.
			Wire.Rejects<MobilePlatformReport>(new MobilePlatformReport(M, "Symbian", "1234", eTransport.tcp), 3 + 4);
		}
	}
}
