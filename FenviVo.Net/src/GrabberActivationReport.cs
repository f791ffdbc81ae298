using System;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Sent to A proxy in a chain by a gateway or sent to a client by a proxy when admin reports a new proxy activation\deactivation.
	/// </summary>
	public class GrabberActivationReport : NetMessage
	{
		#region Member Vars
		
		String				_grabber			= "";
		eActivationType		_activationType		= eActivationType.local;
		eMode				_mode				= eMode.off;	
		int					_bitrate			= 0;
		String				_publishPoint		= "";
		bool				_public				= false;
		eGrabberMode		_grabberMode		= eGrabberMode.web;

		#endregion

		#region Ctor/Dtor

		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public GrabberActivationReport( eOriginatorType originatorType, 
			String				grabber,
			eActivationType		activationType,
			eMode				mode,			
			int					bitrate,
			String				publishPoint,
			bool				publik,
			eGrabberMode		grabberMode ) : 
		base( NetMessage.ID_GRABBER_ACTIVATION_REPORT, originatorType )
		{
			_grabber			= grabber;
			_activationType		= activationType;
			_mode				= mode;
			_bitrate			= bitrate;
			_publishPoint		= publishPoint;
			_public             = publik;
			_grabberMode		= grabberMode;
		}

		/// <summary>
		/// consturtor used when deserializing the message
		/// </summary>
		public GrabberActivationReport( byte[] msg )
		{			
			DeSerialize( msg );
		}

		#endregion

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
				XmlNode		xmlNode		= null;

				//!!grab
				xmlNode					= xmlDoc.CreateElement("grab");
								xmlNode.InnerText	= _grabber;
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!activ_type
				xmlNode					= xmlDoc.CreateElement("activ_type");
				xmlNode.InnerText				= ((byte)_activationType).ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );


				//!!mode
				xmlNode					= xmlDoc.CreateElement("mode");
				xmlNode.InnerText				= ((byte)_mode).ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!bitrate
				xmlNode					= xmlDoc.CreateElement("bitrate");
				xmlNode.InnerText				= _bitrate.ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!pub_pt
				xmlNode					= xmlDoc.CreateElement("pub_pt");
								xmlNode.InnerText	= _publishPoint;
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!public
				xmlNode					= xmlDoc.CreateElement("public");
								xmlNode.InnerText	= _public.ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!grab_mode
				xmlNode					= xmlDoc.CreateElement("grab_mode");
								xmlNode.InnerText	= ((byte)_grabberMode).ToString();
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

				// Finds the root by the name "data" instead of taking FirstChild, so an XML
				// declaration before the root does no harm.
				XmlNode node		= Util.GetXmlNode( xmlDoc, "data" );

				//!!
				_grabber				= Util.GetXmlNodeData( node, "grab" );
				// Every numeric field falls back to zero when its element is missing, and is cast
				// to its enum without a range check.
				_activationType			= (eActivationType)Util.GetXmlNodeData( node, "activ_type", (byte)eActivationType.local );
				_mode					= (eMode)Util.GetXmlNodeData( node, "mode", (byte)0 );
				_bitrate				= Util.GetXmlNodeData( node, "bitrate", 0 );
				_publishPoint			= Util.GetXmlNodeData( node, "pub_pt" );
				// Written as "True" or "False" by bool.ToString(); a missing element reads as
				// false.
				_public					= Util.GetXmlNodeData( node, "public", false );
				
				//!!Backward compatibility
				//	=> until all dg are upgraded
				_grabberMode			= (eGrabberMode)Util.GetXmlNodeData( node, "grab_mode", (byte)eGrabberMode.web );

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
		/// Grabber address or _grabber:// URI
		/// </summary>
		public String Grabber
		{
			get{ return _grabber; }
		}

		/// <summary>
		/// New activation publll point
		/// </summary>
		public String PublishingPoint
		{
			get{ return _publishPoint; }
		}

		/// <summary>
		/// New activation mode
		/// </summary>
		public eMode Mode
		{
			get{ return _mode; }
		}

		/// <summary>
		/// New activation bitrate
		/// </summary>
		public int Bitrate
		{
			get{ return _bitrate; }
		}

		/// <summary>
		/// New activation type
		/// </summary>
		public eActivationType ActivationType
		{
			get{ return _activationType; }
		}

		/// <summary>
		/// Public session flag
		/// </summary>
		public bool Public
		{
			get{ return _public; }
		}

		/// <summary>
		/// New activation's grabber mode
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
			return string.Format("GrabberActivationReport:{0}; grabber={1}; activation_type={2}; mode={3}; bitrate={4}; pp={5}; public: {6}; grab_mode: {7}",
							base.ToString(),	
							_grabber,
							_activationType,
							_mode, 
							_bitrate,
							_publishPoint,
							_public,
							_grabberMode
				);
		}

		#endregion
	}
}
