using System;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// This message is sent in response to any client request message that could not be handled successfully.
	/// It contains an error type and a description of the problem that occured.
	/// </summary>
	public class ErrorResp : NetMessage
	{
		#region	Member Vars
		
		/// <summary>
		/// Set by the description-only constructor; it keeps eCommon unless a type is given.
		/// </summary>
		eErrorType	_type			= eErrorType.eCommon;
		string		_description	= "";

		#endregion

		#region Ctor/Dtor

		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public ErrorResp( eOriginatorType originatorType, String description ) :
			base( NetMessage.ID_ERROR_RESP, originatorType )
		{
			// Passing null here gives an empty "descr" element once serialized.
			_description = description;
		}

		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public ErrorResp( eOriginatorType originatorType, eErrorType type ) : 
			base( NetMessage.ID_ERROR_RESP, originatorType )
		{
			_type = type;
		}

		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public ErrorResp( eOriginatorType originatorType, eErrorType type, String description ) : 
			base( NetMessage.ID_ERROR_RESP, originatorType )
		{
			_type			= type;
			_description	= description;
		}

		/// <summary>
		/// consturtor used when deserializing the message
		/// </summary>
		public ErrorResp( byte[] msg )
		{			
			DeSerialize( msg );
		}

		#endregion

		protected override int DeSerialize( byte[] msg )
		{
			int ret = base.DeSerialize( msg );
			// A header that base.DeSerialize cannot read gives zero or less; the body is then
			// never parsed and _isValid is left as it was.
			if( ret <= 0 )
				return -1;

			// ret is the header length, so the XML body is everything after it; a header with no
			// body counts as a failed read.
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
				XmlDocument	xmlDoc			= new XmlDocument();
				// The root element is always "data"; the reader below takes the first child of the
				// document as that root.
				xmlDoc.LoadXml( string.Format("<{0}></{1}>", "data", "data" ) );
				XmlNode	xmlNode		= null;

				//!!type
				xmlNode					= xmlDoc.CreateElement("type");
								// The type goes out as its byte value, not its name, so the reader
								// can cast it straight back.
								xmlNode.InnerText	= ((byte)_type).ToString();
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				//!!descr
				xmlNode					= xmlDoc.CreateElement("descr");
								xmlNode.InnerText	= _description;
								xmlDoc.DocumentElement.AppendChild( xmlNode );

				return Encoding.UTF8.GetBytes( xmlDoc.OuterXml );
			}
			catch( Exception e )
			{
				// Errors are only written to the console; a null body makes Serialize fail when it
				// reads msgBody.Length.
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
				// With no resolver, the body cannot make the parser fetch external entities or
				// DTDs.
				xmlDoc.XmlResolver			= null;
				String		xmlStr			= Encoding.UTF8.GetString( raw, index, count ); 
				xmlDoc.LoadXml( xmlStr );

				// FirstChild is the root only when the body has no XML declaration in front of it,
				// which DataToXml never writes.
				XmlNode node		= xmlDoc.FirstChild;

				// A missing "type" element falls back to eCommon.
				_type				= (eErrorType)Util.GetXmlNodeData( node, "type", (byte)eErrorType.eCommon );
				_description		= Util.GetXmlNodeData( node, "descr" ); 
			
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
		/// Returns the error type detected by the sender
		/// </summary>
		public eErrorType Type
		{
			get{ return _type; }
		}

		/// <summary>
		/// Returns the description of the error
		/// </summary>
		public String Description
		{
			get{ return _description; }
		}

		#endregion

		#region ToString() Override

		/// <summary>
		/// Overridden to print a meaningful description
		/// </summary>
		public override string ToString()
		{
			return string.Format("ErrorResp:{0}:type={1}:description={2}",
				base.ToString(),
				_type,
				_description );
		}

		#endregion
	}
}
