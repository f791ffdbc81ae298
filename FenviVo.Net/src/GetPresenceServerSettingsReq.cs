using System;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// This message is sent by a monitor application, asking the admin to return the assigned presence server settings.
	/// </summary>
	public class GetPresenceServerSettingsReq : NetMessage
	{
		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public GetPresenceServerSettingsReq( eOriginatorType originatorType ) :
			base( NetMessage.ID_GET_PRESENCE_SERVER_SETTINGS_REQ, originatorType )
		{
		}

		/// <summary>
		/// consturtor used when deserializing the message
		/// </summary>
		public GetPresenceServerSettingsReq( byte[] msg )
		{			
			DeSerialize( msg );
		}

		/// <summary>
		/// The body must be present even though it carries no fields; without it the message counts
		/// as invalid.
		/// </summary>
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

		protected byte[] DataToXml()
		{
			try
			{
				/*	ComposeXML	*/
				XmlDocument	xmlDoc		= new XmlDocument();
				// An empty "data" root is still sent so that the body is never empty and
				// DeSerialize on the far side accepts it.
				xmlDoc.LoadXml( string.Format("<{0}></{1}>", "data", "data" ) );
			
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
				// The body is only decoded, never parsed, so any body content after the header is
				// accepted as valid.
				String		xmlStr			= Encoding.UTF8.GetString( raw, index, count ); 
			
				return true;
			}
			catch( Exception e )
			{
				Console.WriteLine( "### "+e.Message );
			}
		
			return false;
		}

		#region ToString() Override

		/// <summary>
		/// Overridden to print a meaningful description
		/// </summary>
		public override string ToString()
		{
			return string.Format("GetPresenceServerSettingsReq:{0}",
				base.ToString()
				);
		}

		#endregion
	}
}
