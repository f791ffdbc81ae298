/*
 * Carries a list of LocalStationParameters after the common NetMessage header, encoded as a UTF-8
 * XML document whose root is data and whose children are written by each item's ToXmlNode.
 * Serialize appends that XML text right after the bytes from base.Serialize. The byte[]
 * constructor runs DeSerialize, which lets the base consume the header and hands the rest to
 * XmlToData to rebuild the list. The XML body has no length prefix, so it runs to the end of the
 * buffer.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	public class LocalStationsParametersResp2 : NetMessage
	{
		/// <summary>
		/// Holds LocalStationParameters items, filled by the first constructor or by XmlToData and
		/// handed out as is by Parameters.
		/// </summary>
		private ArrayList _params = new ArrayList();

		#region Constructors

		public LocalStationsParametersResp2(eOriginatorType originatorType, ArrayList paramz): 
			base(NetMessage.ID_LOCAL_STATION_PARAMETERS_RESP_2, originatorType)
		{
			// AddRange copies the caller's items into this message's own list, so later adds or
			// removes on paramz do not change it.
			_params.AddRange(paramz);
		}

		public LocalStationsParametersResp2(byte[] msg)
		{
			DeSerialize(msg);
		}

		#endregion 
		#region Public methods

		protected override int DeSerialize(byte[] msg)
		{
			int ind = base.DeSerialize(msg);

			// A header with no bytes after it yields -1. Otherwise the return value is the
			// header's end offset, not the end of the XML, and validity comes only from XmlToData.
			if (ind > 0 && msg.Length-ind > 0)
			{
				_isValid = XmlToData(msg, ind, msg.Length-ind);
				return ind;
			}
			else
			{
				return -1;
			}
		}

		public override byte[] Serialize()
		{
			byte[] msgBase = base.Serialize();
			byte[] msgXml =  DataToXml();

			byte[] msg = new byte[msgBase.Length + msgXml.Length];
			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;
			
			Util.CopyArray(msgXml, 0, msg, ind, msgXml.Length);
			ind += msgXml.Length;

			return msg;	
		}

		#endregion 
		#region Protected methods

		protected byte[] DataToXml()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));

				foreach (LocalStationParameters prm in _params)
					prm.ToXmlNode(doc, doc.DocumentElement);

				// The document is loaded from bare element text with no XML declaration, so the
				// body starts directly with the data element.
				return System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);
			}
			catch (Exception e)
			{
				Console.WriteLine("### " + e.Message);
				return null;
			}
		}

		protected bool XmlToData(byte[] raw, int index, int count)
		{
			try
			{
				string msg = System.Text.Encoding.UTF8.GetString(raw, index, count);
				XmlDocument doc = new XmlDocument(); 
				// A null resolver stops LoadXml from fetching any external DTD or entity the text
				// refers to.
				doc.XmlResolver = null;
				doc.LoadXml(msg); 

				// The path is absolute, so it is matched from the document root whichever node it
				// is called on; only local_station_params elements directly under data are taken.
				XmlNodeList node_lst = doc.FirstChild.SelectNodes("/data/local_station_params");

				foreach (XmlNode node in node_lst)
				{
					LocalStationParameters oneItem = new LocalStationParameters(node.OuterXml);
					// Items whose IP is empty are dropped silently and do not make the message
					// invalid.
					if (oneItem.IP.Length > 0)
					{
						_params.Add(oneItem);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("### " + e.Message);
			}
			return false;
		}

		#endregion
		#region Public properties

		public ArrayList Parameters
		{
			// Returns the live list, so changes made through it show up in a later Serialize.
			get { return _params; }
		}

		#endregion
		#region Overrides

		public override string ToString()
		{
			return "LocalStationsParametersResp2:" + base.ToString() + ";params=" + _params.Count;
		}

		#endregion
	}
}
