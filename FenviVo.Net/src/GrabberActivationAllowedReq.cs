using System;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// This message is sent by a DeviceGrabber to ask permission from admin to be able to stream
	/// It will only be sent when the grabber is in DistributionMode
	/// </summary>
	public partial class GrabberActivationAllowedReq : NetMessage
	{
		#region Member Vars

		/// <summary>
		/// Total session bitrate as given by the sender; nothing here limits its range.
		/// </summary>
		int						_bitrate		= 0;
		Guid					_guid			= Guid.Empty;
		eActivationType			_activationType	= eActivationType.local;
		eGrabberMode			_grabberMode	= eGrabberMode.web;

		#endregion

		#region Ctor/Dtor

		/// <summary>
		/// Constructor used when composing the message to serialize
		/// </summary>
		/// <param name="bitrate"> total session bitrate </param>
		/// <param name="guid"> source guid </param>
		public GrabberActivationAllowedReq( eOriginatorType originatorType, int bitrate, Guid guid, eActivationType activationType, eGrabberMode mode ) :
			base( (ushort)NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_REQ, originatorType )
		{
			_bitrate		= bitrate;
			_guid			= guid;
			_activationType = activationType;
			_grabberMode	= mode;
		}

		/// <summary>
		/// Constructor used when deserializing the message
		/// </summary>
		public GrabberActivationAllowedReq( byte[] msg )
		{			
			DeSerialize( msg );
		}

		#endregion

		/// <summary>
		/// No XmlToData is defined in this file; being partial, the class takes it from its other
		/// part.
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

				//!!bitrate
				xmlNode					= xmlDoc.CreateElement("bitrate");
				xmlNode.InnerText				= _bitrate.ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );
				//!!guid
				xmlNode					= xmlDoc.CreateElement("guid");
				// The guid goes out in upper case so it matches the form used in ToString and in
				// the reply.
				xmlNode.InnerText				= _guid.ToString().ToUpper();
				xmlDoc.DocumentElement.AppendChild( xmlNode );
				//!!activ_type
				xmlNode					= xmlDoc.CreateElement("activ_type");
				// Enums are written as byte values; enum values above 255 would be cut short by
				// the cast.
				xmlNode.InnerText				= ((byte)_activationType).ToString();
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

		#endregion

		#region Properties

		/// <summary>
		/// Total session bitrate. This will be max duple this value than is comming from the grabber to account for extreme cases. 
		/// </summary>
		public int Bitrate
		{
			get{ return _bitrate; }
		}

		/// <summary>
		/// Source guid that identifies the source and session
		/// </summary>
		public Guid Guid
		{
			get{ return _guid; }
		}

		/// <summary>
		/// The new activation type 
		/// </summary>
		public eActivationType ActivationType
		{
			get{ return _activationType; }
		}

		/// <summary>
		/// The operating mode for the grabber.  Does not apply when activartion type is deactivation, instead it can be set to anything. 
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
			return string.Format( "GrabberActivationAllowedReq: {0}, activationType: {1}, guid: {2}, bitrate: {3}, mode: {4}",
				base.ToString(),
				_activationType,
				_guid.ToString().ToUpper(),
				_bitrate,
				_grabberMode
				);
		}

		#endregion
	}
}
