using System;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// This message contains the presence server IP address and connection settings.
	/// This msg is sent in response to a GetPresenceServerSettingsReq msg.
	/// </summary>
	public class GetPresenceServerSettingsResp : NetMessage
	{
		#region Member Vars
		
		/// <summary>
		/// Null after the byte constructor if parsing fails; callers should check validity before
		/// reading Settings.
		/// </summary>
		PresenceServerSettings _settings	= null; //! The presence server connection settings

		#endregion

		#region Ctor/Dtor

		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public GetPresenceServerSettingsResp( eOriginatorType originatorType, PresenceServerSettings settings ) :
			base( NetMessage.ID_GET_PRESENCE_SERVER_SETTINGS_RESP, originatorType )
		{
			_settings = settings;
		}

		public GetPresenceServerSettingsResp( byte[] msg )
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
			FenviVo.Generic.Util.CopyArray( msgHeader, 0, msg, cnt, msgHeader.Length );
			cnt					+= msgHeader.Length;
			FenviVo.Generic.Util.CopyArray( msgBody, 0, msg, cnt, msgBody.Length );
			cnt					+= msgBody.Length;

			return msg;
		}

		#region Properties

		/// <summary>
		/// Returns the presence server settings that were attached to this msg.
		/// </summary>
		public PresenceServerSettings Settings
		{
			get{ return _settings; }
		}

		#endregion

		#region ToString() Override

		/// <summary>
		/// Overridden to print a meaningful description
		/// </summary>
		public override string ToString()
		{
			return string.Format("GetPresenceServerSettingsResp:{0},settings={1}",
					base.ToString(),
					_settings
				);
		}

		#endregion

		#region xml methods

		/// <summary>
		/// Composes XML that represents the msg content and returns it
		/// </summary>
		byte[] DataToXml()
		{
			try
			{
				/*	ComposeXML	*/
				XmlDocument	xmlDoc		= new XmlDocument();
				// This body uses "presence_server" as its root, not "data", and the settings write
				// their own elements under it.
				xmlDoc.LoadXml( string.Format("<{0}></{1}>", "presence_server", "presence_server" ) );

				// A null _settings throws here, and Serialize then fails on the null body.
				_settings.ToXmlNode( xmlDoc, xmlDoc.DocumentElement );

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
		bool XmlToData( byte[] raw, int index, int count )
		{
			try
			{
				/* Extract XML*/
				String		xmlStr			= Encoding.UTF8.GetString( raw, index, count ); 

				XmlDocument	xmlDoc	        = new XmlDocument();	
				xmlDoc.XmlResolver			= null;
				xmlDoc.LoadXml(xmlStr);

				// The empty-string argument is replaced by whatever LoadFromXml reads; its result
				// alone decides validity.
				_settings					= new PresenceServerSettings("");
				// InnerXml hands over the parsed document text, without an XML declaration.
				return _settings.LoadFromXml(xmlDoc.InnerXml);
			}
			catch( Exception e )
			{
				Console.WriteLine( "### " + e.Message );
			}
			
			return false;
		}

		#endregion
	}
}
