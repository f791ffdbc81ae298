/*
 * Helpers shared by the message tests. RoundTrip serializes a message, checks the raw header,
 * parses it back through the type's byte[] constructor via Read, and then checks IsValid, ID and
 * originator. Rejects and RejectsXml feed null, too-short, header-only and truncated buffers to
 * the same constructor and expect IsValid false rather than an exception. User, Status and the
 * Same* helpers build well-filled sample objects and compare exactly the fields each wire form
 * carries.
 */
using System;
using System.Net;
using System.Reflection;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	/// <summary>
	/// Round trip through the wire form: Serialize, then the byte[] constructor, as a receiver does.
	/// </summary>
	internal static class Wire
	{
		/// <summary>
		/// A fixed loopback endpoint used as the originator IP across the tests.
		/// </summary>
		internal static readonly IPEndPoint EP = new IPEndPoint(IPAddress.Loopback, 40123);
		internal static readonly Guid G = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

		internal static T Read<T>(byte[] raw) where T : NetMessage
		{
			try
			{
				// Reflection finds the public constructor taking byte[], which is the path a
				// receiver uses, so the generic helpers can parse any message type.
				return (T)typeof(T).GetConstructor(new[] { typeof(byte[]) }).Invoke(new object[] { raw });
			}
			catch (TargetInvocationException e)
			{
				// Unwrapping shows the constructor's own exception in a test failure instead of
				// the reflection wrapper.
				throw e.InnerException;
			}
		}

		/// <summary>Checks the header (id and originator) and IsValid of the message read back.</summary>
		internal static T RoundTrip<T>(NetMessage sent, ushort id) where T : NetMessage
		{
			// The header is checked from the raw bytes first, with ExtractID and
			// ExtractClientType, before any object is parsed from them.
			byte[] raw = sent.Serialize();
			Assert.Equal(id, NetMessage.ExtractID(raw));
			Assert.Equal(sent.OriginatorType, NetMessage.ExtractClientType(raw));
			T got = Read<T>(raw);
			Assert.True(got.IsValid, typeof(T).Name + " read back invalid");
			Assert.Equal(id, got.ID);
			Assert.Equal(sent.OriginatorType, got.OriginatorType);
			return got;
		}

		/// <summary>
		/// A null, empty or header-only buffer, and the message cut to <paramref name="keep"/>
		/// bytes (when given), leave IsValid false.
		/// </summary>
		internal static void Rejects<T>(NetMessage sent, int keep = -1) where T : NetMessage
		{
			byte[] raw = sent.Serialize();
			// A null buffer must give an invalid message, not a throw. Read rethrows the
			// constructor's exception, so a throw would fail the test.
			Assert.False(Read<T>(null).IsValid, typeof(T).Name + " null");
			// Two bytes are fewer than the 3-byte header.
			Assert.False(Read<T>(new byte[2]).IsValid, typeof(T).Name + " short");
			Assert.False(Read<T>(Cut(raw, 3)).IsValid, typeof(T).Name + " header only");
			// With the default of -1, or any value of zero or less, no truncated-body case is run.
			if (keep > 0)
				Assert.False(Read<T>(Cut(raw, keep)).IsValid, typeof(T).Name + " cut to " + keep);
		}

		/// <summary>For XML bodies: header plus half of the body, which is no longer well formed.</summary>
		internal static void RejectsXml<T>(NetMessage sent) where T : NetMessage
		{
			// Example: a 103-byte message has a 100-byte body, so keep is 3 + 50 = 53. For 104
			// bytes, integer division gives 3 + 50 as well.
			Rejects<T>(sent, 3 + (sent.Serialize().Length - 3) / 2);
		}

		/// <summary>
		/// length must not exceed raw.Length, or Array.Copy throws.
		/// </summary>
		internal static byte[] Cut(byte[] raw, int length)
		{
			byte[] b = new byte[length];
			Array.Copy(raw, b, length);
			return b;
		}

		internal static long Ms(DateTime dt)
		{
			// Dates are compared through this conversion rather than by raw ticks.
			return Util.DateTimeToUnixMilliseconds(dt);
		}

		internal static UserInfo User(string login)
		{
			// The password contains & and <, so the XML forms must escape them and restore them on
			// reading.
			UserInfo u = new UserInfo(login, "pw&<" + login, UserInfo.eLevel.lSystemAdmin, UserInfo.eAccessType.aPublic,
				UserInfo.eServiceType.sPremium, Guid.NewGuid(), "35-209900-176148-1", new DateTime(2011, 5, 6, 7, 8, 9),
				TimeSpan.FromDays(30), "Ann", "Lee", login + "@example.org", UserInfo.eGender.gFemale, "NO");
			// These four fields are set after construction so that SameUser covers them with
			// non-default values too.
			u.AccountStatus = eUserAccountStatus.sAboutToExpire;
			u.Online = true;
			u.SessionCount = 7;
			u.RegistrationDate = new DateTime(2010, 1, 2, 3, 4, 5);
			return u;
		}

		/// <summary>Every field that UserInfo.ToXmlNode writes.</summary>
		internal static void SameUser(UserInfo a, UserInfo b)
		{
			Assert.NotNull(b);
			Assert.Equal(a.Login, b.Login);
			Assert.Equal(a.Password, b.Password);
			Assert.Equal(a.Level, b.Level);
			Assert.Equal(a.AccessType, b.AccessType);
			Assert.Equal(a.ServiceType, b.ServiceType);
			Assert.Equal(a.SessionCount, b.SessionCount);
			Assert.Equal(a.Guid, b.Guid);
			Assert.Equal(a.IMEI, b.IMEI);
			Assert.Equal(Ms(a.RegistrationDate), Ms(b.RegistrationDate));
			Assert.Equal(Ms(a.ActivationDate), Ms(b.ActivationDate));
			Assert.Equal(a.ServicePeriod, b.ServicePeriod);
			Assert.Equal(a.AccountStatus, b.AccountStatus);
			Assert.Equal(a.FirstName, b.FirstName);
			Assert.Equal(a.LastName, b.LastName);
			Assert.Equal(a.Gender, b.Gender);
			Assert.Equal(a.Email, b.Email);
			Assert.Equal(a.Country, b.Country);
			Assert.Equal(a.Online, b.Online);
		}
		internal static GrabberStatus Status(string alias, System.Drawing.Image preview)
		{
			// Fields derived from the alias, such as the grabber URL and the publishing point,
			// make two statuses built with different aliases differ. Each status gets a new Guid.
			GrabberStatus gs = new GrabberStatus("owner1", new IPEndPoint(IPAddress.Parse("10.1.2.3"), 50001), "host1", alias, "cam://" + alias,
				eTransport.udp, "pp/" + alias, "on.cmd", "off.cmd", false, eGrabberState.running, eGrabberMode.mobile, Guid.NewGuid(), true, true,
				"no error", preview);
			// EncoderProfile and LastUpdateTime are not constructor arguments. They are set here
			// because SameBinaryStatus compares them.
			gs.EncoderProfile = "3";
			gs.LastUpdateTime = new DateTime(2012, 3, 4, 5, 6, 7);
			return gs;
		}

		/// <summary>The fields GrabberStatus.Serialize writes (binary form).</summary>
		internal static void SameBinaryStatus(GrabberStatus a, GrabberStatus b)
		{
			Assert.Equal(a.IP, b.IP);
			Assert.Equal(a.Guid, b.Guid);
			Assert.Equal(Ms(a.LastUpdateTime), Ms(b.LastUpdateTime));
			Assert.Equal(a.EncoderProfile, b.EncoderProfile);
			Assert.Equal(new object[] { a.State, a.Mode, a.Capture, a.Public, a.Transport }, new object[] { b.State, b.Mode, b.Capture, b.Public, b.Transport });
			Assert.Equal(new[] { a.Owner, a.Alias, a.PublishingPoint }, new[] { b.Owner, b.Alias, b.PublishingPoint });
		}

		/// <summary>The fields an XML grab_stat entry carries and its readers read back.</summary>
		internal static void SameXmlStatus(GrabberStatus a, GrabberStatus b)
		{
			Assert.Equal(a.IP, b.IP);
			Assert.Equal(a.Guid, b.Guid);
			// Unlike the binary form, AlwaysOn, Host, Grabber, the on and off commands and the
			// error text are compared here, while Owner, EncoderProfile and LastUpdateTime are
			// not.
			Assert.Equal(new object[] { a.State, a.Mode, a.Capture, a.Public, a.Transport, a.AlwaysOn },
				new object[] { b.State, b.Mode, b.Capture, b.Public, b.Transport, b.AlwaysOn });
			Assert.Equal(new[] { a.Host, a.Alias, a.Grabber, a.PublishingPoint, a.On, a.Off, a.ErrorDescription },
				new[] { b.Host, b.Alias, b.Grabber, b.PublishingPoint, b.On, b.Off, b.ErrorDescription });
		}
	}
}
