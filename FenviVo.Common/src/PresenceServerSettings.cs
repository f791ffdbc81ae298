/*
 * Holds the presence server's settings in memory and persists them as an XML file whose root is
 * presence_server. Load reads the file through FromXmlNode, or, if the file is absent, writes the
 * current values out through Init and Save; LoadFromXml parses a supplied string the same way.
 * Save builds a fresh document, fills it with ToXmlNode and writes it as UTF-8, clearing the
 * modified flag only on success. Every property setter and Reinit raise that flag, and the
 * finalizer saves while it is still raised. Element names written by ToXmlNode must match the
 * paths FromXmlNode reads.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class PresenceServerSettings
	{
		/// <summary>
		/// Target of Load and Save; the constructor replaces null or empty with
		/// presence_server.xml.
		/// </summary>
		private string				_fileName								= "";
		/// <summary>
		/// Set by every setter and by Reinit, cleared only by a successful Save; the finalizer
		/// saves while it is true. Changes made through the SmtpCredentials object do not set it.
		/// </summary>
		private bool				_isModified								= false;
		private string				_dbConnString							= "";
		private ushort				_presencePort							= 15000;
		private ushort				_dedicatedPort							= 15001;
		private int					_maxDedicatedConnections				= 1024;
		private int					_clientHandlerPoolSize					= 10;
		private int					_adminClientInactivityTimeout			= 60000;
		private int					_grabberClientInactivityTimeout					= 7000;
		private int					_webClientInactivityTimeout				= 2000;
		/// <summary>
		/// Only Major and Minor are written and read back for each of these versions, so any Build
		/// or Revision part is lost after a save and load.
		/// </summary>
		private Version				_minGrabberVersion						= new Version(1, 0);
		private Version				_minMobileClientVersion					= new Version(1, 0);
		/// <summary>
		/// Persisted under min_remote_access_version, a name that does not match this field.
		/// </summary>
		private Version				_minRecordEnabledGrabberVersion			= new Version(3, 0);
		private string				_ipUpdateUrl								= "";
		/// <summary>
		/// Persisted in whole seconds under ip_update/interval; these 10 minutes equal the 600
		/// seconds FromXmlNode uses when that element is missing.
		/// </summary>
		private TimeSpan			_ipUpdateInterval						= TimeSpan.FromMinutes(10);
		/// <summary>
		/// Starts at 7, but FromXmlNode uses 999 when free_service_days is absent from the file.
		/// </summary>
		private int					_freeServiceDays						= 7;
		/// <summary>
		/// This and the transport below are persisted as the enum's byte value; a missing element
		/// reads back as 0 cast to the enum.
		/// </summary>
		private UserInfo.eServiceType _initialServiceType					= UserInfo.eServiceType.sBasic;
		private eTransport			_mediaTransport							= eTransport.tcp;

		// ---------- Section: notification ----------
		// SMS
		private string				_smsRecipients		= "0500000000";
		// EMAIL
		private string				_mailRecipients		= "alerts@mail.example";
		private string				_smtpHost			= "smtp.012.net.il";
		/// <summary>
		/// Replaced, not mutated, by FromXmlNode and Reinit; during ToXmlNode it writes its own
		/// element inside smtp.
		/// </summary>
		private Credentials			_smtpCredentials	= new Credentials();
		// General (SMS/Email)
		private string				_smsGateway			= "";
		// XMPP
		private string				_xmppGateway		= "";
		// Notification type
		public const ulong			NOTIFICATION_NONE						= 0;
		/// <summary>
		/// Each value is a distinct single bit so they combine with bitwise OR; for example
		/// SERVER_STARTED | CRITICAL_ERROR is 1 | 8 = 9, and (type &amp; 8) != 0 tests for critical
		/// errors.
		/// </summary>
		public const ulong			NOTIFICATION_SERVER_STARTED				= 1;
		public const ulong			NOTIFICATION_SERVER_STOPPED				= 2;
		public const ulong			NOTIFICATION_USER_ACCOUNT_CREATED		= 4;
		public const ulong			NOTIFICATION_CRITICAL_ERROR				= 8;
		public const ulong			NOTIFICATION_CLIENT_AUTHENTICATED		= 16;
		public const ulong			NOTIFICATION_CAM_ACTIVATED				= 32;
		public const ulong			NOTIFICATION_WELCOME_MSG_COPY			= 64;
		public const ulong			NOTIFICATION_TRANSACTION_COMMITTED		= 128;
		public const ulong			NOTIFICATION_CAM_PUBLISHED				= 256;
		/// <summary>
		/// ulong.MaxValue sets every bit, so it matches each flag above.
		/// </summary>
		public const ulong			NOTIFICATION_ALL						= ulong.MaxValue;

        /// <summary>
        /// Starts as every notification, yet a loaded file with no notification/type element yields
        /// NOTIFICATION_NONE, because FromXmlNode falls back to 0.
        /// </summary>
        private ulong _notificationType = NOTIFICATION_ALL;

		public PresenceServerSettings(string file)
		{
			// Only the path is stored; nothing is read until Load or LoadFromXml.
			_fileName = (file == null || file.Equals(""))? "presence_server.xml" : file;
		}

		/// <summary>
		/// Runs on the finalizer thread whenever the object is collected, writing unsaved changes
		/// to _fileName; Save catches and logs its own exceptions.
		/// </summary>
		~PresenceServerSettings()
		{
			if(_isModified)
			{
				Save();
			}
		} 

		/// <summary>
		/// The string must have presence_server as its root, since FromXmlNode reads absolute
		/// paths; the file name and modified flag are left as they are.
		/// </summary>
		public bool LoadFromXml(string xml)
		{
			return FromXmlNode(xml);
		} 

		/// <summary>
		/// Copies every setting except the file name from another instance and marks this one
		/// modified. The class declares no Equals, so the object default applies: passing this same
		/// instance, or null, changes nothing and returns false.
		/// </summary>
		public bool Reinit(PresenceServerSettings settings)
		{
			if(settings != null && !Equals(settings))
			{
				_dbConnString						= settings.DBConnString;
				_presencePort						= settings.PresencePort;
				_dedicatedPort						= settings.DedicatedPort;
				_maxDedicatedConnections			= settings.MaxDedicatedConnections;
				_clientHandlerPoolSize				= settings.ClientHandlerPoolSize;
				_adminClientInactivityTimeout		= settings.AdminClientInactivityTimeout;
				_grabberClientInactivityTimeout			= settings.GrabberClientInactivityTimeout;
				_webClientInactivityTimeout			= settings.WebClientInactivityTimeout;
				_minGrabberVersion						= settings.MinGrabberVersion;
				_minRecordEnabledGrabberVersion		= settings.MinRecordEnabledGrabberVersion;
				_minMobileClientVersion				= settings.MinMobileClientVersion;
				_mailRecipients						= settings.MailRecipients;
				_smtpHost							= settings.SmtpHost;
				// Builds a new Credentials from the login and password, so later edits to the
				// source's credentials object do not reach this one.
				_smtpCredentials					= new Credentials(settings.SmtpCredentials.Login, settings.SmtpCredentials.Password);
				_smsRecipients						= settings.SmsRecipients;
				_smsGateway							= settings.SmsGateway;
				_xmppGateway						= settings.XmppGateway;
				_notificationType					= settings.NotificationType;
				_ipUpdateUrl						= settings.IpUpdateUrl;
				_ipUpdateInterval					= settings.IpUpdateInterval;
				_freeServiceDays					= settings.FreeServiceDays;
				_initialServiceType					= settings.InitialServiceType;
				_mediaTransport						= settings.MediaTransport;
				// Raised so the finalizer or the next Save writes the copied values.
				_isModified							= true;
				
				return true;
			}

			return false;
		} 

		public bool Load()
		{
			bool succeed = false;

			XmlDocument doc = new XmlDocument();

			// A missing file is created from the current in-memory values, and the result then
			// reflects only whether that write succeeded.
			if(!File.Exists(_fileName))
			{
				succeed = Init();
			}
			else
			{
				try{
					XmlTextReader reader = new XmlTextReader(_fileName);
					try { doc.Load(reader); } finally { reader.Close(); }

					// The loaded document is turned back into text and reparsed by FromXmlNode,
					// the same path LoadFromXml takes.
					succeed = FromXmlNode(doc.InnerXml);
				}
				catch(Exception e)
				{
					// Reached when the file cannot be opened or is not well-formed XML; no field
					// has been changed at that point, since FromXmlNode catches its own errors.
					Logger.WriteLog(e.Message, Logger.LOG_ERROR);
					Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				}
			}

			return succeed;
		} 

		public bool Save()
		{
			bool succeed = false;

			try
			{
				XmlDocument doc = new XmlDocument();
				// A fresh root each time, so the file reflects only current values and never
				// merges with an older file.
				doc.LoadXml("<presence_server></presence_server>");
				succeed = ToXmlNode(doc, doc.DocumentElement);

				if(succeed)
				{
					XmlTextWriter writer = new XmlTextWriter(_fileName, System.Text.Encoding.UTF8);
					doc.Save(writer);
					writer.Close();
					// Cleared only after the writer closes without error, so after a failed write
					// the finalizer tries again.
					_isModified = false;
				}
				else
				{
					succeed = false;
				}
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return succeed;
		} 

		private bool FromXmlNode(string xml)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// Fields are assigned one by one as they are read; if a later step throws, earlier
				// fields keep their new values, the rest keep their old ones, and false is
				// returned.
				xmlDoc.LoadXml(xml);
				
				// Each call passes the value used when its element is missing; calls without one,
				// such as mail_recipients, take whatever Util returns for a missing element.
				_dbConnString               = Util.GetXmlNodeData(xmlDoc, "/presence_server/db_conn_string", "");
				_presencePort					= Util.GetXmlNodeData(xmlDoc, "/presence_server/presence_port", (ushort)15000);
				_dedicatedPort					= Util.GetXmlNodeData(xmlDoc, "/presence_server/dedicated_port", (ushort)15001);
				_maxDedicatedConnections		= Util.GetXmlNodeData(xmlDoc, "/presence_server/max_dedicated_connections", 1024);
				_clientHandlerPoolSize			= Util.GetXmlNodeData(xmlDoc, "/presence_server/client_handler_pool_size", 10);
				_adminClientInactivityTimeout	= Util.GetXmlNodeData(xmlDoc, "/presence_server/admin_client_inactivity_timeout", 60000);
				// The grabber client timeout is stored under the element
				// "grabber_client_inactivity_timeout". Keep this name so existing files still
				// load.
				_grabberClientInactivityTimeout		= Util.GetXmlNodeData(xmlDoc, "/presence_server/grabber_client_inactivity_timeout", 7000);
				_webClientInactivityTimeout		= Util.GetXmlNodeData(xmlDoc, "/presence_server/web_client_inactivity_timeout", 2000);
				_mailRecipients					= Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/mail_recipients");
				_smtpHost						= Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/smtp/host", "");

				// The whole credentials element is handed as XML text to the Credentials
				// constructor to parse.
				_smtpCredentials = new Credentials(Util.GetXmlNode(xmlDoc, "/presence_server/notification/smtp/credentials").OuterXml);

				// SMS recipients are stored under notification/destination.
				_smsRecipients					= Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/destination");
				_smsGateway						= Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/sms_gateway");
				_xmppGateway					= Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/xmpp_gateway");
				// A missing type element gives 0, which equals NOTIFICATION_NONE.
				_notificationType				= Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/type", (ulong)0);
				_minGrabberVersion				= new Version(Util.GetXmlNodeData(xmlDoc, "/presence_server/min_grabber_version/major", 1), Util.GetXmlNodeData(xmlDoc, "/presence_server/min_grabber_version/minor", 0));
				// The record-enabled minimum falls back to 3.0, matching the field initializer.
				_minRecordEnabledGrabberVersion	= new Version(Util.GetXmlNodeData(xmlDoc, "/presence_server/min_remote_access_version/major", 3), Util.GetXmlNodeData(xmlDoc, "/presence_server/min_remote_access_version/minor", 0));
				_minMobileClientVersion			= new Version(Util.GetXmlNodeData(xmlDoc, "/presence_server/min_mobile_client_version/major", 1), Util.GetXmlNodeData(xmlDoc, "/presence_server/min_mobile_client_version/minor", 0));
				_ipUpdateUrl					= Util.GetXmlNodeData(xmlDoc, "/presence_server/ip_update/url", "");
				// The file holds seconds: 600 becomes a 10 minute TimeSpan.
				_ipUpdateInterval				= TimeSpan.FromSeconds(Util.GetXmlNodeData(xmlDoc, "/presence_server/ip_update/interval", 600));
				_freeServiceDays				= Util.GetXmlNodeData(xmlDoc, "/presence_server/free_service_days", 999);
				// The byte is cast straight to the enum, so the number in the file is the enum's
				// underlying value.
				_initialServiceType				= (UserInfo.eServiceType)Util.GetXmlNodeData(xmlDoc, "/presence_server/service_type", (byte)0);
				_mediaTransport					= (eTransport)Util.GetXmlNodeData(xmlDoc, "/presence_server/media_transport", (byte)0);
				return true;
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
			return false;
		}

		/// <summary>
		/// Appends elements under parent rather than replacing its children, so callers can nest
		/// these settings inside a larger document; Save passes the document root.
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			bool succeed = false;

			try
			{
				XmlNode node;

				node = doc.CreateElement("db_conn_string");
				node.InnerText = _dbConnString;
				parent.AppendChild(node);

				node = doc.CreateElement("presence_port");
				node.InnerText = _presencePort.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("dedicated_port");
				node.InnerText = _dedicatedPort.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("max_dedicated_connections");
				node.InnerText = _maxDedicatedConnections.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("client_handler_pool_size");
				node.InnerText = _clientHandlerPoolSize.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("admin_client_inactivity_timeout");
				node.InnerText = _adminClientInactivityTimeout.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("grabber_client_inactivity_timeout");
				node.InnerText = _grabberClientInactivityTimeout.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("web_client_inactivity_timeout");
				node.InnerText = _webClientInactivityTimeout.ToString();
				parent.AppendChild(node);

				XmlNode nodeNotif;
				XmlNode nodeSmtp;

				// Notification settings are grouped under one notification element, with the SMTP
				// host and credentials nested a level deeper in smtp.
				nodeNotif = doc.CreateElement("notification");
				parent.AppendChild(nodeNotif);

				nodeSmtp = doc.CreateElement("smtp");
				nodeNotif.AppendChild(nodeSmtp);

				node = doc.CreateElement("host");
				node.InnerText = _smtpHost;
				nodeSmtp.AppendChild(node);

				_smtpCredentials.ToXmlNode(doc, nodeSmtp);

				node = doc.CreateElement("mail_recipients");
				node.InnerText = _mailRecipients;
				nodeNotif.AppendChild(node);

				node = doc.CreateElement("sms_gateway");
				node.InnerText = _smsGateway;
				nodeNotif.AppendChild(node);

				node = doc.CreateElement("destination");
				node.InnerText = _smsRecipients;
				nodeNotif.AppendChild(node);

				node = doc.CreateElement("xmpp_gateway");
				node.InnerText = _xmppGateway;
				nodeNotif.AppendChild(node);

				node = doc.CreateElement("type");
				node.InnerText = _notificationType.ToString();
				nodeNotif.AppendChild(node);

				// Each version becomes an element with major and minor children, the paths
				// FromXmlNode reads back.
				XmlNode nodeGrabberMinVersion	= doc.CreateElement("min_grabber_version");
				parent.AppendChild(nodeGrabberMinVersion);
				node						= doc.CreateElement("major");
				node.InnerText				= _minGrabberVersion.Major.ToString();
				nodeGrabberMinVersion.AppendChild(node);
				node						= doc.CreateElement("minor");
				node.InnerText				= _minGrabberVersion.Minor.ToString();
				nodeGrabberMinVersion.AppendChild(node);

				XmlNode nodeRecordEnabledGrabberMinVersion	= doc.CreateElement("min_remote_access_version");
				parent.AppendChild(nodeRecordEnabledGrabberMinVersion);
				node						= doc.CreateElement("major");
				node.InnerText				= _minRecordEnabledGrabberVersion.Major.ToString();
				nodeRecordEnabledGrabberMinVersion.AppendChild(node);
				node						= doc.CreateElement("minor");
				node.InnerText				= _minRecordEnabledGrabberVersion.Minor.ToString();
				nodeRecordEnabledGrabberMinVersion.AppendChild(node);

				XmlNode nodeMobileClientMinVersion	= doc.CreateElement("min_mobile_client_version");
				parent.AppendChild(nodeMobileClientMinVersion);
				node						= doc.CreateElement("major");
				node.InnerText				= _minMobileClientVersion.Major.ToString();
				nodeMobileClientMinVersion.AppendChild(node);
				node						= doc.CreateElement("minor");
				node.InnerText				= _minMobileClientVersion.Minor.ToString();
				nodeMobileClientMinVersion.AppendChild(node);

				XmlNode nodeIpUpdate = doc.CreateElement("ip_update");
				parent.AppendChild(nodeIpUpdate);

				node = doc.CreateElement("url");
				node.InnerText = _ipUpdateUrl;
				nodeIpUpdate.AppendChild(node);

				node = doc.CreateElement("interval");
				// Casting TotalSeconds to int drops any fraction; for example 90.7 seconds is
				// written as 90.
				node.InnerText = ((int)_ipUpdateInterval.TotalSeconds).ToString();
				nodeIpUpdate.AppendChild(node);

				node                                    = doc.CreateElement("free_service_days");
				node.InnerText                          = _freeServiceDays.ToString();
				parent.AppendChild(node);

				node                                    = doc.CreateElement("service_type");
				// Enums are written as their numeric byte value, the form FromXmlNode casts back.
				node.InnerText                          = ((byte)_initialServiceType).ToString();
				parent.AppendChild(node);

				node                                    = doc.CreateElement("media_transport");
				node.InnerText                          = ((byte)_mediaTransport).ToString();
				parent.AppendChild(node);

				succeed = true;
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return succeed;
		}

		/// <summary>
		/// Called only by Load when no file exists, creating one from the current values.
		/// </summary>
		private bool Init()
		{
			bool succeed = false;

			try
			{
				succeed = Save();
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return succeed;
		}

		public string DBConnString
		{
			get
			{
				return _dbConnString;
			}

			set
			{
				// Null is stored as an empty string; the other string setters here store what they
				// are given.
				_dbConnString = (value == null)? "" : value;
				_isModified = true;
			}
		} 

		/// <summary>
		/// Every setter marks the settings modified even when the value is unchanged, so the
		/// finalizer rewrites the file.
		/// </summary>
		public ushort PresencePort
		{
			get
			{
				return _presencePort;
			}

			set
			{
				_presencePort = value;
				_isModified = true;
			}
		} 

		public ushort DedicatedPort
		{
			get
			{
				return _dedicatedPort;
			}

			set
			{
				_dedicatedPort = value;
				_isModified = true;
			}
		} 

		public int MaxDedicatedConnections
		{
			get
			{
				return _maxDedicatedConnections;
			}

			set
			{
				_maxDedicatedConnections = value;
				_isModified = true;
			}
		} 

		public int ClientHandlerPoolSize
		{
			get
			{
				return _clientHandlerPoolSize;
			}

			set
			{
				_clientHandlerPoolSize = value;
				_isModified = true;
			}
		} 

		public int GrabberClientInactivityTimeout
		{
			get
			{
				return _grabberClientInactivityTimeout;
			}

			set
			{
				_grabberClientInactivityTimeout = value;
				_isModified = true;
			}
		} 

		public int AdminClientInactivityTimeout
		{
			get
			{
				return _adminClientInactivityTimeout;
			}

			set
			{
				_adminClientInactivityTimeout = value;
				_isModified = true;
			}
		} 

		public int FreeServiceDays
		{
			get
			{
				return _freeServiceDays;
			}

			set
			{
				_freeServiceDays = value;
				_isModified = true;
			}
		} 

		public int WebClientInactivityTimeout
		{
			get
			{
				return _webClientInactivityTimeout;
			}

			set
			{
				_webClientInactivityTimeout = value;
				_isModified = true;
			}
		} 

		public ulong NotificationType
		{
			get
			{
				return _notificationType;
			}

			set
			{
				_notificationType = value;
				_isModified = true;
			}
		} 

		public string SmsRecipients
		{
			get
			{
				return _smsRecipients;
			}

			set
			{
				_smsRecipients = value;
				_isModified = true;
			}
		} 

		public string MailRecipients
		{
			get
			{
				return _mailRecipients;
			}

			set
			{
				_mailRecipients = value;
				_isModified = true;
			}
		} 

		public string SmtpHost
		{
			get
			{
				return _smtpHost;
			}

			set
			{
				_smtpHost = value;
				_isModified = true;
			}
		} 

		/// <summary>
		/// Get-only and returns the live object, so edits to its login or password do not set the
		/// modified flag and reach the file only when a save happens for another reason.
		/// </summary>
		public Credentials SmtpCredentials
		{
			get
			{
				return _smtpCredentials;
			}
		} 

		public string SmsGateway
		{
			get
			{
				return _smsGateway;
			}

			set
			{
				_smsGateway = value;
				_isModified = true;
			}
		} 

		public string XmppGateway
		{
			get
			{
				return _xmppGateway;
			}

			set
			{
				_xmppGateway = value;
				_isModified = true;
			}
		} 

		public Version MinGrabberVersion
		{
			get
			{
				return _minGrabberVersion;
			}

			set
			{
				_minGrabberVersion = value;
				_isModified = true;
			}
		} 

		public Version MinRecordEnabledGrabberVersion
		{
			get
			{
				return _minRecordEnabledGrabberVersion;
			}

			set
			{
				_minRecordEnabledGrabberVersion = value;
				_isModified = true;
			}
		} 

		public Version MinMobileClientVersion
		{
			get
			{
				return _minMobileClientVersion;
			}

			set
			{
				_minMobileClientVersion = value;
				_isModified = true;
			}
		} 

		public string IpUpdateUrl
		{
			get
			{
				return _ipUpdateUrl;
			}

			set
			{
				_ipUpdateUrl = value;
				_isModified = true;
			}
		} 

		/// <summary>
		/// Only whole seconds survive a save and load, since the file stores the truncated second
		/// count.
		/// </summary>
		public TimeSpan IpUpdateInterval
		{
			get
			{
				return _ipUpdateInterval;
			}

			set
			{
				_ipUpdateInterval = value;
				_isModified = true;
			}
		} 

		public UserInfo.eServiceType InitialServiceType
		{
			get
			{
				return _initialServiceType;
			}

			set
			{
				_initialServiceType = value;
				_isModified = true;
			}
		} 

		public eTransport MediaTransport
		{
			get
			{
				return _mediaTransport;
			}

			set
			{
				_mediaTransport = value;
				_isModified = true;
			}
		} 

	}
}
