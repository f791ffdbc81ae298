/*
 * Reports a queue size as a small UTF-8 XML body after the message header. Serialize builds the
 * XML through DataToXml and appends it to the header from base.Serialize. The received constructor
 * hands every byte after the header to XmlToData, which parses the document and reads the size
 * element.
 */
using System;
using FenviVo.Generic;
using FenviVo.Common;
using System.Xml;
using System.Text;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for OutQueueSizeReport.
	/// </summary>
	public class OutQueueSizeReport : NetMessage
	{
		/// <summary>
		/// Stays 0 on a received message until XmlToData reads the size element.
		/// </summary>
		private int _size = 0;

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public OutQueueSizeReport(eOriginatorType originatorType, int size) : base(NetMessage.ID_OUT_QUEUE_SIZE_REPORT, originatorType)
		{
			_size = size;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public OutQueueSizeReport(byte[] msg)
		{
			DeSerialize(msg);
		}

		/// <summary>
		/// Validate and deserialize incoming message
		/// </summary>
		/// <param name="msg"></param>
		/// <returns>index after just deserialized data or less than 0 if data deserialized is not valid</returns>
        protected override int DeSerialize(byte [] msg)
        {
            int index = base.DeSerialize(msg);
            if((index > 0) && ((msg.Length - index) > 0))
            {
                // A body that fails to parse still returns the header's index but leaves the
                // message invalid. In both cases the index returned is where the XML starts, not
                // where it ends.
                _isValid = XmlToData(msg, index, msg.Length - index);
                return index;
            }
            return -1;
        }
		/// <summary>
		/// Serialize message to send
		/// </summary>
		/// <returns>null if can't serialize</returns>
        public override byte[] Serialize()
        {
            byte[] src = base.Serialize();
            byte[] data = DataToXml();
            byte[] res = new byte[src.Length + data.Length];
            int index = 0;
            Util.CopyArray(src, 0, res, index, src.Length);
            index += src.Length;
            Util.CopyArray(data, 0, res, index, data.Length);
            index += data.Length;
            return res;
		}

        #region Support
        protected byte[] DataToXml()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // For a size of 42, the finished document is <data><size>42</size></data>, which
                // is 28 bytes of UTF-8.
                doc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));

                XmlNode node = doc.CreateElement("size");
                node.InnerText = _size.ToString();
                doc.DocumentElement.AppendChild(node);

                return Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
                return null;
            }
        }
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, the parser fetches no external resources named in the
                // received text.
                doc.XmlResolver = null;
                string s = Encoding.UTF8.GetString(raw, index, count);
                doc.LoadXml(s);
                // Reads the size element under the root. Any exception from decoding or parsing is
                // logged and turns into a false result.
                _size = Util.GetXmlNodeData(doc.DocumentElement, "size", 0);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            return false;
        }
        #endregion

		public int Size
		{
			get
			{
				return _size;
			}
        }

		public override string ToString()
		{
			return string.Format("OutQueueSizeReport:{0};size={1}", base.ToString(), _size);
		}
	}
}
