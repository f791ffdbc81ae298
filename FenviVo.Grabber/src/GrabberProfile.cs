/*
 * Holds the settings of one capture source: display alias, capture directory and free-space limit,
 * mode, visibility, and resolvers for three media servers. The resolvers stay null until Refresh
 * or their setters assign them, so Refresh should run before they are read. Guid and
 * PublishingPoint together name where the stream is published; with no explicit point set, the
 * getter derives one from the media server and Guid. Changing SaveCapture raises EventHandler to
 * subscribers on the caller's thread.
 */
using System;
using System.Runtime.CompilerServices;

namespace FenviVo.Grabber
{
	using FenviVo.Common;

	/// <summary>
	/// profile of a grabbing/encoding engine
	/// </summary>
	public class GrabberProfile
	{
		/// <summary>
		/// Starts empty rather than null, so the PublishingPoint getter can call Equals on it;
		/// setting it back to "" switches reads to the derived mms address again.
		/// </summary>
		private string _publishingPoint;
		private string _alias;
		private string _grabber;
		private int _id;
		private bool _saveCapture;
		private eGrabberMode _mode;
		private	bool _public;
		private	string _captureDir;
		private int _minFreeDriveSpaceMB;
		private DateTime _on;
		private DateTime _off;

		/// <summary>
		/// All three resolvers are null after construction; PublishingPoint checks for that, other
		/// readers of these properties get null.
		/// </summary>
		private ServerIPResolver _mediaServer;
		private ServerIPResolver _mobileMediaServerBroadcaster;
		private ServerIPResolver _mobileMediaServerClient;

		/// <summary>
		/// The constructor leaves this at Guid.Empty, which keeps PublishingPoint from deriving an
		/// address until a GUID is assigned.
		/// </summary>
		private Guid _guid;

		private bool _alwaysOn;

		private GrabberProfileEventHandler _eventHandler = null;

		public event GrabberProfileEventHandler EventHandler
		{
			// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
			// calls do not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _eventHandler += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _eventHandler -= value; }
		}
		
		/// <summary>
		/// alias is stored as given, without the Alias setter's check, so a null alias here makes
		/// the Alias getter throw.
		/// </summary>
		public GrabberProfile(string alias, int minFreeDriveSpaceMB, bool saveCapture, string captureDir, int id, string grabber, eGrabberMode mode, bool publik)
		{
			_publishingPoint = "";
			_alias = alias;
			_minFreeDriveSpaceMB = minFreeDriveSpaceMB;
			_saveCapture = saveCapture;
			_captureDir = captureDir;
			_id = id;
			_grabber = grabber;
			_mode = mode;
			_public = publik;
		}

		/// <summary>
		/// Builds fresh resolvers for all three servers from the same url and user, replacing any
		/// assigned earlier through the setters.
		/// </summary>
		public void Refresh(string url, string user)
		{
			_mediaServer = new MediaServer(url, user);
			_mobileMediaServerBroadcaster = new MobileMediaServerBroadcasterSide(url, user);
			_mobileMediaServerClient = new MobileMediaServerClientSide(url, user);
		}

		/// <summary>
		/// Handlers run synchronously on the thread that changed the property; the null check
		/// covers the case with no subscribers.
		/// </summary>
		private void NotifyListeners(GrabberProfileEventArgs e)
		{
			if (null != _eventHandler)
			{
				_eventHandler(this, e);
			}
		}

		public string Alias
		{
			get
			{
				// Falls back to the grabber name when no alias is set; an empty or null alias is
				// never stored.
				return (_alias.Length > 0) ? _alias : _grabber;
			}

			set
			{
				if (value != null && !value.Equals(""))
				{
					_alias = value;
				}
			}
		}

		public int MinFreeDriveSpaceMB
		{
			get
			{
				return _minFreeDriveSpaceMB;
			}

			set
			{
				_minFreeDriveSpaceMB = value;
			}
		}

		public DateTime Off
		{
			get
			{
				return _off;
			}
			set
			{
				_off = value;
			}
		}

		public DateTime On
		{
			get
			{
				return _on;
			}
			set
			{
				_on = value;
			}
		}

		public bool AlwaysOn
		{
			get
			{
				return _alwaysOn;
			}
			set
			{
				_alwaysOn = value;
			}
		}

		public ServerIPResolver MediaServer
		{
			get
			{
				return _mediaServer;
			}
			set
			{
				_mediaServer = value;
			}
		}

		public ServerIPResolver MobileMediaServerBroadcasterSide
		{
			get
			{
				return _mobileMediaServerBroadcaster;
			}
			set
			{
				_mobileMediaServerBroadcaster = value;
			}
		}

		public ServerIPResolver MobileMediaServerClientSide
		{
			get
			{
				return _mobileMediaServerClient;
			}
			set
			{
				_mobileMediaServerClient = value;
			}
		}

		public string Grabber
		{
			get
			{
				return _grabber;
			}
			set
			{
				_grabber = value;
			}
		}
		public int ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		public string CaptureDir
		{
			get
			{
				return _captureDir;
			}
			set
			{
				_captureDir = value;
			}
		}
		public bool SaveCapture
		{
			get
			{
				return _saveCapture;
			}
			set
			{
				// Listeners are notified only when the value actually changes.
				bool saveCapture = _saveCapture;

				_saveCapture = value;

				if(_saveCapture != saveCapture)
				{
					NotifyListeners(new GrabberProfileEventArgs((_saveCapture)?GrabberProfileEventArgs.eType.capture_activated:GrabberProfileEventArgs.eType.capture_deactivated));
				}
			}
		}

		public bool Public
		{
			get
			{
				return _public;
			}
			set
			{
				_public = value;
			}
		}

		public eGrabberMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		public Guid Guid
		{
			get
			{
				return _guid;
			}
			set
			{
				_guid = value;
			}
		}

		public string PublishingPoint
		{ 
			get
			{
				// When no publishing point is set explicitly, one is built from the last media
				// server address and the upper-case GUID, but only if both exist. _publishingPoint
				// must not be null when read.
				return (_publishingPoint.Equals("") && _mediaServer != null && _mediaServer.IP != null && _mediaServer.IP.Length > 0 && !_guid.Equals(Guid.Empty))?"mms://"+_mediaServer.IP[_mediaServer.IP.Length-1].ToString()+"/"+_guid.ToString().ToUpper():_publishingPoint;
			}
			// Any non-empty value overrides the derived address; null makes the getter throw on
			// its Equals call.
			set
			{
				_publishingPoint = value;
			}
		}
	}//GrabberProfile
}
