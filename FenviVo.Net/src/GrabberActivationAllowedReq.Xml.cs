/*
 * Parses a UTF-8 XML body into the bitrate, guid, activation type and grabber mode fields,
 * returning false rather than throwing when any step fails.
 */
using System;
using System.Text;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Reading half of GrabberActivationAllowedReq: the reverse of DataToXml.
	/// </summary>
	public partial class GrabberActivationAllowedReq
	{
		#region xml methods

		/// <summary>
		/// Parses XML and inits the instance members
		/// </summary>
		protected bool XmlToData( byte[] raw, int index, int count )
		{
			try
			{
				/* Extract XML*/
				XmlDocument	xmlDoc			= new XmlDocument();
				// With no resolver, loading fetches no external entities or DTDs.
				xmlDoc.XmlResolver			= null;
				String		xmlStr			= Encoding.UTF8.GetString( raw, index, count ); 
				xmlDoc.LoadXml( xmlStr );

				XmlNode node		= Util.GetXmlNode( xmlDoc, "data" );

				//!!
				_bitrate			= Util.GetXmlNodeData( node, "bitrate", (int)0 );
				// Guid text that is not a valid GUID makes this constructor throw, which the catch
				// below turns into a false result.
				_guid				= new Guid( Util.GetXmlNodeData( node, "guid" ) );
				_activationType		= (eActivationType)Util.GetXmlNodeData( node, "activ_type", (byte)0 );
				_grabberMode		= (eGrabberMode)Util.GetXmlNodeData( node, "grab_mode", (byte)0 );

				return true;
			}
			catch( Exception e )
			{
				Console.WriteLine("### "+e.Message);
			}

			return false;
		}

		#endregion
	}
}
