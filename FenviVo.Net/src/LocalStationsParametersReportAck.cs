/*
 * Acknowledges a local station parameters report with a message whose body is only an empty data
 * element after the shared header. Serialize appends the bytes from DataToXml to base.Serialize's
 * header. On receipt, the byte-array constructor runs DeSerialize, which lets the base parse the
 * header and then passes any remaining bytes to XmlToData only to confirm that they are
 * well-formed XML.
 */
using FenviVo.Common;
using FenviVo.Generic;
using System;
using System.Xml;

namespace FenviVo.Net
{
    /// <summary>
    /// LocalStationsParametersReportAck message
    /// </summary>
    public class LocalStationsParametersReportAck : NetMessage
    {
        /// <summary>
        /// Message type 45 on the wire; the acknowledgement carries no fields, only an empty data
        /// element.
        /// </summary>
        public LocalStationsParametersReportAck(eOriginatorType originatorType)
            : base(NetMessage.ID_LOCAL_STATION_PARAMETERS_REPORT_ACK, originatorType)
        {
        }

        public LocalStationsParametersReportAck(byte[] msg)
        {
            // The offset DeSerialize returns is discarded; the outcome is kept in _isValid.
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // A positive index is the offset where the body starts; any other value leaves the
            // message unparsed.
            int index = base.DeSerialize(msg);

            if (index > 0)
            {
                // An empty body is still sent, so a message with header alone is rejected as -1
                // here.
                if (msg.Length - index > 0)
                {
                    _isValid = XmlToData(msg, index, (msg.Length - index));
                    return index;
                }
            }

            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] head = base.Serialize();
            byte[] data = DataToXml();

            // The body is the fixed text <data></data>, 13 bytes in UTF-8, so the buffer is the
            // header length plus 13.
            byte[] buf = new byte[head.Length + data.Length];
            int i = 0;

            Util.CopyArray(head, 0, buf, i, head.Length);
            i += head.Length;

            Util.CopyArray(data, 0, buf, i, data.Length);
            i += data.Length;

            return buf;
        }

        protected byte[] DataToXml()
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // Nothing is added to the root, because the message type in the header is what
                // carries the meaning.
                xdoc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));
                   
                return System.Text.UTF8Encoding.UTF8.GetBytes(xdoc.OuterXml);
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
                return null;
            }   
        }

        /// <summary>
        /// Succeeds for any well-formed XML; the content is not inspected.
        /// </summary>
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                String str = System.Text.UTF8Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(str);                
                return true;
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
            }

            return false;
        }

        public override string ToString()
        {
            // Only the base header's text follows the label, since this message has no fields of
            // its own.
            return String.Format("LocalStationsParametersReportAck:{0}", base.ToString());
        }
    }
}
