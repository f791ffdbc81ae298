/*
 * Carries a status request that names a user login and the originator's IP endpoint, encoded as
 * XML after the shared message header. Senders use the three-argument constructor and call
 * Serialize, which joins base.Serialize's header with the UTF-8 bytes from DataToXml. Receivers
 * pass raw bytes to the byte-array constructor, whose DeSerialize lets the base parse the header
 * and hands the remaining bytes to XmlToData. Both sides use the same layout: a data root holding
 * login, and an ip element with addr and port children. Either path leaves the fields readable
 * through the properties.
 */
using System;
using System.Net;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// GrabberStatusReq message
    /// </summary>
    public class GrabberStatusReq : NetMessage
    {

        #region Member Variables

        /// <summary>
        /// Null until the sending constructor sets it or a parse succeeds; DataToXml and ToString
        /// both read it.
        /// </summary>
        private IPEndPoint _originatorIP = null;
        private String _user = "";

        #endregion

        /// <summary>
        /// Message type 4 on the wire.
        /// </summary>
        public GrabberStatusReq(eOriginatorType originatorType, String user, IPEndPoint originatorIP)
            : base(NetMessage.ID_GRABBER_STATUS_REQ, originatorType)
        {
            _originatorIP = originatorIP;
            _user = user;
        }

        public GrabberStatusReq(byte[] msg)
        {
            // The offset DeSerialize returns is discarded here, so a caller learns whether parsing
            // worked only from the _isValid field.
            DeSerialize(msg);
        }        

        protected override int DeSerialize(byte[] msg)
        {
            // A positive index is taken as the offset where the XML payload starts; any other
            // value means the header was not accepted and the payload is not read.
            int index = base.DeSerialize(msg);

            if (index > 0)
            {
                if (msg.Length - index > 0)
                {
                    // Example: a 40-byte message whose header ends at index 12 passes 28 bytes,
                    // starting at offset 12, to the parser.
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

            // The buffer is the header followed directly by the payload; a 12-byte header and an
            // 80-byte payload give 92 bytes.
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
                xdoc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));
               
                // login
                XmlNode node = xdoc.CreateElement("login");
                node.InnerText = _user;
                xdoc.DocumentElement.AppendChild(node);

                // originator
                XmlNode root = xdoc.CreateElement("ip");
                // The ip element is attached before its children are built, so addr and port end
                // up at /data/ip/addr and /data/ip/port, the paths XmlToData reads.
                xdoc.DocumentElement.AppendChild(root);

                node = xdoc.CreateElement("addr");
                // The endpoint must be non-null here; otherwise the exception is caught and the
                // payload becomes null.
                node.InnerText = _originatorIP.Address.ToString();
                root.AppendChild(node);

                node = xdoc.CreateElement("port");
                node.InnerText = _originatorIP.Port.ToString();
                root.AppendChild(node);

               return System.Text.UTF8Encoding.UTF8.GetBytes(xdoc.OuterXml);
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses absolute XPath under the data root, so a payload with a different root element
        /// yields no values.
        /// </summary>
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                String str = System.Text.UTF8Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(str);

                // Login is stored as text without further parsing, so unlike addr and port it
                // cannot fail the message.
                _user = Util.GetXmlNodeData(xdoc, "/data/login");

                // Address and port are both required: a missing or malformed value throws, is
                // logged, and the message is marked invalid.
                _originatorIP = new IPEndPoint(IPAddress.Parse(
                    Util.GetXmlNodeData(xdoc, "/data/ip/addr")), 
                    int.Parse(Util.GetXmlNodeData(xdoc, "/data/ip/port")));

                return true;
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
            }

            return false;
        }

        public IPEndPoint OriginatorIP
        {
            get { return _originatorIP; }
        }

        public String User
        {
            get { return _user; }
        }

        public override string ToString()
        {
            // The endpoint is formatted with IPEndPoint's own text form, the address followed by
            // the port.
            return String.Format("GrabberStatusReq:{0};originator_ip={1};user={2}",
                base.ToString(),
                _originatorIP,
                _user);
        }
    }
}
