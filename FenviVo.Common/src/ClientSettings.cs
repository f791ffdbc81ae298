/*
 * Fetches one user's settings XML document once, at construction, and exposes its values through
 * read-only properties. The constructor picks a URL, appends the user's undecorated login and
 * calls Load. Load reads the settings root element and takes each value by element name, passing
 * the field's current value as the default. Any exception, whether network, XML or parse, is
 * logged and ends loading at that step. Fields read before the failure keep their loaded values,
 * and the rest keep their defaults.
 */
using System;
using System.Drawing;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Only Load assigns the fields, so an instance does not change after construction unless a
	/// subclass calls Load again.
	/// </summary>
	public class ClientSettings
	{
		/// <summary>
		/// These strings are element names in the settings XML; changing one changes the expected
		/// file format.
		/// </summary>
		protected	const	string			NODE_SETTINGS					= "settings";
		protected	const	string			NODE_LOG_LEVEL					= "log_level";
		protected	const	string			NODE_DIRECT_BROADCAST			= "direct_broadcast";
		/// <summary>
		/// The element is named signaling_transport, not signaling_channel as the constant name
		/// suggests.
		/// </summary>
		protected	const	string			NODE_SIGNALING_CHANNEL			= "signaling_transport";
		protected	const	string			NODE_PING_FREQ					= "ping_freq";
		protected	const	string			NODE_SERVER_ABSENCE_TIMEOUT		= "server_absence_timeout";
		
		protected	const	string			NODE_SUPPORT_EMAIL				= "support_email";
		protected	const	string			NODE_HELP_URL					= "help_url";
		protected	const	string			NODE_RECHARGE_URL				= "recharge_url";
		protected	const	string			NODE_CAM_CONTROL_URL			= "cam_control_url";
		protected	const	string			NODE_LATEST_GRABBER				= "latest_grabber";
		protected	const	string			NODE_LATEST_GRABBER_VERSION		= "latest_grabber_version";
		protected	const	string			NODE_LATEST_REMOTE_ACCESS		= "latest_remote_access";

		protected	const	string			NODE_CONN_TESTER				= "conn_tester";

		protected	const	string			NODE_CONN_TIMEOUT_MS			= "conn_timeout_ms";

		protected	const	string			NODE_SIGNALING_PORT				= "signaling_port";
		protected	const	string			NODE_MEDIA_BASE_PORT			= "media_base_port";

		/// <summary>
		/// These parent names are joined with size, width, height and update_interval into slash
		/// paths in Load.
		/// </summary>
		protected	const	string			NODE_STREAM_FRAME				= "stream_frame";
		protected	const	string			NODE_PREVIEW_FRAME				= "preview_frame";
		protected	const	string			NODE_UPDATE_INTERVAL			= "update_interval";
		protected	const	string			NODE_SIZE						= "size";
		protected	const	string			NODE_WIDTH						= "width";
		protected	const	string			NODE_HEIGHT						= "height";

        /// <summary>
        /// The constructor fills these fields from the settings document. An element the document
        /// lacks leaves its field at the default (null, 0, false, an empty Size).
        /// </summary>
        protected string _url = "http://settings-host.example/sys/client_settings.xml?user=";
		protected int    _serverAbsenceTimeout;
		protected int    _pingFreq;
		
		protected string _supportEmail;
		protected string _helpUrl;
		protected string _rechargeUrl;
		protected string _camControlUrl;
		protected string _connTesterUrl;
		/// <summary>
		/// Null until set, so code that compares versions has to handle null.
		/// </summary>
		protected Version	_latestGrabberVersion;
		protected string _latestGrabber;
		protected string _latestRemoteAccess;

		protected bool   _directBroadcast;
		
		/// <summary>
		/// Defaults to the eTransport member whose value is 0 until Load reads the element.
		/// </summary>
		protected eTransport _signalingChannel;

		protected int  _signalingPort;
		protected int  _mediaBasePort;

		/// <summary>
		/// The element name is the only sign that this value is in milliseconds.
		/// </summary>
		protected int _connTimeout;

		/// <summary>
		/// A Size left at its default is 0 x 0.
		/// </summary>
		protected Size _streamFrameSize;
		protected Size _previewFrameSize;
		protected int  _previewUpdateInterval;

		protected ulong	_logLevel;

		/// <summary>
		/// Loads the client settings document for one user. Like ServerIPResolver, an empty url
		/// keeps the built-in one and the undecorated login is appended to it. A document that
		/// cannot be read is logged and leaves the defaults.
		/// </summary>
		public ClientSettings(string url, string user)
		{
			// The login is appended whichever URL is used, so a caller's URL has to end where the
			// login belongs, for example with a user= query key.
			if(url != null && !url.Equals(""))
			{
				_url = url;
			}
			_url += Util.UndecorateLogin(user);

			// The bool result is dropped, so a caller cannot tell a failed load from a document
			// that left everything at its defaults.
			Load();
		}

		protected bool Load()
		{
			try
			{
				XmlDocument doc = new XmlDocument();

				XmlReaderSettings readerSettings = new XmlReaderSettings();
				// A document containing a DOCTYPE throws while loading and is handled like any
				// other failed load.
				readerSettings.DtdProcessing = DtdProcessing.Prohibit;
				// XmlReader.Create with a URL string fetches the document synchronously, so the
				// constructor blocks until it arrives or fails.
				XmlReader reader = XmlReader.Create(_url, readerSettings);
				doc.Load(reader);
				reader.Close();

				XmlNode root = Util.GetXmlNode(doc, NODE_SETTINGS);

				_logLevel = Util.GetXmlNodeData(root, NODE_LOG_LEVEL, _logLevel);
				_directBroadcast = Util.GetXmlNodeData(root, NODE_DIRECT_BROADCAST, _directBroadcast);
				// The transport is stored as a byte number and cast, so a number with no named
				// eTransport member is still accepted as it is.
				_signalingChannel = (eTransport)Util.GetXmlNodeData(root, NODE_SIGNALING_CHANNEL, (byte)_signalingChannel);
				_pingFreq = Util.GetXmlNodeData(root, NODE_PING_FREQ, _pingFreq);
				_serverAbsenceTimeout = Util.GetXmlNodeData(root, NODE_SERVER_ABSENCE_TIMEOUT, _serverAbsenceTimeout);

				_supportEmail = Util.GetXmlNodeData(root, NODE_SUPPORT_EMAIL, _supportEmail);
				_helpUrl = Util.GetXmlNodeData(root, NODE_HELP_URL, _helpUrl);
				_rechargeUrl = Util.GetXmlNodeData(root, NODE_RECHARGE_URL, _rechargeUrl);
				_camControlUrl = Util.GetXmlNodeData(root, NODE_CAM_CONTROL_URL, _camControlUrl);
				_latestGrabber = Util.GetXmlNodeData(root, NODE_LATEST_GRABBER, _latestGrabber);
				// Empty text leaves _latestGrabberVersion null. Text that is not a valid version
				// makes new Version throw, which ends Load here, so remote access, tester URL,
				// timeout, ports and frame sizes keep their defaults.
				if (Util.GetXmlNodeData(root, NODE_LATEST_GRABBER_VERSION).Length > 0)
				{
					_latestGrabberVersion = new Version(Util.GetXmlNodeData(root, NODE_LATEST_GRABBER_VERSION));
				}
				_latestRemoteAccess = Util.GetXmlNodeData(root, NODE_LATEST_REMOTE_ACCESS, _latestRemoteAccess);
				_connTesterUrl = Util.GetXmlNodeData(root, NODE_CONN_TESTER, _connTesterUrl);
				_connTimeout = Util.GetXmlNodeData(root, NODE_CONN_TIMEOUT_MS, _connTimeout);

				_signalingPort = Util.GetXmlNodeData(root, NODE_SIGNALING_PORT, _signalingPort);
				_mediaBasePort = Util.GetXmlNodeData(root, NODE_MEDIA_BASE_PORT, _mediaBasePort);

				// Builds paths such as stream_frame/size/width. Width 320 and height 240 give a
				// 320 x 240 Size. The fallback here is 0 rather than the field's current value, so
				// a missing dimension becomes 0.
				string size = NODE_STREAM_FRAME + "/" + NODE_SIZE + "/";
				_streamFrameSize = new Size(Util.GetXmlNodeData(root, size + NODE_WIDTH, 0), Util.GetXmlNodeData(root, size + NODE_HEIGHT, 0));
				size = NODE_PREVIEW_FRAME + "/" + NODE_SIZE + "/";
				_previewFrameSize = new Size(Util.GetXmlNodeData(root, size + NODE_WIDTH, 0), Util.GetXmlNodeData(root, size + NODE_HEIGHT, 0));
				// update_interval sits directly under preview_frame, not under its size element.
				_previewUpdateInterval = Util.GetXmlNodeData(root, NODE_PREVIEW_FRAME + "/" + NODE_UPDATE_INTERVAL, _previewUpdateInterval);

				// Reached only when every read above succeeded.
				return true;
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				return false;
			}
		}
		#region properties
        public int ServerAbsenceTimeout
        {
            get
            {
                return this._serverAbsenceTimeout;
            }
        }
        
        public int PingFreq
        {
            get
            {
                return this._pingFreq;
            }
        }
        
        public string SupportEmail
        {
            get
            {
                return this._supportEmail;
            }
        }

        public string HelpUrl
        {
            get
            {
                return this._helpUrl;
            }
        }

		public string RechargeUrl
		{
			get
			{
				return this._rechargeUrl;
			}
		}

		public string CamControlUrl
		{
			get
			{
				return this._camControlUrl;
			}
		}

		public string ConnTesterUrl
		{
			get
			{
				return this._connTesterUrl;
			}
		}

		public string LatestGrabber
		{
			get
			{
				return this._latestGrabber;
			}
		}

		public Version LatestGrabberVersion
		{
			get
			{
				return this._latestGrabberVersion;
			}
		}

		public string LatestRemoteAccess
		{
			get
			{
				return this._latestRemoteAccess;
			}
		}

		public eTransport SignalingChannel
		{
			get
			{
				return this._signalingChannel;
			}
		}

		public int SignalingPort
		{
			get
			{
				return this._signalingPort;
			}
		}

		public int MediaBasePort
		{
			get
			{
				return this._mediaBasePort;
			}
		}

		public int ConnTimeout
		{
			get
			{
				return this._connTimeout;
			}
		}

		public bool DirectBroadcast
		{
			get
			{
				return this._directBroadcast;
			}
		}

		public Size StreamFrameSize
		{
			get
			{
				return this._streamFrameSize;
			}
		}

		public Size PreviewFrameSize
		{
			get
			{
				return this._previewFrameSize;
			}
		}

		public int PreviewUpdateInterval
		{
			get
			{
				return this._previewUpdateInterval;
			}
		}

		public ulong LogLevel
		{
			get
			{
				return this._logLevel;
			}
		}
        #endregion
	}
}
