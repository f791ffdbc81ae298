/*
 * Checks that the administration, diagnostics, settings, transaction and older messages keep their
 * fields when passed with their NetMessage ID through Wire.RoundTrip, and that broken input is
 * refused. Each test builds a message, round-trips it and compares the fields of the message that
 * comes back. Client, SameClient and SameUsers build and compare ClientInfo and UserInfo values.
 * Many assertions compare object arrays, so several fields are checked by one Equal, and a
 * mismatch in any of them or in its boxed type fails it.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using FenviVo.Common;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	/// <summary>
	/// Users and clients administration, diagnostics reports, presence server settings, transactions
	/// and the older messages.
	/// </summary>
	public class MessagesAdminTests
	{
		/// <summary>
		/// Requests mostly carry A and replies and reports carry P; the transaction requests are
		/// the exception and are built with P.
		/// </summary>
		const eOriginatorType A = eOriginatorType.system_administrator, P = eOriginatorType.presence_server;

		/// <summary>
		/// Builds an authenticated ClientInfo with every optional field set, so that all of them
		/// are compared. The last part of its address is port % 250, so 40001 gives 1 and 40002
		/// gives 2.
		/// </summary>
		static ClientInfo Client(string user, int port)
		{
			ClientInfo c = new ClientInfo(new IPEndPoint(IPAddress.Parse("10.0.0." + port % 250), port), eOriginatorType.mobile,
				new DateTime(2013, 1, 2, 3, 4, 5, 6), user);
			c.Authenticated = true;
			c.Tag = "tag-" + user;
			c.Version = new Version(2, 5);
			c.Country = "NO";
			return c;
		}

		/// <summary>
		/// Compares address, type, user, authentication and tag in one array, LastSeen through
		/// Wire.Ms, and Version only when asked; Country is not compared here.
		/// </summary>
		static void SameClient(ClientInfo a, ClientInfo b, bool version)
		{
			Assert.Equal(new object[] { a.IP, a.Type, a.User, a.Authenticated, a.Tag }, new object[] { b.IP, b.Type, b.User, b.Authenticated, b.Tag });
			Assert.Equal(Wire.Ms(a.LastSeen), Wire.Ms(b.LastSeen));
			if (version)
				Assert.Equal(a.Version, b.Version);
		}

		/// <summary>
		/// Checks that the counts match, then compares the users pairwise with Wire.SameUser, so
		/// the order of the list matters.
		/// </summary>
		static void SameUsers(ArrayList a, ArrayList b)
		{
			Assert.Equal(a.Count, b.Count);
			for (int i = 0; i < a.Count; i++)
				Wire.SameUser((UserInfo)a[i], (UserInfo)b[i]);
		}

		[Fact]
		public void ClientListsAndClientReportsReadBack()
		{
			// A ClientListReq keeps the client type it asks for.
			Assert.Equal(eOriginatorType.mobile, Wire.RoundTrip<ClientListReq>(new ClientListReq(A, eOriginatorType.mobile), NetMessage.ID_CLIENT_LIST_REQ).ClientType);

			ClientInfo c1 = Client("ann", 40001), c2 = Client("bob", 40002);
			// Two clients must come back in the order they were sent.
			ClientListResp list = Wire.RoundTrip<ClientListResp>(new ClientListResp(P, new ArrayList { c1, c2 }), NetMessage.ID_CLIENT_LIST_RESP);
			Assert.Equal(2, list.ClientList.Count);
			SameClient(c1, (ClientInfo)list.ClientList[0], true);
			SameClient(c2, (ClientInfo)list.ClientList[1], true);
			// Country is checked on its own because SameClient leaves it out.
			Assert.Equal("NO", ((ClientInfo)list.ClientList[1]).Country);

			SameClient(c1, Wire.RoundTrip<ClientAddedReport>(new ClientAddedReport(P, c1), NetMessage.ID_CLIENT_ADDED).Client, true);
			SameClient(c1, Wire.RoundTrip<ClientRemovedReport>(new ClientRemovedReport(P, c1), NetMessage.ID_CLIENT_REMOVED).Client, true);
			// The property-changed report is compared without Version.
			SameClient(c1, Wire.RoundTrip<ClientPropertyChangedReport>(new ClientPropertyChangedReport(P, c1), NetMessage.ID_CLIENT_PROPERTY_CHANGED).Client, false);
			// With the tag cleared, a null Tag must come back as null, not as an empty string.
			c1.Tag = null;
			Assert.Null(Wire.RoundTrip<ClientAddedReport>(new ClientAddedReport(P, c1), NetMessage.ID_CLIENT_ADDED).Client.Tag);

			Assert.Equal("ann", Wire.RoundTrip<UserGrabberListReq>(new UserGrabberListReq(A, "ann"), NetMessage.ID_USER_GRABBER_LIST_REQ).User);
			// The grabber list is checked on fewer fields: LastSeen is compared as a whole
			// DateTime, and Authenticated, Tag and Version are left out.
			UserGrabberListResp grabbers = Wire.RoundTrip<UserGrabberListResp>(new UserGrabberListResp(P, new ArrayList { c2 }), NetMessage.ID_USER_GRABBER_LIST_RESP);
			ClientInfo g = (ClientInfo)grabbers.ClientList[0];
			Assert.Equal(new object[] { c2.IP, c2.Type, c2.LastSeen, c2.User }, new object[] { g.IP, g.Type, g.LastSeen, g.User });
		}

		[Fact]
		public void UserListsAndUserReportsCarryWholeUsers()
		{
			UserInfo u1 = Wire.User("ann"), u2 = Wire.User("bob");
			ArrayList users = new ArrayList { u1, u2 };
			Assert.Equal("ann", Wire.RoundTrip<UserListReq>(new UserListReq(A, "ann"), NetMessage.ID_USER_LIST_REQ).User);
			// 20 and 42 are passed as the page Index and Total and must come back in that order.
			UserListResp page = Wire.RoundTrip<UserListResp>(new UserListResp(P, users, 20, 42), NetMessage.ID_USER_LIST_RESP);
			Assert.Equal(new[] { 20, 42 }, new[] { page.Index, page.Total });
			SameUsers(users, page.UserList);
			// The same two users pass through the delete and update requests and responses.
			SameUsers(users, Wire.RoundTrip<DeleteUsersReq>(new DeleteUsersReq(A, users), NetMessage.ID_DELETE_USERS_REQ).UserList);
			SameUsers(users, Wire.RoundTrip<DeleteUsersResp>(new DeleteUsersResp(P, users), NetMessage.ID_DELETE_USERS_RESP).UserList);
			SameUsers(users, Wire.RoundTrip<UpdateUsersReq>(new UpdateUsersReq(A, users), NetMessage.ID_UPDATE_USERS_REQ).UserList);
			SameUsers(users, Wire.RoundTrip<UpdateUsersResp>(new UpdateUsersResp(P, users), NetMessage.ID_UPDATE_USERS_RESP).UserList);

			// The request is built with the user in capitals and must read back in lower case, so
			// the name is lower-cased on its way through.
			Assert.Equal("ann", Wire.RoundTrip<UserInfoReq>(new UserInfoReq(A, "ANN"), NetMessage.ID_USER_INFO_REQ).User);
			Wire.SameUser(u1, Wire.RoundTrip<UserInfoResp>(new UserInfoResp(P, u1), NetMessage.ID_USER_INFO_RESP).User);
			Wire.SameUser(u1, Wire.RoundTrip<UserAddedReport>(new UserAddedReport(P, u1), NetMessage.ID_USER_ADDED).User);
			Wire.SameUser(u1, Wire.RoundTrip<UserRemovedReport>(new UserRemovedReport(P, u1), NetMessage.ID_USER_REMOVED).User);
			Wire.SameUser(u1, Wire.RoundTrip<UserPropertyChangedReport>(new UserPropertyChangedReport(P, u1), NetMessage.ID_USER_PROPERTY_CHANGED).User);
			Wire.SameUser(u1, Wire.RoundTrip<UpdateUserInfoReq>(new UpdateUserInfoReq(A, u1), NetMessage.ID_UPDATE_USER_INFO_REQ).User);
			Wire.SameUser(u1, Wire.RoundTrip<UpdateUserInfoResp>(new UpdateUserInfoResp(P, u1), NetMessage.ID_UPDATE_USER_INFO_RESP).User);
			Wire.SameUser(u1, Wire.RoundTrip<UserStatisticsReq>(new UserStatisticsReq(A, u1), NetMessage.ID_USER_STATISTICS_REQ).User);

			Assert.Equal("ann", Wire.RoundTrip<UserGuestListReq>(new UserGuestListReq(A, "ann"), NetMessage.ID_USER_GUEST_LIST_REQ).User);
			// Guest names come back as plain strings in the same order; the owner string passed in
			// is not checked.
			UserGuestListResp guests = Wire.RoundTrip<UserGuestListResp>(new UserGuestListResp(P, "ann", new ArrayList { "bob", "cid" }),
				NetMessage.ID_USER_GUEST_LIST_RESP);
			Assert.Equal(new object[] { "bob", "cid" }, guests.ClientList.ToArray());

			// The body contains angle brackets, so this checks that markup characters come back
			// unchanged.
			ServerNotification n = new ServerNotification(Notifier.eChannel.Mail, "ops@example.org", "ps@example.org", "disk", "disk <full>");
			ServerNotification got = Wire.RoundTrip<SendNotificationReq>(new SendNotificationReq(A, n), NetMessage.ID_SEND_NOTIFICATION_REQ).Notification;
			Assert.Equal(new object[] { n.Channel, n.To, n.From, n.Subject, n.Body }, new object[] { got.Channel, got.To, got.From, got.Subject, got.Body });
			// Only the round trip itself is exercised; no field of the response is checked.
			Wire.RoundTrip<SendNotificationResp>(new SendNotificationResp(P), NetMessage.ID_SEND_NOTIFICATION_RESP);
		}

		[Fact]
		public void UserStatisticsKeepSessionsAndActivations()
		{
			// Two sessions with distinct IDs and login and logout times carry the activation
			// checks below.
			Statistics.Session s1 = new Statistics.Session(7, new DateTime(2013, 1, 1, 8, 0, 0), new DateTime(2013, 1, 1, 9, 30, 0));
			// The two activations differ in type, mode, bitrate and time, so a swapped or
			// defaulted field would show.
			s1.Activations.Add(new Statistics.Session.Activation(eActivationType.remote, "Office", eMode.on, 256, new DateTime(2013, 1, 1, 8, 5, 0)));
			s1.Activations.Add(new Statistics.Session.Activation(eActivationType.local, "Hall", eMode.off, 0, new DateTime(2013, 1, 1, 9, 0, 0)));
			// The second session has no activations, which checks an empty list inside a non-empty
			// one.
			Statistics.Session s2 = new Statistics.Session(8, new DateTime(2013, 1, 2, 8, 0, 0), new DateTime(2013, 1, 2, 8, 1, 0));
			Statistics got = Wire.RoundTrip<UserStatisticsResp>(new UserStatisticsResp(P, new Statistics("ann", new ArrayList { s1, s2 })),
				NetMessage.ID_USER_STATISTICS_RESP).Statistics;
			Assert.Equal("ann", got.UserLogin);
			Assert.Equal(2, got.Sessions.Count);
			Statistics.Session r1 = (Statistics.Session)got.Sessions[0], r2 = (Statistics.Session)got.Sessions[1];
			// Session IDs come back as ulong, so the expected values carry the UL suffix; a boxed
			// int 7 would not equal a boxed ulong 7.
			Assert.Equal(new object[] { 7UL, s1.Login, s1.Logout, 2, 8UL, 0 }, new object[] { r1.ID, r1.Login, r1.Logout, r1.Activations.Count, r2.ID, r2.Activations.Count });
			for (int i = 0; i < 2; i++)
			{
				// Each activation of the first session is compared field by field, by position.
				Statistics.Session.Activation a = (Statistics.Session.Activation)s1.Activations[i], b = (Statistics.Session.Activation)r1.Activations[i];
				Assert.Equal(new object[] { a.Type, a.Grabber, a.Mode, a.Bitrate, a.DateTime }, new object[] { b.Type, b.Grabber, b.Mode, b.Bitrate, b.DateTime });
			}
		}

		[Fact]
		public void DiagnosticsReportsReadBack()
		{
			ArrayList types = new ArrayList { eDiagnosticsType.tClientAdded, eDiagnosticsType.tUserCountChanged };
			// The diagnostics type list must read back equal and in order, for both register and
			// unregister.
			Assert.Equal(types, Wire.RoundTrip<RegisterDiagnosticsListenerReq>(new RegisterDiagnosticsListenerReq(A, types),
				NetMessage.ID_REGISTER_DIAGNOSTICS_LISTENER_REQ).DiagnosticsTypes);
			Assert.Equal(types, Wire.RoundTrip<UnRegisterDiagnosticsListenerReq>(new UnRegisterDiagnosticsListenerReq(A, types),
				NetMessage.ID_UNREGISTER_DIAGNOSTICS_LISTENER_REQ).DiagnosticsTypes);

			// 3000000000 is above int.MaxValue, so the upload rate must keep its full unsigned
			// value.
			UploadDownloadRateReport rate = Wire.RoundTrip<UploadDownloadRateReport>(new UploadDownloadRateReport(P, 3000000000u, 12345u),
				NetMessage.ID_UPLOAD_DOWNLOAD_RATE_REPORT);
			Assert.Equal(new[] { 3000000000u, 12345u }, new[] { rate.Upload, rate.Download });
			Assert.Equal(17, Wire.RoundTrip<InQueueSizeReport>(new InQueueSizeReport(P, 17), NetMessage.ID_IN_QUEUE_SIZE_REPORT).Size);
			Assert.Equal(18, Wire.RoundTrip<OutQueueSizeReport>(new OutQueueSizeReport(P, 18), NetMessage.ID_OUT_QUEUE_SIZE_REPORT).Size);
			// Active and Total must keep their order, 3 then 10.
			ClientHandlerCountReport ch = Wire.RoundTrip<ClientHandlerCountReport>(new ClientHandlerCountReport(P, 3, 10), NetMessage.ID_CLIENT_HANDLER_COUNT_REPORT);
			Assert.Equal(new[] { 3, 10 }, new[] { ch.Active, ch.Total });
			Assert.Equal(99, Wire.RoundTrip<UserCountReport>(new UserCountReport(P, 99), NetMessage.ID_USER_COUNT_REPORT).Count);

			Wire.RoundTrip<SystemInfoReq>(new SystemInfoReq(A), NetMessage.ID_SYSTEM_INFO_REQ);
			// The system info response is only checked to carry an Info; its values are not
			// compared.
			Assert.NotNull(Wire.RoundTrip<SystemInfoResp>(new SystemInfoResp(P, new SystemInfo(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, new Version(4, 2))),
				NetMessage.ID_SYSTEM_INFO_RESP).Info);
		}

		[Fact]
		public void PresenceServerSettingsTravelBothWays()
		{
			// The settings are saved to a temporary file and the file is deleted at once; the
			// object in memory is what the messages carry.
			string file = Path.Combine(Path.GetTempPath(), "fenvivo-net-tests-ps.xml");
			PresenceServerSettings s = new PresenceServerSettings(file);
			s.DBConnString = "Server=localhost;Database=fv";
			s.PresencePort = 16000;
			s.SmtpHost = "localhost";
			s.SmtpCredentials.Login = "mailer";
			s.SmtpCredentials.Password = "pw";
			s.MinGrabberVersion = new Version(3, 1);
			s.IpUpdateInterval = TimeSpan.FromSeconds(90);
			s.NotificationType = PresenceServerSettings.NOTIFICATION_CAM_ACTIVATED;
			s.InitialServiceType = UserInfo.eServiceType.sPremium;
			s.MediaTransport = eTransport.udp;
			s.Save();
			File.Delete(file);

			Wire.RoundTrip<GetPresenceServerSettingsReq>(new GetPresenceServerSettingsReq(A), NetMessage.ID_GET_PRESENCE_SERVER_SETTINGS_REQ);
			// Restart is sent as true here and as false at the end, so the flag is checked both
			// ways.
			SetPresenceServerSettingsReq set = Wire.RoundTrip<SetPresenceServerSettingsReq>(new SetPresenceServerSettingsReq(A, s, true),
				NetMessage.ID_SET_PRESENCE_SERVER_SETTINGS_REQ);
			Assert.True(set.Restart);
			// The same field checks run on the settings read from the set request and from the get
			// response.
			foreach (PresenceServerSettings got in new[] { set.Settings,
				Wire.RoundTrip<GetPresenceServerSettingsResp>(new GetPresenceServerSettingsResp(P, s), NetMessage.ID_GET_PRESENCE_SERVER_SETTINGS_RESP).Settings })
			{
				// DedicatedPort and FreeServiceDays are never set here, so their default values
				// must also come through unchanged.
				Assert.Equal(new object[] { s.DBConnString, s.PresencePort, s.DedicatedPort, s.SmtpHost, s.SmtpCredentials.Login, s.SmtpCredentials.Password },
					new object[] { got.DBConnString, got.PresencePort, got.DedicatedPort, got.SmtpHost, got.SmtpCredentials.Login, got.SmtpCredentials.Password });
				Assert.Equal(new object[] { s.MinGrabberVersion, s.IpUpdateInterval, s.NotificationType, s.InitialServiceType, s.MediaTransport, s.FreeServiceDays },
					new object[] { got.MinGrabberVersion, got.IpUpdateInterval, got.NotificationType, got.InitialServiceType, got.MediaTransport, got.FreeServiceDays });
			}
			Assert.False(Wire.RoundTrip<SetPresenceServerSettingsReq>(new SetPresenceServerSettingsReq(A, s, false), NetMessage.ID_SET_PRESENCE_SERVER_SETTINGS_REQ).Restart);
		}

		[Fact]
		public void TransactionsReadBack()
		{
			// Period 30 and fee 12.5f must read back exactly; 12.5 is exact in binary floating
			// point, so plain equality holds.
			StartTransactionReq req = Wire.RoundTrip<StartTransactionReq>(new StartTransactionReq(P, "INV-1", "ann", UserInfo.eServiceType.sAdvanced, 30, 12.5f),
				NetMessage.ID_START_TRANSACTION_REQ);
			Assert.Equal(new object[] { "INV-1", "ann", UserInfo.eServiceType.sAdvanced, 30, 12.5f }, new object[] { req.Invoice, req.User, req.Service, req.Period, req.Fee });
			Assert.Equal("INV-1", Wire.RoundTrip<StartTransactionResp>(new StartTransactionResp(P, "INV-1"), NetMessage.ID_START_TRANSACTION_RESP).Invoice);
			Assert.Equal("INV-1", Wire.RoundTrip<CommitTransactionReq>(new CommitTransactionReq(P, "INV-1"), NetMessage.ID_COMMIT_TRANSACTION_REQ).Invoice);
			Assert.Equal("INV-1", Wire.RoundTrip<CommitTransactionResp>(new CommitTransactionResp(P, "INV-1"), NetMessage.ID_COMMIT_TRANSACTION_RESP).Invoice);
		}

		[Fact]
		public void OlderMessagesReadBack()
		{
			// The user, the mode and the originator address of the request are all compared.
			PublicActiveCamListReq req = Wire.RoundTrip<PublicActiveCamListReq>(new PublicActiveCamListReq(A, "ann", eGrabberMode.mobile, Wire.EP),
				NetMessage.ID_PUBLIC_ACTIVE_CAM_LIST_REQ);
			Assert.Equal(new object[] { "ann", eGrabberMode.mobile, Wire.EP }, new object[] { req.User, req.Mode, req.OriginatorIP });

			// the list entries carry no preview: it reads back as null
			GrabberStatus a = Wire.Status("Office", null);
			// The same entry is checked in web mode and then again in mobile mode.
			a.Mode = eGrabberMode.web;
			PublicActiveCamListResp resp = Wire.RoundTrip<PublicActiveCamListResp>(new PublicActiveCamListResp(P, "ps", new ArrayList { a }, "ann"),
				NetMessage.ID_PUBLIC_ACTIVE_CAM_LIST_RESP);
			// Sender and Receiver are the second and the last constructor arguments.
			Assert.Equal(new[] { "ps", "ann" }, new[] { resp.Sender, resp.Receiver });
			Wire.SameXmlStatus(a, (GrabberStatus)resp.GrabberStatus[0]);
			// Owner is expected as owner1, though this test never sets it on the entry.
			Assert.Equal("owner1", ((GrabberStatus)resp.GrabberStatus[0]).Owner);
			a.Mode = eGrabberMode.mobile;
			Wire.SameXmlStatus(a, (GrabberStatus)Wire.RoundTrip<PublicActiveCamListResp>(new PublicActiveCamListResp(P, "ps", new ArrayList { a }, "ann"),
				NetMessage.ID_PUBLIC_ACTIVE_CAM_LIST_RESP).GrabberStatus[0]);

			// The request is built as address, grabber, user and flag, and each must read back
			// into its own property.
			PublishCamReq pub = Wire.RoundTrip<PublishCamReq>(new PublishCamReq(A, Wire.EP, "CAM-1", "ann", true), NetMessage.ID_PUBLISH_CAM_REQ);
			Assert.Equal(new object[] { Wire.EP, "CAM-1", "ann", true }, new object[] { pub.OriginatorIP, pub.Grabber, pub.User, pub.Public });
			Assert.True(Wire.RoundTrip<PublishCamResp>(new PublishCamResp(P, "CAM-1", true), NetMessage.ID_PUBLISH_CAM_RESP).Public);

			ClientInfo c = Client("ann", 40001);
			// In the purge lists, clients keep every SameClient field including Version, and users
			// come back as plain strings.
			SameClient(c, (ClientInfo)Wire.RoundTrip<PurgeClientsReq>(new PurgeClientsReq(A, new ArrayList { c }), NetMessage.ID_PURGE_CLIENTS_REQ).ClientList[0], true);
			Assert.Equal(new object[] { "ann", "bob" }, Wire.RoundTrip<PurgeUsersReq>(new PurgeUsersReq(A, new ArrayList { "ann", "bob" }),
				NetMessage.ID_PURGE_USERS_REQ).UserList.ToArray());
		}

		[Fact]
		public void MalformedOrShortAdminMessagesStayInvalid()
		{
			UserInfo u = Wire.User("ann");
			ClientInfo c = Client("ann", 40001);
			// Each message type below goes through Wire.RejectsXml, one call per type, built from
			// the same kind of values as the round-trip tests above.
			Wire.RejectsXml<ClientListReq>(new ClientListReq(A, eOriginatorType.mobile));
			Wire.RejectsXml<ClientAddedReport>(new ClientAddedReport(P, c));
			Wire.RejectsXml<ClientRemovedReport>(new ClientRemovedReport(P, c));
			Wire.RejectsXml<ClientPropertyChangedReport>(new ClientPropertyChangedReport(P, c));
			Wire.RejectsXml<UserGrabberListReq>(new UserGrabberListReq(A, "ann"));
			Wire.RejectsXml<UserListReq>(new UserListReq(A, "ann"));
			Wire.RejectsXml<UserInfoReq>(new UserInfoReq(A, "ann"));
			Wire.RejectsXml<UserInfoResp>(new UserInfoResp(P, u));
			Wire.RejectsXml<UserGuestListReq>(new UserGuestListReq(A, "ann"));
			Wire.RejectsXml<UserAddedReport>(new UserAddedReport(P, u));
			Wire.RejectsXml<UserRemovedReport>(new UserRemovedReport(P, u));
			Wire.RejectsXml<UserPropertyChangedReport>(new UserPropertyChangedReport(P, u));
			Wire.RejectsXml<UserStatisticsReq>(new UserStatisticsReq(A, u));
			// An empty session list is used, so the refusal does not depend on session contents.
			Wire.RejectsXml<UserStatisticsResp>(new UserStatisticsResp(P, new Statistics("ann", new ArrayList())));
			Wire.RejectsXml<SendNotificationReq>(new SendNotificationReq(A, new ServerNotification(Notifier.eChannel.SMS, "1", "s", "b")));
			Wire.RejectsXml<RegisterDiagnosticsListenerReq>(new RegisterDiagnosticsListenerReq(A, new ArrayList { eDiagnosticsType.tUserAdded }));
			Wire.RejectsXml<UnRegisterDiagnosticsListenerReq>(new UnRegisterDiagnosticsListenerReq(A, new ArrayList { eDiagnosticsType.tUserAdded }));
			Wire.RejectsXml<UploadDownloadRateReport>(new UploadDownloadRateReport(P, 1, 2));
			Wire.RejectsXml<InQueueSizeReport>(new InQueueSizeReport(P, 1));
			Wire.RejectsXml<OutQueueSizeReport>(new OutQueueSizeReport(P, 1));
			Wire.RejectsXml<ClientHandlerCountReport>(new ClientHandlerCountReport(P, 1, 2));
			Wire.RejectsXml<UserCountReport>(new UserCountReport(P, 1));
			// A default SystemInfo is enough because only the refusal is checked.
			Wire.RejectsXml<SystemInfoResp>(new SystemInfoResp(P, new SystemInfo()));
			Wire.RejectsXml<StartTransactionReq>(new StartTransactionReq(P, "i", "u", UserInfo.eServiceType.sBasic, 1, 1));
			Wire.RejectsXml<StartTransactionResp>(new StartTransactionResp(P, "i"));
			Wire.RejectsXml<CommitTransactionReq>(new CommitTransactionReq(P, "i"));
			Wire.RejectsXml<CommitTransactionResp>(new CommitTransactionResp(P, "i"));
			Wire.RejectsXml<PublicActiveCamListReq>(new PublicActiveCamListReq(A, "ann", eGrabberMode.web, Wire.EP));
			Wire.RejectsXml<PublishCamReq>(new PublishCamReq(A, Wire.EP, "CAM-1", "ann", true));
			Wire.RejectsXml<PublishCamResp>(new PublishCamResp(P, "CAM-1", true));
			// list replies: a null, short or header-only buffer
			Wire.Rejects<ClientListResp>(new ClientListResp(P, new ArrayList { c }));
			Wire.Rejects<UserListResp>(new UserListResp(P, new ArrayList { u }));
			Wire.Rejects<DeleteUsersReq>(new DeleteUsersReq(A, new ArrayList { u }));
			Wire.Rejects<UpdateUsersReq>(new UpdateUsersReq(A, new ArrayList { u }));
			Wire.Rejects<UserGrabberListResp>(new UserGrabberListResp(P, new ArrayList { c }));
			Wire.Rejects<UserGuestListResp>(new UserGuestListResp(P, "ann", new ArrayList { "bob" }));
			// An empty cam list is passed, so the refusal check does not rely on list contents.
			Wire.Rejects<PublicActiveCamListResp>(new PublicActiveCamListResp(P, "ps", new ArrayList(), "ann"));
			Wire.Rejects<PurgeClientsReq>(new PurgeClientsReq(A, new ArrayList { c }));
			Wire.Rejects<PurgeUsersReq>(new PurgeUsersReq(A, new ArrayList { "ann" }));
		}
	}
}
