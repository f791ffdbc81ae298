using System;
using System.Net;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// This message contains the `external' IP and port from which `this' computer is seen to come from.
	/// This value is added to the response by a proxy server, once receiving it it the original client.
	/// Message is sent by a general proxy server in response to an ExternalIpReq msg.
	/// </summary>
	public class ExternalIpResp : NetMessage
	{
		#region	Member Vars
		
		IPEndPoint		_externalIP	= null;		//! The `external' IP address\port

		#endregion

		#region Ctor/Dtor

		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public ExternalIpResp( eOriginatorType originatorType, IPEndPoint externalIP ) :
			base( NetMessage.ID_EXTERNAL_IP_RESP, originatorType )
		{
			// Must not be null when Serialize is called; DataToXml reads its Address and Port.
			_externalIP = externalIP;
		}

		/// <summary>
		/// consturtor 
		/// </summary>
		public ExternalIpResp( byte[] msg )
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
			
			// A header with nothing after it is rejected and leaves the endpoint null.
			if(  msg.Length - ret > 0 )
			{
				_isValid = XmlToData( msg, ret, msg.Length - ret );
				return ret;
			}
			else
				return -1;
		}

		public override byte[] Serialize()
		{
			byte[] msgHeader = base.Serialize();
			byte[] msgBody	= DataToXml();

			byte[] msg = new byte[msgHeader.Length + msgBody.Length];
			int cnt = 0;
			Util.CopyArray( msgHeader, 0, msg, cnt, msgHeader.Length );
			cnt += msgHeader.Length;
			Util.CopyArray( msgBody, 0, msg, cnt, msgBody.Length );
			cnt += msgBody.Length;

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
				XmlNode		xmlNode		= null;

				// Address and port sit under an "ip" element so the reader can find them by the
				// paths "ip/addr" and "ip/port".
				XmlNode		top			= xmlDoc.CreateElement( "ip" );
								xmlDoc.DocumentElement.AppendChild( top );

				//!!address.
				xmlNode					= xmlDoc.CreateElement("addr");
								xmlNode.InnerText		= _externalIP.Address.ToString();
								top.AppendChild( xmlNode );

				//!!port.
				xmlNode					= xmlDoc.CreateElement("port");
								// The port is written in decimal, for example 8080 becomes "8080",
								// and int.Parse reads it back.
								xmlNode.InnerText		= _externalIP.Port.ToString();
								top.AppendChild( xmlNode );

				return Encoding.UTF8.GetBytes( xmlDoc.OuterXml );
			}
			catch( Exception e )
			{
				Console.WriteLine("### " + e.Message );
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

				XmlNode node 		= xmlDoc.FirstChild;

				//!!ip.addr,ip.port
				_externalIP			= new IPEndPoint( IPAddress.Parse( Util.GetXmlNodeData( node, "ip/addr" ) ), int.Parse( Util.GetXmlNodeData( node, "ip/port" ) ) );

				return true;
			}
			catch( Exception e )
			{
				Console.WriteLine("### " + e.Message );
			}
			
			return false;
		}

		#endregion

		#region Properties
		
		/// <summary>
		/// Returns the external IP address\port
		/// </summary>
		public IPEndPoint ExternalIP
		{
			get{ return _externalIP; }
		}

		#endregion

		#region ToString() Override

		/// <summary>
		/// Overridden to print a meaningful description
		/// </summary>
		public override string ToString()
		{
			return string.Format("ExternalIpResp:{0}:ext_ip={1}",
				base.ToString(),
				_externalIP );
		}

		#endregion
	}
}
