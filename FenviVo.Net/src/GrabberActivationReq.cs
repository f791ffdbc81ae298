using System;
using System.Net;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// When sent from admin, it orders a grabber to activate itself sending the address 'grabber', when sent from a gateway to the admin it requests grab from the grabber.
	/// </summary>
	public class GrabberActivationReq : NetMessage
	{
		#region Member Vars

		/// <summary>
		/// May be null when the sender has nothing to give: DataToXml then writes an empty address
		/// and port, which XmlToData reads back as null.
		/// </summary>
		IPEndPoint				_originatorIP	= null;
		String					_grabber		= "";
		eMode					_mode			= eMode.off;

		bool					_capture		= false;
		bool					_public			= false;

		eGrabberMode			_grabberMode	= eGrabberMode.web;

		#endregion
		
		#region Ctor/Dtor

		/// <summary>
		/// Constructor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorIP"> Origin IP address. Only needed when requesting activation </param>
		/// <param name="grabber"> grabber in _grabber://address format </param>
		public GrabberActivationReq( eOriginatorType originatorType, IPEndPoint originatorIP, String grabber ) :
			base( NetMessage.ID_GRABBER_ACTIVATION_REQ, originatorType )
		{
			_originatorIP	= originatorIP;
			_grabber		= grabber;
			// This constructor sets mode on with capture and public left false and grab mode
			// at its default.
			_mode			= eMode.on;
		}

		/// <summary>
		/// Constructor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorIP"> Origin IP address. Only needed when requesting activation </param>
		/// <param name="grabber"> grabber in _grabber://address format </param>
		/// <param name="mode"> eMode type </param>
		/// <param name="capture">whether to capture the session [private sessions only]</param>
		/// <param name="publik">whether the session is public</param>
		public GrabberActivationReq( eOriginatorType originatorType, IPEndPoint originatorIP, String grabber, eMode mode, bool capture, bool publik ) :
			base( NetMessage.ID_GRABBER_ACTIVATION_REQ, originatorType )
		{
			_originatorIP	= originatorIP;
			_grabber		= grabber;
			_mode			= mode;
			// The mode-based constructor always sets web, whatever mode is passed.
			_grabberMode	= eGrabberMode.web;
			_capture		= capture;
			_public			= publik;
		}

		/// <summary>
		/// Constructor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorIP"> Origin IP address. Only needed when requesting activation </param>
		/// <param name="grabber"> grabber in _grabber://address format </param>
		/// <param name="grabberMode">the grabber's operating mode</param>
		public GrabberActivationReq( eOriginatorType originatorType, IPEndPoint originatorIP, String grabber, eGrabberMode grabberMode ) :
			base( NetMessage.ID_GRABBER_ACTIVATION_REQ, originatorType )
		{
			_originatorIP	= originatorIP;
			_grabber		= grabber;
			// The grab-mode constructor sets eMode on (activate) for readers that know only eMode.
			_mode			= eMode.on;
			_grabberMode	= grabberMode;
			_capture		= false;
			_public			= false;
		}

		/// <summary>
		/// consturtor used when deserializing the message
		/// </summary>
		public GrabberActivationReq( byte[] msg )
		{			
			DeSerialize( msg );
		}
		#endregion
		
		#region Protocol processing helper methods

		protected override int DeSerialize( byte[] msg )
		{
			int ret = base.DeSerialize( msg );
			if( ret <= 0 )
				return -1;

			if( msg.Length - ret > 0 )
			{
				_isValid = XmlToData( msg, ret, msg.Length - ret );
				return ret;
			}
			else
				return -1;
		}

		public override byte[] Serialize()
		{
			byte[] msgHeader	= base.Serialize();
			byte[] msgBody		= DataToXml();

			byte[] msg			= new byte[msgHeader.Length + msgBody.Length];
			int cnt				= 0;
			Util.CopyArray( msgHeader, 0, msg, cnt, msgHeader.Length );
			cnt					+= msgHeader.Length;
			Util.CopyArray( msgBody, 0, msg, cnt, msgBody.Length );
			cnt					+= msgBody.Length;

			return msg;
		}

		#endregion

		#region xml methods

		/// <summary>
		/// Composes XML that represents the msg content and returns it
		/// </summary>
		protected byte[] DataToXml()
		{
			try
			{
				/*	ComposeXML	*/
				XmlDocument	xmlDoc		= new XmlDocument();
				xmlDoc.LoadXml( string.Format("<{0}></{1}>", "data", "data" ) );
				XmlNode		xmlNode		= null, top = null;

				//!!ip
				top						= xmlDoc.CreateElement("ip");
								xmlDoc.DocumentElement.AppendChild( top );

				//!!ip.addr
				xmlNode					= xmlDoc.CreateElement("addr");
								// A null originator IP goes out as an empty address and port.
								xmlNode.InnerText	= (_originatorIP == null) ? "" : _originatorIP.Address.ToString();
								top.AppendChild( xmlNode );

				//!!ip.port
				xmlNode					= xmlDoc.CreateElement("port");
								xmlNode.InnerText	= (_originatorIP == null) ? "" : _originatorIP.Port.ToString();
								top.AppendChild( xmlNode );

				//!!src
				xmlNode					= xmlDoc.CreateElement("grab");
								xmlNode.InnerText	= _grabber;
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!mode
				xmlNode					= xmlDoc.CreateElement("mode");
				xmlNode.InnerText				= ((byte)_mode).ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!capture
				xmlNode					= xmlDoc.CreateElement("capture");
								xmlNode.InnerText	= _capture.ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!public
				xmlNode					= xmlDoc.CreateElement("public");
								xmlNode.InnerText = _public.ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!grab_mode
				xmlNode					= xmlDoc.CreateElement("grab_mode");
								xmlNode.InnerText = ((byte)_grabberMode).ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				return Encoding.UTF8.GetBytes( xmlDoc.OuterXml );
			}
			catch( Exception e )
			{
				Console.WriteLine( "### " + e.Message );
				return null;
			}
		}

		/// <summary>
		/// Parses XML and inits the instance members
		/// </summary>
		protected bool XmlToData( byte[] raw, int index, int count )
		{
			try
			{
				/* Extract XML*/
				XmlDocument	xmlDoc			= new XmlDocument();
				xmlDoc.XmlResolver			= null;
				String		xmlStr			= Encoding.UTF8.GetString( raw, index, count ); 
				xmlDoc.LoadXml( xmlStr );

				// FirstChild is the root only when the body has no XML declaration in front of it.
				XmlNode node		= xmlDoc.FirstChild;

				//!!ip.
				_originatorIP		= ( Util.GetXmlNodeData( node, "ip/addr" ).Length == 0 ) ? null : new IPEndPoint( IPAddress.Parse( Util.GetXmlNodeData( node, "ip/addr" ) ), int.Parse( Util.GetXmlNodeData( node, "ip/port" ) ) );

				//!!
				_grabber			= Util.GetXmlNodeData( node, "grab" );
				_mode				= (eMode)Util.GetXmlNodeData( node, "mode", (byte)0 );
				_capture			= Util.GetXmlNodeData( node, "capture", false );
				_public				= Util.GetXmlNodeData( node, "public", false );

				//!!Backward compatibility - until all dg are upgraded
				_grabberMode		= (eGrabberMode)Util.GetXmlNodeData( node, "grab_mode", (byte)eGrabberMode.web );
				
				return true;
			}
			catch( Exception e )
			{
				Console.WriteLine("### "+e.Message);
			}

			return false;
		}

		#endregion

		#region Properties

		/// <summary>
		/// IP address of the app that is requesting activation
		/// </summary>
		public IPEndPoint OriginatorIP
		{
			get{ return _originatorIP; }
		}

		/// <summary>
		/// Same as grabber mode, but used here to be backward compatible with older versions
		/// </summary>
		public eMode Mode
		{
			get{ return _mode; }
		}

		/// <summary>
		/// Grabber address or _grabber:// URI
		/// </summary>
		public String Grabber
		{
			get{ return _grabber; }
		}

		/// <summary>
		/// Capture flag
		/// </summary>
		public bool Capture
		{
			get{ return _capture; }
		}

		/// <summary>
		/// Public session flag
		/// </summary>
		public bool Public
		{
			get{ return _public; }
		}

		/// <summary>
		/// Grabber mode
		/// </summary>
		public eGrabberMode GrabberMode
		{
			get{ return _grabberMode; }
		}
		#endregion

		#region ToString() Override

		/// <summary>
		/// Overridden to print a meaningful description
		/// </summary>
		public override string ToString()
		{
			// The grabber is left out of this text.
			return string.Format("GrabberActivationReq: {0}; originator_ip={1}; mode={2}; capture={3}; public: {4}; grab_mode: {5}",
							base.ToString(),
							_originatorIP,
							_mode,
							_capture,
							_public,
							_grabberMode
				);
		}

		#endregion
	}
}
