/*
 * Round-trips the session messages: PC and mobile sign-in and registration, the end-of-session
 * report, keep-alive ping and reply, and error replies. Each test builds a message, passes it
 * through Wire.RoundTrip and compares the fields read back with those sent. One test edits the XML
 * body of a sign-in reply to check the value used when the result is missing. The last test checks
 * that empty, short and truncated buffers leave each message invalid.
 */
using System;
using FenviVo.Common;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	/// <summary>Session and sign-in, registration, keep-alive and error replies.</summary>
	public class MessagesSessionTests
	{
		const eOriginatorType B = eOriginatorType.broadcaster, P = eOriginatorType.presence_server, M = eOriginatorType.mobile;

		[Fact]
		public void SignInRequestsAndRepliesReadBack()
		{
			// Login, password and Guid are the fields checked after the request is read back.
			UserInfo user = new UserInfo("cam1", "s3cret", Guid.NewGuid());
			AuthenticationReq req = Wire.RoundTrip<AuthenticationReq>(new AuthenticationReq(B, user), NetMessage.ID_AUTHENTICATION_REQ);
			Assert.Equal("cam1", req.User.Login);
			Assert.Equal("s3cret", req.User.Password);
			Assert.Equal(user.Guid, req.User.Guid);

			// The angle brackets in the description must survive the XML body's escaping.
			AuthenticationResp resp = Wire.RoundTrip<AuthenticationResp>(
				new AuthenticationResp(P, eAuthenticationResult.rInvalidPassword, "wrong <password>"), NetMessage.ID_AUTHENTICATION_RESP);
			Assert.Equal(eAuthenticationResult.rInvalidPassword, resp.Result);
			Assert.Equal("wrong <password>", resp.ErrorDescription);
			// The form without a description must still carry the result.
			Assert.Equal(eAuthenticationResult.rInvalidPassword, Wire.RoundTrip<AuthenticationResp>(
				new AuthenticationResp(P, eAuthenticationResult.rInvalidPassword), NetMessage.ID_AUTHENTICATION_RESP).Result);

			// The non-ASCII character in the password checks that the mobile string encoding keeps
			// multi-byte text intact.
			MobileAuthenticationReq mreq = Wire.RoundTrip<MobileAuthenticationReq>(
				new MobileAuthenticationReq(M, "mob", "pässword", "3520990017614"), NetMessage.ID_MOBILE_AUTHENTICATION_REQ);
			Assert.Equal(new[] { "mob", "pässword", "3520990017614" }, new[] { mreq.Login, mreq.Password, mreq.IMEI });

			// A success without a description and a failure with one, compared against the values
			// each constructor stored.
			foreach (MobileAuthenticationResp sent in new[] {
				new MobileAuthenticationResp(P, eAuthenticationResult.rOk),
				new MobileAuthenticationResp(P, eAuthenticationResult.rInvalidStationIdentifier, "unknown station") })
			{
				MobileAuthenticationResp mresp = Wire.RoundTrip<MobileAuthenticationResp>(sent, NetMessage.ID_MOBILE_AUTHENTICATION_RESP);
				Assert.Equal(sent.AuthResult, mresp.AuthResult);
				Assert.Equal(sent.ErrorDescription, mresp.ErrorDescription);
			}

			// The report has no fields of its own, so the header, ID and IsValid checks in
			// RoundTrip are the whole test.
			Wire.RoundTrip<EndOfSessionReport>(new EndOfSessionReport(B), NetMessage.ID_END_OF_SESSION_REPORT);
		}

		[Fact]
		public void SignInRepliesWithoutAResultNeverReadAsSuccess()
		{
			// auth_res missing from the body: the fallback must not be rOk
			byte[] raw = new AuthenticationResp(P, eAuthenticationResult.rOk, "").Serialize();
			// The first 3 bytes are the header. The rest is decoded as UTF-8 and the auth_res
			// element is removed as written for rOk.
			string xml = System.Text.Encoding.UTF8.GetString(raw, 3, raw.Length - 3).Replace("<auth_res>0</auth_res>", "");
			byte[] body = System.Text.Encoding.UTF8.GetBytes(xml);
			// The message is rebuilt from the original header and the edited body, so ID and
			// originator are unchanged.
			byte[] msg = new byte[3 + body.Length];
			Array.Copy(raw, msg, 3);
			Array.Copy(body, 0, msg, 3, body.Length);
			AuthenticationResp resp = new AuthenticationResp(msg);
			// A missing result is tolerated, and the message stays valid. Only the fallback value
			// is under test.
			Assert.True(resp.IsValid);
			Assert.NotEqual(eAuthenticationResult.rOk, resp.Result);
		}

		[Fact]
		public void RegistrationRequestsAndRepliesReadBack()
		{
			// Wire.User fills every field that SameUser compares, including the ones set after
			// construction.
			UserInfo user = Wire.User("newcomer");
			Wire.SameUser(user, Wire.RoundTrip<RegistrationReq>(new RegistrationReq(B, user), NetMessage.ID_REGISTRATION_REQ).User);

			RegistrationResp resp = Wire.RoundTrip<RegistrationResp>(
				new RegistrationResp(P, eUserAccountStatus.sExpired, "expired"), NetMessage.ID_REGISTRATION_RESP);
			Assert.Equal(eUserAccountStatus.sExpired, resp.UserAccountStatus);
			Assert.Equal("expired", resp.ErrorDescription);

			MobileRegistrationReq mreq = Wire.RoundTrip<MobileRegistrationReq>(
				new MobileRegistrationReq(M, "mob", "pw", "3520990017614"), NetMessage.ID_MOBILE_REGISTRATION_REQ);
			Assert.Equal(new[] { "mob", "pw", "3520990017614" }, new[] { mreq.Login, mreq.Password, mreq.IMEI });

			MobileRegistrationResp mresp = Wire.RoundTrip<MobileRegistrationResp>(
				new MobileRegistrationResp(P, eUserAccountStatus.sDisabled, "disabled"), NetMessage.ID_MOBILE_REGISTRATION_RESP);
			Assert.Equal(eUserAccountStatus.sDisabled, mresp.AccountStatus);
			Assert.Equal("disabled", mresp.ErrorDescription);
			// without a description the body is the status byte alone
			foreach (MobileRegistrationResp sent in new[] { new MobileRegistrationResp(P, eUserAccountStatus.sValid),
				new MobileRegistrationResp(P, eUserAccountStatus.sValid, "") })
				Assert.Equal(eUserAccountStatus.sValid, Wire.RoundTrip<MobileRegistrationResp>(sent, NetMessage.ID_MOBILE_REGISTRATION_RESP).AccountStatus);
		}

		[Fact]
		public void KeepAlivePingAndReplyCarryEveryStatusField()
		{
			// The version's major and minor parts must both come back.
			Ping ping = Wire.RoundTrip<Ping>(new Ping(B, "cam1", new Version(2, 7)), NetMessage.ID_PING);
			Assert.Equal("cam1", ping.Login);
			Assert.Equal(new Version(2, 7), ping.Version);
			// Timestamp holds local-time ticks taken when the ping was built, so it must be no
			// later than now and at most a minute earlier.
			Assert.InRange(DateTime.Now.Ticks - ping.Timestamp, 0, TimeSpan.TicksPerMinute);

			// The timestamp 1234567890123 needs more than 32 bits, so cutting it to an int on the
			// wire would change it.
			PingReply reply = Wire.RoundTrip<PingReply>(new PingReply(P, 1234567890123L, eUserAccountStatus.sAboutToExpire, true,
				UserInfo.eServiceType.sAdvanced, eVersionUpdateStatus.vNewerRequired, eTransport.udp, UserInfo.eLevel.lSystemAdmin),
				NetMessage.ID_PING_REPLY);
			Assert.Equal(1234567890123L, reply.Timestamp);
			Assert.Equal(eUserAccountStatus.sAboutToExpire, reply.UserAccountStatus);
			Assert.True(reply.Authenticated);
			Assert.Equal(UserInfo.eServiceType.sAdvanced, reply.ServiceType);
			Assert.Equal(eVersionUpdateStatus.vNewerRequired, reply.VersionUpdate);
			Assert.Equal(eTransport.udp, reply.MediaTransport);
			Assert.Equal(UserInfo.eLevel.lSystemAdmin, reply.AccountLevel);
			// This reply is only constructed, not round-tripped. It checks that passing false
			// gives Authenticated false, with the zeros cast to the enum arguments.
			Assert.False(new PingReply(P, 0, eUserAccountStatus.sValid, false, 0, 0, 0, 0).Authenticated);
		}

		[Fact]
		public void ErrorRepliesReadBack()
		{
			// A text-only reply, a type-only reply and a reply with both. Each read-back Type and
			// Description must equal what the constructor stored.
			foreach (ErrorResp sent in new[] { new ErrorResp(P, "plain"), new ErrorResp(P, eErrorType.eAuthenticationRequired),
				new ErrorResp(P, eErrorType.eAuthenticationRequired, "sign in first") })
			{
				ErrorResp got = Wire.RoundTrip<ErrorResp>(sent, NetMessage.ID_ERROR_RESP);
				Assert.Equal(sent.Type, got.Type);
				Assert.Equal(sent.Description, got.Description);
			}
		}

		[Fact]
		public void MalformedOrShortSessionMessagesStayInvalid()
		{
			UserInfo user = Wire.User("u1");
			// Each XML-bodied session message is cut to its header plus half its body.
			Wire.RejectsXml<AuthenticationReq>(new AuthenticationReq(B, user));
			Wire.RejectsXml<AuthenticationResp>(new AuthenticationResp(P, eAuthenticationResult.rOk, "x"));
			Wire.RejectsXml<RegistrationReq>(new RegistrationReq(B, user));
			Wire.RejectsXml<RegistrationResp>(new RegistrationResp(P, eUserAccountStatus.sValid));
			Wire.RejectsXml<ErrorResp>(new ErrorResp(P, "x"));
			Wire.RejectsXml<EndOfSessionReport>(new EndOfSessionReport(B));
			// login length byte says 3, the buffer ends after 2 of them
			Wire.Rejects<MobileAuthenticationReq>(new MobileAuthenticationReq(M, "mob", "pw", "1"), 6);
			// The registration request is cut the same way as the sign-in request.
			Wire.Rejects<MobileRegistrationReq>(new MobileRegistrationReq(M, "mob", "pw", "1"), 6);
			// The header plus a prefix of the reply body. The description "descr" must not read as
			// complete.
			Wire.Rejects<MobileAuthenticationResp>(new MobileAuthenticationResp(P, eAuthenticationResult.rOk, "descr"), 7);
			Wire.Rejects<MobileRegistrationResp>(new MobileRegistrationResp(P, eUserAccountStatus.sValid, "descr"), 7);
			// The ping is cut to 11 bytes, so the bytes after the login must not be taken as
			// present.
			Wire.Rejects<Ping>(new Ping(B, "cam1", new Version(1, 0)), 11);
			Wire.Rejects<PingReply>(new PingReply(P, 0, eUserAccountStatus.sValid, true, 0, 0, 0, 0));
			// The first call checks only the null, short and header-only buffers. This one also
			// cuts the body to 12 bytes after the header.
			Wire.Rejects<PingReply>(new PingReply(P, 0, eUserAccountStatus.sValid, true, 0, 0, 0, 0), 3 + 12);
		}
	}
}
