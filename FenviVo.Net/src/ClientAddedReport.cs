/*
 * Reports an added client by carrying its ClientInfo as the 3-byte NetMessage header followed by
 * UTF-8 XML. DataToXml writes the login, authentication flag, version, IP address and port,
 * originator type, last-seen ticks and an optional tag. XmlToData reads the same elements back to
 * build a new ClientInfo. Serialize joins header and XML, while the byte[] constructor runs
 * DeSerialize, which parses the header in the base class and sets IsValid from XmlToData.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    public class ClientAddedReport : NetMessage
    {
        /// <summary>
        /// Set by the sending constructor or replaced by XmlToData; it stays null when a message
        /// built from bytes fails before the new ClientInfo is assigned.
        /// </summary>
        private ClientInfo _client = null;

        public ClientAddedReport(eOriginatorType originatorType, ClientInfo client) :
            base(NetMessage.ID_CLIENT_ADDED, originatorType)
        {
            _client = client;
        }

        public ClientAddedReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // On success, i is the header length (3). The method returns that start of the XML
            // rather than the message end, or -1 with IsValid left false.
            int i = base.DeSerialize(msg);
            if (i > 0)
            {
                if (msg.Length - i > 0)
                {
                    _isValid = XmlToData(msg, i, msg.Length - i);
                    return i;
                }
            }

            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] baseData = base.Serialize();
            byte[] xmlData = DataToXml();

            byte[] raw = new byte[baseData.Length + xmlData.Length];

            int count = 0;
            Util.CopyArray(baseData, 0, raw, count, baseData.Length);
            count += baseData.Length;

            Util.CopyArray(xmlData, 0, raw, count, xmlData.Length);
            count += xmlData.Length;

            return raw;
        }

        public ClientInfo Client
        {
            get { return _client; }
        }

        public override string ToString()
        {
            return String.Format("ClientAddedReport:{0},client={1}", base.ToString(), _client);
        }

        private byte[] DataToXml()
        {
            byte[] xmlData;

            try
            {

                /* <data>
                     <login>mobile1</login>
                      <auth>true</auth>
                      <version>2.0</version>
                      <ip>
                          <addr></addr>
                          <port>25022</port>
                      </ip>
                      <type>0</type>
                      <last_seen>635424817471531250</last_seen>
                      <tag></tag>
                  </data>
                 */
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));

                XmlNode root = doc.DocumentElement;
                XmlNode node = null;

                node = doc.CreateElement("login");
                node.InnerText = _client.User;
                root.AppendChild(node);

                node = doc.CreateElement("auth");
                // bool.ToString writes True or False; XmlToData reads it back with false as the
                // default argument.
                node.InnerText = _client.Authenticated.ToString();
                root.AppendChild(node);

                node = doc.CreateElement("version");
                node.InnerText = _client.Version.ToString();
                root.AppendChild(node);


                XmlNode ip = doc.CreateElement("ip");
                root.AppendChild(ip);

                node = doc.CreateElement("addr");
                // IPAddress.ToString gives the dotted or colon form that IPAddress.Parse reads
                // back in XmlToData.
                node.InnerText = _client.IP.Address.ToString();
                ip.AppendChild(node);

                node = doc.CreateElement("port");
                node.InnerText = _client.IP.Port.ToString();
                ip.AppendChild(node);

                node = doc.CreateElement("type");
                // The originator type goes out as its numeric byte value, not its name, and is
                // cast back from that byte on receipt.
                node.InnerText = ((byte)_client.Type).ToString();
                root.AppendChild(node);

                node = doc.CreateElement("last_seen");
                // Ticks keep the full DateTime precision, and the DateTime(long) constructor
                // restores them, though the Kind is not carried.
                node.InnerText = _client.LastSeen.Ticks.ToString();
                root.AppendChild(node);
                //add data
                if(_client.Tag != null)
                {
                    // The tag is written through ToString, so on receipt it comes back as a string
                    // rather than as its original type.
                    node = doc.CreateElement("tag");
                    node.InnerText = _client.Tag.ToString();
                    root.AppendChild(node);
                }

                xmlData = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
                xmlData = null;
            }

            return xmlData;
        }

        private bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // Without a resolver, LoadXml does not fetch external resources referenced by the
                // incoming text.
                doc.XmlResolver = null;
                string xml = Encoding.UTF8.GetString(raw, index, count);
                doc.LoadXml(xml);

                // Paths are relative to the data element. The type and last_seen reads pass
                // eOriginatorType.undefined and the current time's ticks as default arguments to
                // GetXmlNodeData. If IPAddress.Parse or int.Parse throws on empty or malformed
                // text, control goes to the catch, which returns false.
                _client = new ClientInfo(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(Util.GetXmlNodeData(doc.DocumentElement, "ip/addr")),
                                                int.Parse(Util.GetXmlNodeData(doc.DocumentElement, "ip/port"))),
                                (eOriginatorType)Util.GetXmlNodeData(doc.DocumentElement, "type", (byte)eOriginatorType.undefined),
                                new DateTime(Util.GetXmlNodeData(doc.DocumentElement, "last_seen", DateTime.Now.Ticks)),
                                Util.GetXmlNodeData(doc.DocumentElement, "login"));
                // Authenticated, Tag and Version are not constructor arguments, so they are set on
                // the new ClientInfo afterward.
                _client.Authenticated = Util.GetXmlNodeData(doc.DocumentElement, "auth", false);
                // An empty string for tag is stored as null, which mirrors DataToXml omitting the
                // element when Tag is null.
                _client.Tag = ((Util.GetXmlNodeData(doc.DocumentElement, "tag").Equals(""))? null : 
                                (object)Util.GetXmlNodeData(doc.DocumentElement, "tag"));
                // new Version throws on text it cannot parse, such as an empty string. The catch
                // then returns false, with _client already replaced by the new object.
                _client.Version = new Version(Util.GetXmlNodeData(doc.DocumentElement, "version"));

                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
                return false;
            }
        }
    }
}
