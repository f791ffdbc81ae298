/*
 * Carries a list of client entries between peers, each a login, an IP endpoint, an originator type
 * and a last-seen time, as the base header followed by a UTF-8 XML body. The first constructor
 * keeps the caller's list for sending, and Serialize appends the XML built by ClientListToXml to
 * the header bytes. The byte constructor runs DeSerialize, which reads the header through the base
 * class and hands the rest of the bytes to XmlToClientList. The message is valid only when that
 * whole body parses.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Net
{
    public class UserGrabberListResp : NetMessage
    {
        /// <summary>
        /// Null until a constructor sets it, and null again after a received body cannot be read.
        /// </summary>
        private ArrayList _clientList = null;

        public UserGrabberListResp(eOriginatorType originatorType, ArrayList clientList)
            : base(NetMessage.ID_USER_GRABBER_LIST_RESP, originatorType)
        {
            // The list is stored by reference, so entries the caller adds later are written by
            // Serialize.
            _clientList = clientList;
        }

        public UserGrabberListResp(byte[] msg)
        {
            this.DeSerialize(msg);
        }

        /// <summary>
        /// Returns the header length on success, or -1 when the header fails or no XML body follows
        /// it. A body that fails to parse yields a null list and an invalid message.
        /// </summary>
        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);
            // index is the header length, so msg.Length - index is the body size. For a 40-byte
            // message with a 12-byte header, the XML is bytes 12 to 39, a count of 28.
            if (index > 0 && msg.Length - index > 0)
            {
                _clientList = this.XmlToClientList(msg, index, msg.Length - index);
                _isValid = (null != _clientList);
                return index;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            // The header bytes are followed directly by the XML bytes, with no length field
            // between them. A 12-byte header and a 30-byte body give a 42-byte array with the XML
            // at offset 12.
            byte[] data1 = base.Serialize();
            byte[] data2 = this.ClientListToXml();
            byte[] result = new byte[data1.Length + data2.Length];
            int index = 0;
            Util.CopyArray(data1, 0, result, index, data1.Length);
            index += data1.Length;
            Util.CopyArray(data2, 0, result, index, data2.Length);
            index += data2.Length;
            return (result);
        }

        public ArrayList ClientList
        {
            get
            {
                return (_clientList);
            }
        }

        public override string ToString()
        {
            // A null list, as after a byte message with no body, counts as 0.
            return (String.Format("UserGrabberListResp:{0},grabbers={1}", base.ToString(), (null == _clientList) ? 0 : _clientList.Count));
        }

        private byte[] ClientListToXml()
        {
            try
            {
                XmlDocument xmlDoc;
                XmlElement childNode;
                XmlNode node;
                XmlNode subNode;

                xmlDoc = new XmlDocument();
                // Starts from an empty CLIENT_LIST root so each entry becomes a CLIENT child,
                // which is the path XmlToClientList selects.
                xmlDoc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_CLIENT_LIST, Xml.NODE_CLIENT_LIST));
                foreach (ClientInfo info in _clientList)
                {
                    childNode = xmlDoc.CreateElement(Xml.NODE_CLIENT);
                    xmlDoc.DocumentElement.AppendChild(childNode);

                    // node keeps hold of the CLIENT element while childNode is reused for each
                    // field below it.
                    node = childNode;

                    childNode = xmlDoc.CreateElement(Xml.NODE_LOGIN);
                    childNode.InnerText = info.User;
                    node.AppendChild(childNode);

                    subNode = xmlDoc.CreateElement(Xml.NODE_IP);
                    node.AppendChild(subNode);
                    childNode = xmlDoc.CreateElement(Xml.NODE_ADDRESS);
                    childNode.InnerText = info.IP.Address.ToString();
                    subNode.AppendChild(childNode);
                    childNode = xmlDoc.CreateElement(Xml.NODE_PORT);
                    childNode.InnerText = info.IP.Port.ToString();
                    subNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement(Xml.NODE_TYPE);
                    // The type goes out as its numeric byte value, not the enum name, which is why
                    // the reader casts the parsed number back.
                    childNode.InnerText = ((byte)info.Type).ToString();
                    node.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement(Xml.NODE_LAST_SEEN);
                    // Ticks hold the whole DateTime as one integer, and new DateTime(ticks) on the
                    // reading side restores it, though its Kind comes back as Unspecified.
                    childNode.InnerText = info.LastSeen.Ticks.ToString();
                    node.AppendChild(childNode);
                }

                return (System.Text.Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads every CLIENT under the CLIENT_LIST root. A missing or bad address or port throws,
        /// and the catch then returns null.
        /// </summary>
        public ArrayList XmlToClientList(byte[] raw, int index, int count)
        {
            ArrayList clientList = new ArrayList();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Keeps the parser from fetching external DTDs or entities named in the received
                // XML.
                xmlDoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xmlDoc.LoadXml(xml);

                // Only CLIENT elements directly under a CLIENT_LIST root are read, so a body with
                // some other root gives an empty list that still counts as valid.
                XmlNodeList nodes = xmlDoc.SelectNodes("/" +
                    Xml.NODE_CLIENT_LIST + "/" + Xml.NODE_CLIENT);
                foreach (XmlNode node in nodes)
                {
                    // ADDRESS and PORT under IP form the endpoint. TYPE is given
                    // eOriginatorType.undefined as its fallback, and LAST_SEEN the current time.
                    clientList.Add(new ClientInfo(
                        new IPEndPoint(
                        IPAddress.Parse(Util.GetXmlNodeData(node, Xml.NODE_IP + "/" + Xml.NODE_ADDRESS)),
                        Int32.Parse(Util.GetXmlNodeData(node, Xml.NODE_IP + "/" + Xml.NODE_PORT))),
                        (eOriginatorType)Util.GetXmlNodeData(node, Xml.NODE_TYPE, (byte)eOriginatorType.undefined),
                        new DateTime(Util.GetXmlNodeData(node, Xml.NODE_LAST_SEEN, DateTime.Now.Ticks)),
                        Util.GetXmlNodeData(node, Xml.NODE_LOGIN)));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                // Any failure drops the whole list, including entries already read, so DeSerialize
                // marks the message invalid.
                clientList = null;
            }
            return clientList;
        }
    }
}
