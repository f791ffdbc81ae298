// Stand-in for the presence server (sign-in, billing and the commands it sends to grabbers) and
// for the documents the Grabber downloads from the web (served by DocumentServer). It keeps
// accounts in memory and speaks the project's own FenviVo.Net messages over its comm handlers.
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Xml;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Stubs
{
	/// <summary>
	/// A registration creates an account nobody has paid for: its pings say sExpired until a
	/// test calls SetAccountStatus. A session runs from a successful sign-in on an endpoint until
	/// the EndOfSessionReport from that endpoint. Set the addresses and ports before Start; the
	/// documents are built from them on every request.
	/// </summary>
	public class PresenceStub
	{
		private class Account
		{
			public string Login;
			public string Password;
			public eUserAccountStatus Status = eUserAccountStatus.sExpired;
			public UserInfo.eServiceType ServiceType = UserInfo.eServiceType.sBasic;
			public UserInfo.eLevel Level = UserInfo.eLevel.lClientAdmin;
		}

		public const string IP_DIRECTORY = "ip.xml";
		public const string CLIENT_SETTINGS = "client_settings.xml";
		public const string COUNTRIES = "countries.xml";
		public const string SERVICE_POLICY = "service_policy.xml";

		public int HttpPort = 7080;
		public int PresencePort = 7000;
		public eTransport SignalingTransport = eTransport.udp;
		/// <summary>The Grabber's own UDP port, named in the client settings document.</summary>
		public int SignalingPort = 7001;
		public int MediaBasePort = 5556;
		public eTransport MediaTransport = eTransport.tcp;
		public bool DirectBroadcast = false;
		public string ConnTesterUrl = "http://127.0.0.1:8090/conn_test";
		public int PingFreq = 2000;
		public int ServerAbsenceTimeout = 6000;
		public IPEndPoint Media = new IPEndPoint(IPAddress.Loopback, 7012);
		public IPEndPoint MobileMediaBroadcaster = new IPEndPoint(IPAddress.Loopback, 7010);
		public IPEndPoint MobileMediaClient = new IPEndPoint(IPAddress.Loopback, 7011);

		private Version _latestVersion = new Version(1, 0, 0, 0);
		private bool _newerVersionRequired = false;

		private Hashtable _accounts = new Hashtable();		// lower-case login -> Account
		private Hashtable _sessions = new Hashtable();		// IPEndPoint -> lower-case login
		private Hashtable _grabberStatus = new Hashtable();	// lower-case login -> last GrabberStatusResp
		private ArrayList _activationReports = new ArrayList();
		private object _lock = new object();

		private DocumentServer _documents = null;
		private UdpCommHandler _udp = null;
		private TcpServer _tcp = null;

		#region Start and stop

		public bool Start()
		{
			_documents = new DocumentServer(HttpPort, new DocumentServer.DocumentProvider(GetDocument));
			return _documents.Init() && StartPresence();
		}

		public void Stop()
		{
			StopPresence();
			if(_documents != null) _documents.UnInit();
		}

		/// <summary>
		/// Starts the signalling listener alone (Start does it too); accounts and sessions are kept.
		/// </summary>
		public bool StartPresence()
		{
			if(SignalingTransport == eTransport.tcp)
			{
				_tcp = new TcpServer(PresencePort);
				_tcp.NetEventHandler += new NetEventHandler(OnNetEvent);
				return _tcp.Init();
			}
			_udp = new UdpCommHandler((ushort)PresencePort);
			_udp.NetEventHandler += new NetEventHandler(OnNetEvent);
			return _udp.Init();
		}

		/// <summary>
		/// Stops answering on the signalling channel, as a presence server that went away.
		/// </summary>
		public void StopPresence()
		{
			if(_tcp != null) _tcp.UnInit();
			if(_udp != null) _udp.UnInit();
			_tcp = null;
			_udp = null;
		}

		#endregion

		#region Calls for tests

		/// <summary>
		/// Creates an account as a registration does (unpaid); false when the login is taken.
		/// </summary>
		public bool AddAccount(string login, string password)
		{
			lock(_lock)
			{
				if(login == null || login.Length == 0 || _accounts.ContainsKey(login.ToLower())) return false;
				Account account = new Account();
				account.Login = login.ToLower();
				account.Password = password;
				_accounts[account.Login] = account;
				return true;
			}
		}

		/// <summary>
		/// Billing: sValid marks the account paid; sAboutToExpire, sExpired and sDisabled as named.
		/// </summary>
		public void SetAccountStatus(string login, eUserAccountStatus status)
		{
			lock(_lock)
			{
				((Account)_accounts[login.ToLower()]).Status = status;
			}
		}

		/// <summary>
		/// Publishes a latest version: pings from an older Grabber then report a newer version
		/// available, or required when required is true.
		/// </summary>
		public void SetLatestVersion(Version latest, bool required)
		{
			lock(_lock)
			{
				_latestVersion = latest;
				_newerVersionRequired = required;
			}
		}

		public bool IsSignedIn(string login)
		{
			lock(_lock)
			{
				return FindSession(login) != null;
			}
		}

		/// <summary>
		/// Sends a message (a GrabberStatusReq, GrabberActivationReq, ...) to the endpoint of the
		/// signed-in grabber of that login; false when it is not signed in or the send fails.
		/// </summary>
		public bool SendToGrabber(string login, NetMessage msg)
		{
			IPEndPoint to;
			lock(_lock)
			{
				to = FindSession(login);
			}
			return to != null && SendTo(msg.Serialize(), to);
		}

		/// <summary>
		/// The last GrabberStatusResp sent by that login, null before any.
		/// </summary>
		public GrabberStatusResp GetGrabberStatus(string login)
		{
			lock(_lock)
			{
				return (GrabberStatusResp)_grabberStatus[login.ToLower()];
			}
		}

		/// <summary>
		/// A copy of the GrabberActivationReports received so far, oldest first.
		/// </summary>
		public ArrayList ActivationReports
		{
			get
			{
				lock(_lock)
				{
					return new ArrayList(_activationReports);
				}
			}
		}

		#endregion

		#region Signalling

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			try
			{
				lock(_lock)
				{
					HandleMessage(e.Data, e.RemoteEndPoint);
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine("PresenceStub: " + ex);
			}
		}

		private void HandleMessage(byte[] data, IPEndPoint from)
		{
			ushort id = NetMessage.ExtractID(data);
			if(id != NetMessage.ID_PING)
			{
				Console.WriteLine("PresenceStub: message {0} from {1}", id, from);
			}

			switch(id)
			{
				case NetMessage.ID_PING:
					{
						Ping ping = new Ping(data);
						if(!ping.IsValid) break;
						Account account = FindAccount(ping.Login);
						bool signedIn = account != null && account.Login.Equals(_sessions[from]);
						Reply(from, new PingReply(eOriginatorType.presence_server, ping.Timestamp,
							account != null ? account.Status : eUserAccountStatus.sNotRegistered,
							signedIn,
							account != null ? account.ServiceType : UserInfo.eServiceType.sBasic,
							VersionUpdate(ping.Version),
							MediaTransport,
							account != null ? account.Level : UserInfo.eLevel.lRestricted));
					}
					break;

				case NetMessage.ID_REGISTRATION_REQ:
					{
						RegistrationReq req = new RegistrationReq(data);
						if(!req.IsValid) break;
						string login = req.User.Login;
						string refusal = null;
						if(login == null || login.Length == 0 || req.User.Password == null || req.User.Password.Length == 0)
						{
							refusal = "Login and password are required";
						}
						else if(FindAccount(login) != null)
						{
							refusal = "Login " + login + " is already taken";
						}

						if(refusal != null)
						{
							Reply(from, new RegistrationResp(eOriginatorType.presence_server, eUserAccountStatus.sNotRegistered, refusal));
							break;
						}
						Account account = new Account();
						account.Login = login.ToLower();
						account.Password = req.User.Password;
						account.ServiceType = req.User.ServiceType;
						account.Level = req.User.Level;
						_accounts[account.Login] = account;
						// The registration is accepted; billing is told by the pings that follow.
						Reply(from, new RegistrationResp(eOriginatorType.presence_server, eUserAccountStatus.sValid, ""));
					}
					break;

				case NetMessage.ID_AUTHENTICATION_REQ:
					{
						AuthenticationReq req = new AuthenticationReq(data);
						if(!req.IsValid) break;
						Account account = FindAccount(req.User.Login);
						if(account == null)
						{
							Reply(from, new AuthenticationResp(eOriginatorType.presence_server, eAuthenticationResult.rInvalidLogin, "Unknown login"));
						}
						else if(!account.Password.Equals(req.User.Password))
						{
							Reply(from, new AuthenticationResp(eOriginatorType.presence_server, eAuthenticationResult.rInvalidPassword, "Wrong password"));
						}
						else
						{
							_sessions[from] = account.Login;
							Reply(from, new AuthenticationResp(eOriginatorType.presence_server, eAuthenticationResult.rOk, ""));
						}
					}
					break;

				case NetMessage.ID_END_OF_SESSION_REPORT:
					_sessions.Remove(from);
					break;

				case NetMessage.ID_EXTERNAL_IP_REQ:
					Reply(from, new ExternalIpResp(eOriginatorType.presence_server, from));
					break;

				case NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_REQ:
					{
						GrabberActivationAllowedReq req = new GrabberActivationAllowedReq(data);
						if(!req.IsValid) break;
						Account account = FindAccount((string)_sessions[from]);
						if(account != null && (account.Status == eUserAccountStatus.sValid || account.Status == eUserAccountStatus.sAboutToExpire))
						{
							Reply(from, new GrabberActivationAllowedResp(eOriginatorType.presence_server, req.Guid, req.ActivationType, req.GrabberMode));
						}
						else
						{
							string reason = account == null ? "Not signed in" : (account.Status == eUserAccountStatus.sDisabled ? "Account is disabled" : "Service is expired");
							Reply(from, new GrabberActivationAllowedResp(eOriginatorType.presence_server, req.Guid, req.ActivationType, req.GrabberMode, reason));
						}
					}
					break;

				case NetMessage.ID_GRABBER_STATUS_RESP:
					{
						GrabberStatusResp resp = new GrabberStatusResp(data);
						if(resp.IsValid) _grabberStatus[resp.Sender.ToLower()] = resp;
					}
					break;

				case NetMessage.ID_GRABBER_ACTIVATION_REPORT:
					{
						GrabberActivationReport report = new GrabberActivationReport(data);
						if(report.IsValid) _activationReports.Add(report);
					}
					break;

				case NetMessage.ID_TUNNEL_TRANSPORTER:
					{
						TunnelTransporter tunnel = new TunnelTransporter(data);
						if(tunnel.IsValid) SendTo(tunnel.TransportedMessage, tunnel.DestinationIP);
					}
					break;
			}
		}

		private Account FindAccount(string login)
		{
			return (login == null) ? null : (Account)_accounts[login.ToLower()];
		}

		private IPEndPoint FindSession(string login)
		{
			foreach(DictionaryEntry session in _sessions)
			{
				if(session.Value.Equals(login.ToLower())) return (IPEndPoint)session.Key;
			}
			return null;
		}

		private eVersionUpdateStatus VersionUpdate(Version grabber)
		{
			// A Ping carries only major.minor.
			if(grabber.CompareTo(new Version(_latestVersion.Major, _latestVersion.Minor)) >= 0) return eVersionUpdateStatus.vLatestInstalled;
			return _newerVersionRequired ? eVersionUpdateStatus.vNewerRequired : eVersionUpdateStatus.vNewerAvailable;
		}

		private void Reply(IPEndPoint to, NetMessage msg)
		{
			SendTo(msg.Serialize(), to);
		}

		private bool SendTo(byte[] data, IPEndPoint to)
		{
			CommHandler channel = (_tcp != null) ? _tcp.GetCommHandler(to) : (CommHandler)_udp;
			return channel != null && channel.SendTo(data, to);
		}

		#endregion

		#region Documents

		public string BaseUrl
		{
			get { return "http://127.0.0.1:" + HttpPort; }
		}

		/// <summary>The value for grabber.xml's ip_settings_url (the login is appended).</summary>
		public string IPSettingsUrl
		{
			get { return BaseUrl + "/sys/" + IP_DIRECTORY + "?user="; }
		}

		/// <summary>The value for grabber.xml's client_settings_url (the login is appended).</summary>
		public string ClientSettingsUrl
		{
			get { return BaseUrl + "/sys/" + CLIENT_SETTINGS + "?user="; }
		}

		/// <summary>
		/// The document named by the last part of the path, whatever host and folder the URL
		/// names; null for any other path.
		/// </summary>
		private string GetDocument(string path)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if(name.Equals(IP_DIRECTORY)) return IPDirectory();
			if(name.Equals(CLIENT_SETTINGS)) return ClientSettingsDocument();
			if(name.Equals(COUNTRIES)) return "<country_list><country>United States</country><country>United Kingdom</country><country>Germany</country></country_list>";
			if(name.Equals(SERVICE_POLICY)) return ServicePolicyDocument();
			return null;
		}

		private string IPDirectory()
		{
			StringBuilder xml = new StringBuilder("<server>");
			AppendServer(xml, "presence", new IPEndPoint(IPAddress.Loopback, PresencePort));
			AppendServer(xml, "dedicated", new IPEndPoint(IPAddress.Loopback, PresencePort));
			AppendServer(xml, "media", Media);
			AppendServer(xml, "mobile_media_broadcaster", MobileMediaBroadcaster);
			AppendServer(xml, "mobile_media_client", MobileMediaClient);
			return xml.Append("</server>").ToString();
		}

		private void AppendServer(StringBuilder xml, string role, IPEndPoint ep)
		{
			xml.AppendFormat("<{0}><ip><address>{1}</address><port>{2}</port></ip></{0}>", role, ep.Address, ep.Port);
		}

		private string ClientSettingsDocument()
		{
			string version;
			lock(_lock)
			{
				version = _latestVersion.ToString();
			}

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<settings/>");
			AppendNode(doc, "log_level", ulong.MaxValue.ToString());
			AppendNode(doc, "direct_broadcast", DirectBroadcast.ToString());
			AppendNode(doc, "signaling_transport", ((int)SignalingTransport).ToString());
			AppendNode(doc, "signaling_port", SignalingPort.ToString());
			AppendNode(doc, "ping_freq", PingFreq.ToString());
			AppendNode(doc, "server_absence_timeout", ServerAbsenceTimeout.ToString());
			AppendNode(doc, "media_base_port", MediaBasePort.ToString());
			AppendNode(doc, "support_email", "support@localhost");
			AppendNode(doc, "help_url", BaseUrl + "/help");
			AppendNode(doc, "recharge_url", BaseUrl + "/recharge");
			AppendNode(doc, "cam_control_url", BaseUrl + "/cam_control");
			AppendNode(doc, "latest_grabber", BaseUrl + "/latest_grabber");
			AppendNode(doc, "latest_grabber_version", version);
			AppendNode(doc, "latest_remote_access", BaseUrl + "/latest_remote_access");
			AppendNode(doc, "conn_tester", ConnTesterUrl);
			AppendNode(doc, "conn_timeout_ms", "3000");
			AppendNode(doc, "stream_frame/size/width", "320");
			AppendNode(doc, "stream_frame/size/height", "240");
			AppendNode(doc, "preview_frame/size/width", "160");
			AppendNode(doc, "preview_frame/size/height", "120");
			AppendNode(doc, "preview_frame/update_interval", "5000");
			return doc.OuterXml;
		}

		/// <summary>
		/// Appends an element by a path of names under the root, reusing the elements on the path.
		/// </summary>
		private void AppendNode(XmlDocument doc, string path, string value)
		{
			XmlNode node = doc.DocumentElement;
			foreach(string name in path.Split('/'))
			{
				XmlNode child = node.SelectSingleNode(name);
				node = (child != null) ? child : node.AppendChild(doc.CreateElement(name));
			}
			node.InnerText = value;
		}

		private string ServicePolicyDocument()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<service_list/>");
			new Yield(1, 1, 56, 10, 30, 1.99f).ToXmlNode(doc, doc.DocumentElement, UserInfo.eServiceType.sBasic);
			new Yield(2, 2, 100, 20, 60, 3.99f).ToXmlNode(doc, doc.DocumentElement, UserInfo.eServiceType.sAdvanced);
			new Yield(5, 5, 150, 30, 70, 5.99f).ToXmlNode(doc, doc.DocumentElement, UserInfo.eServiceType.sPremium);
			return doc.OuterXml;
		}

		/// <summary>
		/// Points a Grabber's settings file at this stand-in: sets ip_settings_url and
		/// client_settings_url, keeping the rest of an existing file.
		/// </summary>
		public void WriteGrabberSettings(string file)
		{
			XmlDocument doc = new XmlDocument();
			// Kept as written, so that Save does not indent the empty login into whitespace.
			doc.PreserveWhitespace = true;
			if(System.IO.File.Exists(file))
			{
				doc.Load(file);
			}
			else
			{
				doc.LoadXml("<grab><version>2</version><user_inf><login></login><psw></psw></user_inf><check_for_update>True</check_for_update></grab>");
			}
			AppendNode(doc, "ip_settings_url", IPSettingsUrl);
			AppendNode(doc, "client_settings_url", ClientSettingsUrl);
			doc.Save(file);
		}

		#endregion
	}
}
