using System;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// A message sent by admin to a DeviceGrabber to tell it if it is allowed to change its activation state.
	/// The grabber must be in DistributionMode.
	/// </summary>
	public partial class GrabberActivationAllowedResp : NetMessage
	{
		#region Member Vars

		eActivationType		_activationType	= eActivationType.local;
		Guid				_guid			= Guid.Empty;
		bool				_allowed		= false;
		String				_reason			= "";
		eGrabberMode		_grabberMode	= eGrabberMode.web;

		#endregion

		#region Ctor/Dtor

		/// <summary>
		/// Constructor used when composing the message to serialize
		/// </summary>
		public GrabberActivationAllowedResp( eOriginatorType originatorType, Guid guid, eActivationType activationType, eGrabberMode mode ) :
			base( (ushort)NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_RESP, originatorType )
		{
			// This constructor always means permission granted, with an empty reason.
			_guid			= guid;
			_activationType	= activationType;
			_grabberMode	= mode;
			_allowed		= true;
		}


		/// <summary>
		/// Constructor used when composing the message to serialize
		/// </summary>
		/// <param name="reason">if allowed is false, this will be the reason</param>
		public GrabberActivationAllowedResp( eOriginatorType originatorType, Guid guid, eActivationType activationType, eGrabberMode mode, String reason ) :
			base( (ushort)NetMessage.ID_GRABBER_ACTIVATION_ALLOWED_RESP, originatorType )
		{
			_guid			= guid;
			_activationType	= activationType;
			_grabberMode	= mode;
			// This constructor always means refused; the reason is what tells the grabber why.
			_allowed		= false;
			_reason			= reason;
		}

		/// <summary>
		/// consturtor used when deserializing the message
		/// </summary>
		public GrabberActivationAllowedResp( byte[] msg )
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

				//!!allowed
				xmlNode					= xmlDoc.CreateElement("allowed");
				// Written as bool.ToString(), so "True" or "False".
				xmlNode.InnerText				= _allowed.ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!reason
				xmlNode					= xmlDoc.CreateElement("reason");
				// A null reason gives an empty "reason" element.
				xmlNode.InnerText				= _reason;
				xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!guid
				xmlNode					= xmlDoc.CreateElement("guid");
				xmlNode.InnerText				= _guid.ToString().ToUpper();
				xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!activ_type
				xmlNode					= xmlDoc.CreateElement("activ_type");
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
		/// The reason wwhy the DeviceGrabber is not allowed to change its activation state to that requested in the request. Only valid if Allowed is false
		/// </summary>
		public String Reason
		{
			get{ return _reason; }
		}

		/// <summary>
		/// If true, the the DeviceGrabber is allowed to change its activation state to that requested in the request, otherwise reason has a description.
		/// </summary>
		public bool Allowed
		{
			get{ return _allowed; }
		}

		/// <summary>
		/// Source guid that identifies the source and session from the original GrabberActivationAllowedReq.
		/// </summary>
		public Guid Guid
		{
			get{ return _guid; }
		}

		/// <summary>
		/// Original grabber activation type.
		/// </summary>
		public eActivationType ActivationType
		{
			get{ return _activationType; }
		}

		/// <summary>
		/// Original grabber operating mode. Does not apply when activartion type is deactivation, instead it can be set to anything.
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
			return string.Format( "GrabberActivationAllowedResp: {0}; allowed: {1}, reason: {2}, guid: {3}, activationType: {4}, mode: {5}",
				base.ToString(),
				_allowed,
				_reason,
				_guid.ToString().ToUpper(),
				_activationType,
				_grabberMode
				);
		}

		#endregion
	}
}
