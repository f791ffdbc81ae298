/*
 * Asks for the local station parameters with a message whose body is only an empty data element
 * after the shared header. Serialize joins base.Serialize's header with the bytes from DataToXml.
 * On receipt, the byte-array constructor runs DeSerialize, which accepts the header through the
 * base and then only checks that the remaining bytes parse as XML.
 */
using FenviVo.Common;
using FenviVo.Generic;
using System;
using System.Xml;

namespace FenviVo.Net
{
    /// <summary>
    /// LocalStationsParametersReq message
    /// </summary>
    public class LocalStationsParametersReq : NetMessage
    {
        /// <summary>
        /// Message type 46 on the wire; the request body is an empty data element.
        /// </summary>
        public LocalStationsParametersReq(eOriginatorType originatorType)
            : base(NetMessage.ID_LOCAL_STATION_PARAMETERS_REQ, originatorType)
        {
        }

        public LocalStationsParametersReq(byte[] msg)
        {
            // The return value is discarded; _isValid holds the outcome of the parse.
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // A positive return from the base is the offset of the body; any other value means the
            // header was rejected.
            int index = base.DeSerialize(msg);

            if (index > 0)
            {
                // A header-only message returns -1, because Serialize always appends the empty
                // data element.
                if (msg.Length - index > 0)
                {
                    // Example: with a 12-byte header, the 13-byte <data></data> body makes a
                    // 25-byte message, and XmlToData reads 13 bytes from offset 12.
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

            // The header comes first and the body follows directly, with no length field between
            // them.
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
                // No parameters go in the body; the message type in the header identifies the
                // request.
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
        /// Validity means only that the payload is well-formed XML; nothing is read from it.
        /// </summary>
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                string str = System.Text.UTF8Encoding.UTF8.GetString(raw, index, count);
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
            // Only the base header's text follows the label.
            return String.Format("LocalStationsParametersReq:{0}", base.ToString());
        }
    }
}
