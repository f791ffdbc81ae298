/*
 * Checks that the common jobs read back what they write. Capture files go through the writer and
 * back through the reader, including seeking. User, client and system records go through their XML
 * forms. Settings and directory documents load from a loopback HTTP server or a temp file, and
 * fall back to defaults when the file is missing, partial or invalid. Each test builds the object,
 * writes or serialises it, reads it again and compares field by field.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using FenviVo.Common;
using FenviVo.Tests.Generic;
using Xunit;

namespace FenviVo.Tests.Common
{
	/// <summary>
	/// Checks that the writer and reader of the lsm capture format agree on frames, rate, duration,
	/// creation time and position.
	/// </summary>
	public class CaptureFileTests
	{
		[Fact]
		public void LsmFile_WrittenByWriter_ReadsBackWithCountRateDurationTimeAndSeek()
		{
			string file = GenericJobTests.TempFile("cam 2009-01-01T10.00.00.lsm");
			CaptureFileWriter w = new CaptureFileWriter();
			// The second argument is the frame rate, 25 frames a second, which the reader reports
			// back and uses for the duration.
			Assert.True(w.Start(file, 25));
			for (byte i = 1; i <= 4; i++)
			{
				// Only the given length is stored: i=1 gives 3+1=4 bytes, i=2 gives 3, i=3 gives
				// 4, i=4 gives 3. So frames 1 and 3 keep the trailing 0xEE and frames 2 and 4 lose
				// it.
				Assert.True(w.Write(new byte[] { i, i, i, 0xEE }, 3 + (i % 2)));
			}
			// Taken before Stop so it can be compared with the reader's value, which must lie
			// within 1 ms of it.
			DateTime created = w.CreationTime;
			w.Stop();
			Assert.False(w.IsActive);
			// After Stop the writer refuses further frames.
			Assert.False(w.Write(new byte[1], 1));

			CaptureFileReader r = new CaptureFileReader();
			Assert.True(r.Start(file));
			Assert.Equal(4UL, r.FramesCount);
			Assert.Equal(25, r.FrameRate);
			// 4 frames at 25 a second is 4 × 40 ms = 160 ms.
			Assert.Equal(TimeSpan.FromMilliseconds(160), r.Duration);
			Assert.True(Math.Abs((r.CreationTime - created).TotalMilliseconds) < 1);

			Assert.Equal(new byte[] { 1, 1, 1, 0xEE }, r.ReadNext());
			Assert.Equal(new byte[] { 2, 2, 2 }, r.ReadNext());
			// The position is the 0-based index of the next frame. Setting 3 makes ReadNext return
			// the fourth frame (4,4,4).
			r.CurrentFrame = 3;
			Assert.Equal(3UL, r.CurrentFrame);
			Assert.Equal(new byte[] { 4, 4, 4 }, r.ReadNext());
			// ReadPrev steps back first. After reading index 3 the position is 4, so it returns
			// index 3 again, then index 2 (3,3,3,0xEE), leaving the position at 2.
			Assert.Equal(new byte[] { 4, 4, 4 }, r.ReadPrev());
			Assert.Equal(new byte[] { 3, 3, 3, 0xEE }, r.ReadPrev());
			Assert.Equal(2UL, r.CurrentFrame);
			r.Stop();

			// An existing file is never overwritten, and a missing one cannot be read.
			Assert.False(new CaptureFileWriter().Start(file, 25));
			Assert.False(new CaptureFileReader().Start(file + ".missing"));
			// A reader that was never started returns null rather than throwing.
			Assert.Null(new CaptureFileReader().ReadNext());
		}
	}

	/// <summary>
	/// Checks that records survive being written into an XML parent and parsed back from the
	/// element text.
	/// </summary>
	public class RoundTripTests
	{
		[Fact]
		public void UserInfo_SurvivesItsXmlRoundTrip()
		{
			Guid guid = Guid.NewGuid();
			// The login is given in mixed case; it comes back lower-cased.
			UserInfo u = new UserInfo("Bob@CamHost.example", "psw", UserInfo.eLevel.lSystemAdmin, UserInfo.eAccessType.aPublic,
				UserInfo.eServiceType.sPremium, guid, "3548", new DateTime(2009, 5, 6, 7, 8, 9), TimeSpan.FromDays(30),
				"Bob", "Smith", "bob@mail.example", UserInfo.eGender.gMale, "RO:Romania");
			u.RegistrationDate = new DateTime(2008, 1, 2, 3, 4, 5);
			u.AccountStatus = eUserAccountStatus.sAboutToExpire;
			u.SessionCount = 12;
			u.Online = true;

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<user_lst/>");
			Assert.True(u.ToXmlNode(doc, doc.DocumentElement));
			// ToXmlNode appends one child element to the given parent, and the constructor parses
			// that child's outer XML.
			UserInfo b = new UserInfo(doc.DocumentElement.FirstChild.OuterXml);

			Assert.Equal("bob@camhost.example", b.Login);
			Assert.Equal("psw", b.Password);
			Assert.Equal(UserInfo.eLevel.lSystemAdmin, b.Level);
			Assert.Equal(UserInfo.eAccessType.aPublic, b.AccessType);
			Assert.Equal(UserInfo.eServiceType.sPremium, b.ServiceType);
			Assert.Equal(guid, b.Guid);
			Assert.Equal("3548", b.IMEI);
			Assert.Equal(new DateTime(2009, 5, 6, 7, 8, 9), b.ActivationDate);
			Assert.Equal(new DateTime(2008, 1, 2, 3, 4, 5), b.RegistrationDate);
			Assert.Equal(TimeSpan.FromDays(30), b.ServicePeriod);
			Assert.Equal(eUserAccountStatus.sAboutToExpire, b.AccountStatus);
			// SessionCount is compared as an unsigned long.
			Assert.Equal(12UL, b.SessionCount);
			Assert.Equal("Smith", b.LastName);
			Assert.Equal("Bob", b.FirstName);
			Assert.Equal("bob@mail.example", b.Email);
			Assert.Equal(UserInfo.eGender.gMale, b.Gender);
			Assert.Equal("RO:Romania", b.Country);
			Assert.True(b.Online);

			// Text that is not a user element leaves the defaults.
			Assert.Equal("", new UserInfo("<user_inf><login>x</login>").Login);
		}

		[Fact]
		public void ClientInfo_SurvivesItsXmlRoundTrip()
		{
			// The user name "Alice" comes back as "alice", and the country "RO:Romania" yields
			// CountryLong "Romania", the part after the colon.
			ClientInfo c = new ClientInfo(new IPEndPoint(IPAddress.Parse("10.0.0.9"), 4500), eOriginatorType.broadcaster, new DateTime(2009, 1, 1, 12, 0, 0), "Alice");
			c.Authenticated = true;
			c.Version = new Version(3, 2, 1);
			c.Country = "RO:Romania";
			c.Tag = "t1";
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<client_lst/>");
			Assert.True(c.ToXmlNode(doc, doc.DocumentElement));

			ClientInfo b = new ClientInfo(doc.DocumentElement.FirstChild.OuterXml);
			Assert.Equal(c.IP, b.IP);
			Assert.Equal(eOriginatorType.broadcaster, b.Type);
			Assert.Equal("alice", b.User);
			Assert.True(b.Authenticated);
			Assert.Equal(new Version(3, 2, 1), b.Version);
			Assert.Equal("Romania", b.CountryLong);
			Assert.Equal("t1", b.Tag);
			Assert.Equal(new DateTime(2009, 1, 1, 12, 0, 0), b.LastSeen);
			// The hash of the parsed copy must match the original's.
			Assert.Equal(c.Hash, b.Hash);
		}

		[Fact]
		public void SystemInfo_InAndOutQueueFiguresAreFoundByTheirOwnTags()
		{
			// The first four figures are all different (3, 4, 7, 8), so reading one figure under
			// another's tag would fail an assertion.
			SystemInfo info = new SystemInfo(3, 4, 7, 8, 0, 0, 0, 0, 0, 0, 0, new Version(1, 0));
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<statistics/>");
			Assert.True(info.ToXmlNode(doc, doc.DocumentElement));

			// The XmlNode indexer returns the first child element with that name.
			XmlNode node = doc.DocumentElement[Xml.NODE_SYSTEM_INFO];
			Assert.Equal("3", node[Xml.NODE_IN_QUEUE_SIZE].InnerText);
			Assert.Equal("4", node[Xml.NODE_IN_QUEUE_PROC_RATE].InnerText);
			Assert.Equal("7", node[Xml.NODE_OUT_QUEUE_SIZE].InnerText);
			Assert.Equal("8", node[Xml.NODE_OUT_QUEUE_PROC_RATE].InnerText);
		}
	}

	/// <summary>
	/// Checks loading of the settings, directory and policy documents and their defaults.
	/// </summary>
	public class DocumentTests
	{
		/// <summary>
		/// Fills every setting. signaling_transport 1 is expected to load as eTransport.udp, and
		/// the sizes are nested width and height elements.
		/// </summary>
		private const string CLIENT_SETTINGS =
			"<settings><log_level>9</log_level><direct_broadcast>True</direct_broadcast><signaling_transport>1</signaling_transport>" +
			"<ping_freq>5000</ping_freq><server_absence_timeout>20000</server_absence_timeout><support_email>help@mail.example</support_email>" +
			"<help_url>http://127.0.0.1/help</help_url><recharge_url>http://127.0.0.1/recharge</recharge_url><cam_control_url>http://127.0.0.1/cam</cam_control_url>" +
			"<latest_grabber>http://127.0.0.1/grabber.exe</latest_grabber><latest_grabber_version>3.1.2</latest_grabber_version>" +
			"<latest_remote_access>http://127.0.0.1/ra.exe</latest_remote_access><conn_tester>http://127.0.0.1/tester</conn_tester>" +
			"<conn_timeout_ms>3000</conn_timeout_ms><signaling_port>15001</signaling_port><media_base_port>16000</media_base_port>" +
			"<stream_frame><size><width>320</width><height>240</height></size></stream_frame>" +
			"<preview_frame><size><width>160</width><height>120</height></size><update_interval>60000</update_interval></preview_frame></settings>";

		[Fact]
		public void ClientSettings_LoadsTheDocumentForTheUndecoratedLogin()
		{
			using (LoopbackHttp http = new LoopbackHttp())
			{
				http.Body = CLIENT_SETTINGS;
				// The URL ends in "user=" and the login is appended. The request line shows that
				// only "bob", the part before '@', is sent.
				ClientSettings cs = new ClientSettings(http.Url + "client.xml?user=", "bob@camhost.example");

				Assert.Equal("GET /client.xml?user=bob HTTP/1.1", http.Requests[0]);
				Assert.Equal(9UL, cs.LogLevel);
				Assert.True(cs.DirectBroadcast);
				Assert.Equal(eTransport.udp, cs.SignalingChannel);
				Assert.Equal(5000, cs.PingFreq);
				Assert.Equal(20000, cs.ServerAbsenceTimeout);
				Assert.Equal("help@mail.example", cs.SupportEmail);
				Assert.Equal("http://127.0.0.1/help", cs.HelpUrl);
				Assert.Equal("http://127.0.0.1/recharge", cs.RechargeUrl);
				Assert.Equal("http://127.0.0.1/cam", cs.CamControlUrl);
				Assert.Equal("http://127.0.0.1/grabber.exe", cs.LatestGrabber);
				Assert.Equal(new Version(3, 1, 2), cs.LatestGrabberVersion);
				Assert.Equal("http://127.0.0.1/ra.exe", cs.LatestRemoteAccess);
				Assert.Equal("http://127.0.0.1/tester", cs.ConnTesterUrl);
				Assert.Equal(3000, cs.ConnTimeout);
				Assert.Equal(15001, cs.SignalingPort);
				Assert.Equal(16000, cs.MediaBasePort);
				Assert.Equal(new System.Drawing.Size(320, 240), cs.StreamFrameSize);
				Assert.Equal(new System.Drawing.Size(160, 120), cs.PreviewFrameSize);
				Assert.Equal(60000, cs.PreviewUpdateInterval);
			}
		}

		[Fact]
		public void ClientSettings_KeepsDefaults_WhenTheDocumentIsMissingOrPartial()
		{
			string file = GenericJobTests.TempFile("client.xml");
			// Missing file: numbers stay 0 and the version stays null.
			ClientSettings missing = new ClientSettings(file, "");
			Assert.Equal(0, missing.PingFreq);
			Assert.Null(missing.LatestGrabberVersion);

			// An unparsable ping_freq stays 0, yet media_base_port is still read. One bad element
			// does not stop the others.
			File.WriteAllText(file, "<settings><ping_freq>x</ping_freq><media_base_port>16000</media_base_port></settings>");
			ClientSettings partial = new ClientSettings(file, "");
			Assert.Equal(0, partial.PingFreq);
			Assert.Equal(16000, partial.MediaBasePort);
			Assert.Null(partial.LatestGrabberVersion);
			Assert.Equal(0UL, partial.LogLevel);
		}

		[Fact]
		public void ServerIPDirectory_EachRoleReadsItsOwnNode()
		{
			string roles = "";
			// Each role gets its own port, 15000 + i, so reading the wrong node gives the wrong
			// port.
			string[] names = { "presence", "dedicated", "media", "mobile_media_broadcaster", "mobile_media_client" };
			for (int i = 0; i < names.Length; i++)
			{
				roles += string.Format("<{0}><ip><address>127.0.0.1</address><port>{1}</port></ip></{0}>", names[i], 15000 + i);
			}
			using (LoopbackHttp http = new LoopbackHttp())
			{
				http.Body = "<server>" + roles + "</server>";
				string url = http.Url + "ip.xml?user=";

				PresenceServer presence = new PresenceServer(url, "bob@camhost.example");
				Assert.Equal("GET /ip.xml?user=bob HTTP/1.1", http.Requests[0]);
				// The endpoint from the document is expected as the last entry of the presence
				// server's IP array.
				Assert.Equal(new IPEndPoint(IPAddress.Loopback, 15000), presence.IP[presence.IP.Length - 1]);
				Assert.Equal(15001, new DedicatedServer(url, "bob").IP[0].Port);
				Assert.Equal(15002, new MediaServer(url, "bob").IP[0].Port);
				Assert.Equal(15003, new MobileMediaServerBroadcasterSide(url, "bob").IP[0].Port);
				Assert.Equal(15004, new MobileMediaServerClientSide(url, "bob").IP[0].Port);
			}
			// A directory file that does not exist leaves IP null.
			Assert.Null(new MediaServer(GenericJobTests.TempFile("none.xml"), "").IP);
		}

		[Fact]
		public void ServicePolicy_ReadsItsDocument_AndFallsBackToDefaults()
		{
			string file = GenericJobTests.TempFile("service_policy.xml");
			// service_type 0 is read as sBasic and 2 as sPremium. Premium has no framerate
			// element, so its 10 is a default.
			File.WriteAllText(file, "<service_list>" +
				"<yield service_type=\"0\"><max_bitrate>64</max_bitrate></yield>" +
				"<yield service_type=\"1\"><max_bitrate>128</max_bitrate></yield>" +
				"<yield service_type=\"2\"><max_bitrate>512</max_bitrate><simult_broad>9</simult_broad></yield></service_list>");
			ServicePolicy p = new ServicePolicy(file);
			Assert.Equal(64, p.GetYield(UserInfo.eServiceType.sBasic).MaximumBitrate);
			Assert.Equal(512, p.GetYield(UserInfo.eServiceType.sPremium).MaximumBitrate);
			Assert.Equal(9, p.GetYield(UserInfo.eServiceType.sPremium).SimultaneousBroadcast);
			Assert.Equal(10, p.GetYield(UserInfo.eServiceType.sPremium).MaximumFramerate);

			// A missing file gives three default plans: premium at 150 and advanced at 100.
			ServicePolicy d = new ServicePolicy(file + ".missing");
			Assert.Equal(3, d.ServiceTypes.Count);
			Assert.Equal(150, d.GetYield(UserInfo.eServiceType.sPremium).MaximumBitrate);
			Assert.Equal(100, d.GetYield(UserInfo.eServiceType.sAdvanced).MaximumBitrate);

			// Two plans of one type drop the whole document.
			File.WriteAllText(file, "<service_list><yield><max_bitrate>1</max_bitrate></yield><yield/></service_list>");
			// Basic gets 56, a default, not the 1 written in the document.
			Assert.Equal(56, new ServicePolicy(file).GetYield(UserInfo.eServiceType.sBasic).MaximumBitrate);
		}

		[Fact]
		public void PresenceServerSettings_SaveAndLoad()
		{
			string file = GenericJobTests.TempFile("presence_server.xml");
			// Load succeeds on a missing file and creates it.
			PresenceServerSettings s = new PresenceServerSettings(file);
			Assert.True(s.Load());
			Assert.True(File.Exists(file));

			s.SmtpHost = "127.0.0.1";
			s.SmsGateway = "http://127.0.0.1/sms?to={0}&text={1}";
			s.SmtpCredentials.Login = "mailer";
			Assert.True(s.Save());

			PresenceServerSettings b = new PresenceServerSettings(file);
			Assert.True(b.Load());
			Assert.Equal("127.0.0.1", b.SmtpHost);
			Assert.Equal("http://127.0.0.1/sms?to={0}&text={1}", b.SmsGateway);
			Assert.Equal("mailer", b.SmtpCredentials.Login);
			Assert.Equal(s.PresencePort, b.PresencePort);
			// Fields never set keep their defaults after the save and load: 7 free days, all
			// notifications, 10 minutes, version 3.0.
			Assert.Equal(7, b.FreeServiceDays);
			Assert.Equal(PresenceServerSettings.NOTIFICATION_ALL, b.NotificationType);
			Assert.Equal(TimeSpan.FromMinutes(10), b.IpUpdateInterval);
			Assert.Equal(new Version(3, 0), b.MinRecordEnabledGrabberVersion);

			// Without the credentials element the load fails.
			Assert.False(new PresenceServerSettings(file).LoadFromXml("<presence_server><smtp/></presence_server>"));
		}

		[Fact]
		public void ReporterSettings_SaveAndLoad()
		{
			// Same save-and-load cycle as the presence settings, with recipients and an SMTP
			// password.
			string file = GenericJobTests.TempFile("reporter.xml");
			ReporterSettings s = new ReporterSettings(file);
			Assert.True(s.Load());
			s.SmtpHost = "127.0.0.1";
			s.Recipients = "ops@mail.example";
			s.SmtpCredentials.Password = "pw";
			Assert.True(s.Save());

			ReporterSettings b = new ReporterSettings(file);
			Assert.True(b.Load());
			Assert.Equal("127.0.0.1", b.SmtpHost);
			Assert.Equal("ops@mail.example", b.Recipients);
			Assert.Equal("pw", b.SmtpCredentials.Password);

			File.WriteAllText(file, "<reporter><smtp><host>h</host></smtp></reporter>");
			// A reporter document with only an SMTP host fails to load.
			Assert.False(new ReporterSettings(file).Load());
		}
	}
}
