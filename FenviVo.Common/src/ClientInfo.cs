/*
 * Describes one client: endpoint, originator type, user, authentication flag, version, country,
 * timestamps and an arbitrary tag. Property setters store the value and raise Modified, while
 * constructors and XML loading assign the fields directly without raising it. Constructors and the
 * User setter lower-case the user name. ToXmlNode writes a client element, and the string
 * constructor reads one back through FromXmlNode. Hash packs an address and port into one 64-bit
 * key.
 */
using System;
using System.Net;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for ClientInfo.
	/// </summary>
	public class ClientInfo
	{
		#region fields

		protected eOriginatorType	_type				= eOriginatorType.undefined;
		protected IPEndPoint		_ip					= null;
		protected DateTime			_lastSeen			= DateTime.Now;
		protected string			_user				= "";
		protected bool				_authenticated		= false;
		protected object			_tag				= null;
		protected Version			_version			= new Version(1, 0);
		protected DateTime			_connectedAt		= DateTime.Now;
		protected string			_country			= "";
		
		#endregion

		#region event
		
		/// <summary>
		/// Raised by each property setter after the new value is stored.
		/// </summary>
		public event EventHandler Modified = null;

		/// <summary>
		/// internal policy - notifies possible listeners that current ClientInfo object has been changed
		/// </summary>
		private void NotifyModifiedEventListeners()
		{
			if (this.Modified != null)
			{
				Modified(this, new EventArgs());
			}
		}

		#endregion
		#region constructors

		public ClientInfo( IPEndPoint ip, eOriginatorType type)
		{
			this._ip = ip;
			this._type = type;
		}

		public ClientInfo( IPEndPoint ip, eOriginatorType type, string user)
		{
			this._ip = ip;
			this._type = type;
			// ToLower throws on a null user, so these constructors need a non-null name.
			this._user = user.ToLower();
		}

		public ClientInfo( IPEndPoint ip, eOriginatorType type, DateTime lastSeen)
		{
			this._ip = ip;
			this._type = type;
			this._lastSeen = lastSeen;
		}

		public ClientInfo( IPEndPoint ip, eOriginatorType type, DateTime lastSeen, string user)
		{
			this._ip = ip;
			this._type = type;
			this._lastSeen = lastSeen;
			this._user = user.ToLower();
		}

		public ClientInfo( ClientInfo client )
		{
			// Equals is not overridden here, so this compares references, and a new object never
			// equals its argument; the copy always runs, and a null client throws on client.IP.
			if (! this.Equals( client ))
				{
				// The endpoint is rebuilt, so the copy has its own IPEndPoint; Tag and Version are
				// still shared with the source.
				this._ip = new IPEndPoint( client.IP.Address, client.IP.Port );
				this._type = client.Type;
				this._lastSeen = client.LastSeen;
				this._connectedAt = client.ConnectedAt;
				this._user = client.User.ToLower();
				this._authenticated = client.Authenticated;
				this._tag = client.Tag;
				this._version = client.Version;
				this._country = client.Country;
				}
		}
		#endregion
		public ClientInfo( string xml )
		{
			// If parsing fails partway, the error is logged, fields assigned before the failure
			// keep their new values and the rest keep their defaults.
			this.FromXmlNode( xml );
		}

		#region properties
		public eOriginatorType Type
		{
			get
			{
				return this._type;
			}
		}

		public IPEndPoint IP
		{
			get
			{
				return this._ip;
			}
			
			set
			{
				this._ip = value;
				NotifyModifiedEventListeners();
			}
		}
		
		public string User
		{
			get
			{
				return this._user;
			}

			set
			{
				this._user = value.ToLower();
				NotifyModifiedEventListeners();
			}
		}
		
		public DateTime LastSeen
		{
			get
			{
				return this._lastSeen;
			}

			set
			{
				this._lastSeen = value;
				NotifyModifiedEventListeners();
			}
		}
		
		public bool Authenticated
		{
			get
			{
				return this._authenticated;
			}
	
			set
			{
				this._authenticated = value;
				NotifyModifiedEventListeners();
			}
		}
		
		public object Tag
		{
			get
			{
				return this._tag;
			}
			
			set
			{
				this._tag = value;
				NotifyModifiedEventListeners();
			}
		}

		public string Country
		{
			get
			{
				return this._country;
			}
			
			set
			{
				this._country = value;
				NotifyModifiedEventListeners();
			}
		}
		
		/// <summary>
		/// Text after the first colon, e.g. "de:Germany" gives "Germany" and "a:b:c" gives "b";
		/// text without a colon is returned whole.
		/// </summary>
		public string CountryLong
		{
			get
			{
				string[] arr = this._country.Split(':');

				if (arr.Length > 1)
				{
					return arr[1];
				}
				else 
				{
					return this._country;
				}
			}
		}
		public Version Version
		{
			get
			{
				return this._version;
			}
			
			set
			{
				this._version = value;
			NotifyModifiedEventListeners();
			}
		}

		public ulong Hash
		{
			get
			{
				return ClientInfo.IP2Hash( this.IP );
			}
		}

		public DateTime ConnectedAt
		{
			get
			{
				return this._connectedAt;
			}
		}

		#endregion

		#region public methods

		public override string ToString()
		{
			return string.Format("ClientInfo: type: {0}, ip: {1}, version: {2}, connected_at: {3}, last_seen: {4}, user: {5}, authenticated: {6}, country: {7}, tag: {8}", this._type, this._ip, this._version, this._connectedAt, this._lastSeen, this._user, this._authenticated, this._country, this._tag);
		}

		#endregion

		#region static methods

		public static ulong IP2Hash ( IPEndPoint ep )
		{
			ulong retval = BitConverter.ToUInt32(ep.Address.GetAddressBytes(), 0);
			retval <<= 32;
			// A port is at most 65535, so adding it to the lower 32 bits never carries into the
			// address half.
			retval += (ulong) ep.Port;
			return retval;
		}

		#endregion

		#region xml serialization

		/// <summary>
		/// serializes ClientInfo to XML
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			bool retval = false;

			try
			{
				// The client node is attached before its children are filled in; if a later step
				// throws, the partial node stays under parent and false is returned.
				XmlNode clientNode = doc.CreateElement("client");
				parent.AppendChild(clientNode);

				// login
				XmlNode child = null;
				child = doc.CreateElement("login");
				child.InnerText = this.User;
				clientNode.AppendChild(child);

				// auth
				child = doc.CreateElement("auth");
				// Written as bool.ToString text, "True" or "False".
				child.InnerText = this.Authenticated.ToString();
				clientNode.AppendChild(child);

				// version
				child = doc.CreateElement("version");
				child.InnerText = this.Version.ToString();
				clientNode.AppendChild(child);

				// ip
				XmlNode ipNode= doc.CreateElement("ip");
				clientNode.AppendChild(ipNode);

				child = doc.CreateElement("addr");
				child.InnerText = this.IP.Address.ToString();
				ipNode.AppendChild(child);

				child = doc.CreateElement("port");
				child.InnerText = this.IP.Port.ToString();
				ipNode.AppendChild(child);

				// stream type
				child = doc.CreateElement("type");
				// Stored as the numeric byte value, which FromXmlNode casts back to
				// eOriginatorType.
				child.InnerText = ((byte) this.Type).ToString();
				clientNode.AppendChild(child);

				// connected at
				child = doc.CreateElement("connected_at");
				// Timestamps are written as Unix milliseconds, the form FromXmlNode converts back.
				child.InnerText = Generic.Util.DateTimeToUnixMilliseconds( this.ConnectedAt ).ToString();
				clientNode.AppendChild(child);

				// last seen
				child = doc.CreateElement("last_seen");
				child.InnerText = Generic.Util.DateTimeToUnixMilliseconds( this.LastSeen ).ToString();
				clientNode.AppendChild(child);

				// tag
				if ( null != this._tag )
				{
					// The tag is written as its ToString text, so loading it back yields a string,
					// not the original object.
					child = doc.CreateElement("tag");
					child.InnerText = this._tag.ToString();
					clientNode.AppendChild(child);
				}

				// country
				child = doc.CreateElement("country");
				child.InnerText = this.Country;
				clientNode.AppendChild(child);


				retval = true;
			}
			catch (Exception exc)
			{
				Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
				Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
				retval = false;
			}

			return retval;
		}

		/// <summary>
		/// deserializes ClientInfo from its XML representation
		/// </summary>
		/// <param name="xml"></param>
		private void FromXmlNode( string xml )
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, external resources referenced by the XML are not fetched while
				// loading.
				doc.XmlResolver = null;
				doc.LoadXml(xml);

				this._ip = new IPEndPoint( IPAddress.Parse( Generic.Util.GetXmlNodeData( doc.FirstChild, "ip/addr" ) ), int.Parse( Generic.Util.GetXmlNodeData( doc.FirstChild, "ip/port" ) ) );
				// The type read passes 0 as its default argument, and the two timestamp reads pass
				// the current UTC time in Unix milliseconds.
				this._type = (eOriginatorType) Generic.Util.GetXmlNodeData( doc.FirstChild, "type", (byte) 0 );
				this._lastSeen = Util.UnixMillisecondsToDateTime( Generic.Util.GetXmlNodeData( doc.FirstChild, "last_seen", Generic.Util.DateTimeToUnixMilliseconds( DateTime.UtcNow ) ) );
				this._connectedAt = Util.UnixMillisecondsToDateTime( Generic.Util.GetXmlNodeData( doc.FirstChild, "connected_at", Generic.Util.DateTimeToUnixMilliseconds( DateTime.UtcNow ) ) );
				// Unlike the constructors and the User setter, the login is stored here without
				// lower-casing.
				this._user = Generic.Util.GetXmlNodeData( doc.FirstChild, "login" );
				this._authenticated = Generic.Util.GetXmlNodeData( doc.FirstChild, "auth", false );
				// A tag text of "" is stored as null, since ToXmlNode writes a tag element only
				// for a non-null tag.
				this._tag = Generic.Util.GetXmlNodeData(doc.FirstChild, "tag").Equals("") ? null : Generic.Util.GetXmlNodeData(doc.FirstChild, "tag");
				// Version throws on text that is not a version; the fields above are already set
				// by then, and only version and country keep their defaults.
				this._version = new Version( Generic.Util.GetXmlNodeData(doc.FirstChild, "version"));
				this._country = Generic.Util.GetXmlNodeData(doc.FirstChild, "country");
			}
			catch (Exception exc)
			{
				Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
				Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
			}
		}

		#endregion
	}
}
