/*
 * Defines network messages that share one layout: a header written and read by the NetMessage
 * base, followed by a UTF-8 XML body that makes up the rest of the packet. Serialize joins the
 * base header bytes and the body bytes, and the byte-array constructors call DeSerialize. That
 * method lets the base parse the header, then passes every remaining byte to the class's own XML
 * reader. Each class's writer and reader must agree on the root and element names, because the
 * reader finds values by path. Writers return null on any exception, and readers signal failure
 * through a false result or a null list that becomes _isValid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using FenviVo.Generic;
using System.Net;
using FenviVo.Common;
using System.Xml;

namespace FenviVo.Net
{
    #region Public Active Cam List Request
    /// <summary>
    /// Requests the public active camera list. The body is XML holding the login, the originator
    /// endpoint and the grabber mode.
    /// </summary>
    public class PublicActiveCamListReq : NetMessage
    {
        /// <summary>
        /// Endpoint of the requester, sent as the addr and port children of ip. It stays null until
        /// the sending constructor sets it or a parse reaches the endpoint step.
        /// </summary>
        private IPEndPoint _originatorIP = null;
        /// <summary>
        /// Login carried in the login element. The empty default means a message whose parse fails
        /// early reports an empty user rather than null.
        /// </summary>
        private String _user = "";
        /// <summary>
        /// Starts at web, the same value XmlToData falls back to when grab_mode is absent.
        /// </summary>
        private eGrabberMode _mode = eGrabberMode.web;

        /// <summary>
        /// Sending-side constructor. The base gets the message ID that identifies this type on the
        /// wire. The values are stored unchecked and are only read when Serialize builds the XML.
        /// </summary>
        public PublicActiveCamListReq(eOriginatorType originatorType, String user, eGrabberMode mode, IPEndPoint originatorIP)
            : base(NetMessage.ID_PUBLIC_ACTIVE_CAM_LIST_REQ, originatorType)
        {
            _originatorIP = originatorIP;
            _user = user;
            _mode = mode;
        }
        /// <summary>
        /// Receiving-side constructor. Every field, header ones included, comes from parsing msg,
        /// so callers should inspect _isValid before using the properties.
        /// </summary>
        public PublicActiveCamListReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // The base returns the offset of the first body byte. The check below treats zero or
            // less as a header failure.
            int index = base.DeSerialize(msg);

            // A header-only packet has no body and is rejected here rather than handed to the XML
            // parser. For example, a 20-byte message whose header ends at 12 passes bytes 12 to
            // 19, a count of 8.
            if ((index > 0) && ((msg.Length - index) > 0))
            {
                // Returns the header end, not the body end, even on success; _isValid carries the
                // parse result.
                _isValid = XmlToData(msg, index, msg.Length - index);
                return index;
            }
            else
            {
                // The -1 result means the header or body was missing, and _isValid is not set on
                // this path.
                return -1;
            }
        }
        public override byte[] Serialize()
        {
            // The header goes first so that the receiver's base.DeSerialize finds it at offset 0
            // and the XML starts right after it.
            byte[] tempSerial = base.Serialize();
            // DataToXml returns null on failure, and then ret.Length throws here.
            byte[] ret = DataToXml();
            // The buffer is sized exactly to both parts, for example a 10-byte header plus a
            // 120-byte body gives 130 bytes, with no length prefix for the body.
            byte[] packet = new byte[(tempSerial.Length + ret.Length)];
            int index = 0;

            // index tracks the write position, so the second copy lands directly after the header
            // bytes.
            Util.CopyArray(tempSerial, 0, packet, index, tempSerial.Length);
            index += tempSerial.Length;
            Util.CopyArray(ret, 0, packet, index, ret.Length);
            index += ret.Length;

            return packet;
        }

        /// <summary>
        /// The element names login, ip/addr, ip/port and grab_mode must match the paths XmlToData
        /// reads.
        /// </summary>
        protected byte[] DataToXml()
        {
            XmlDocument doc;
            XmlNode node;
            XmlNode subNode;
            byte[] ret;

            try
            {
                doc = new XmlDocument();
                // The root comes from a literal string so that DocumentElement exists before any
                // children are added. XmlToData looks under data/, so this constant and those
                // paths have to name the same root.
                doc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_DATA, Xml.NODE_DATA));


                // Element order does not matter to the reader, which looks each value up by path.
                node = doc.CreateElement("login");
                node.InnerText = _user;
                doc.DocumentElement.AppendChild(node);


                // addr and port are separate children so the reader can parse each part and
                // rebuild an IPEndPoint from them.
                node = doc.CreateElement("ip");
                subNode = doc.CreateElement("addr");
                // Throws when _originatorIP is null. The catch turns that into a null result.
                subNode.InnerText = _originatorIP.Address.ToString();
                node.AppendChild(subNode);
                subNode = doc.CreateElement("port");
                // The port is written as decimal text, for example 8080, and read back with
                // Int32.Parse.
                subNode.InnerText = _originatorIP.Port.ToString();
                node.AppendChild(subNode);
                doc.DocumentElement.AppendChild(node);


                node = doc.CreateElement("grab_mode");
                // The mode is written as its numeric byte value, not its name, so the reader casts
                // it back from a byte.
                node.InnerText = ((byte)_mode).ToString();
                doc.DocumentElement.AppendChild(node);


                // OuterXml carries no XML declaration because the document was loaded from a bare
                // root. The receiver decodes the bytes with UTF-8 as well.
                ret = Encoding.UTF8.GetBytes(doc.OuterXml);



            }
            catch (Exception e)
            {
                // The error is only written to the console. The caller sees a null result.
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the parser from fetching external entities or DTDs named
                // in the received XML.
                doc.XmlResolver = null;
                // Only the body slice is decoded, so the header bytes never reach the XML parser.
                String xmlPacket = Encoding.UTF8.GetString(raw, index, count);

                // Malformed or truncated text throws here, goes to the catch and yields false.
                doc.LoadXml(xmlPacket);

                // This is set before the endpoint is parsed. If the endpoint then throws, _user
                // holds the new login while _originatorIP keeps its earlier value.
                _user = Util.GetXmlNodeData(doc, "data/login");
                // The paths assume the root is named data. A missing or malformed addr or port
                // throws, and the method returns false.
                _originatorIP = new IPEndPoint(IPAddress.Parse(Util.GetXmlNodeData(doc, "data/ip/addr")), Int32.Parse(Util.GetXmlNodeData(doc, "data/ip/port")));
                // When grab_mode is absent the mode falls back to web, so senders that omit it
                // still parse.
                _mode = (eGrabberMode)Util.GetXmlNodeData(doc, "data/grab_mode", (byte)eGrabberMode.web);

                return true;


            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
            }
            // Reached only through the catch. Any field assigned before the failing step keeps its
            // new value.
            return false;
        }
        /// <summary>
        /// Null when the constructor was given null or when parsing failed before the endpoint was
        /// built.
        /// </summary>
        public IPEndPoint OriginatorIP
        {
            get { return _originatorIP; }
        }
        public String User
        {
            get { return _user; }
        }
        public eGrabberMode Mode
        {
            get { return _mode; }
        }

        /// <summary>
        /// A null endpoint formats as empty text, so this works on messages that failed to parse.
        /// </summary>
        public override string ToString()
        {
            return String.Format("PublicActiveCamListReq:{0}; originator_ip: {1}; user: {2}; mode: {3}",
                base.ToString(), _originatorIP, _user, _mode);
        }
    }
    #endregion Public Active Cam List Request

    #region Public Active Cam List Response
    /// <summary>
    /// Reply listing grabber statuses, with sender and receiver names, under the grab_stat_lst
    /// root.
    /// </summary>
    public class PublicActiveCamListResp : NetMessage
    {
        /// <summary>
        /// Holds GrabberStatus objects in an untyped list. The writer casts each entry in its
        /// foreach, so an entry of any other type makes the whole XML body null.
        /// </summary>
        private ArrayList _grabberStatusList = null;
        /// <summary>
        /// Written as sndr and overwritten whenever a body is parsed.
        /// </summary>
        private String _sender = "";
        private String _receiver = "";

        /// <summary>
        /// Stores the caller's list reference, so changes made to that list before Serialize appear
        /// in the output.
        /// </summary>
        public PublicActiveCamListResp(eOriginatorType originatorType, String sender, ArrayList grabberStatusList, String receiver)
            : base(NetMessage.ID_PUBLIC_ACTIVE_CAM_LIST_RESP, originatorType)
        {
            _grabberStatusList = grabberStatusList;
            _sender = sender;
            _receiver = receiver;
        }
        public PublicActiveCamListResp(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // Same header contract as the other messages: a positive index marks the start of the
            // XML body.
            int index = base.DeSerialize(msg);

            if ((index > 0) && ((msg.Length - index) > 0))
            {
                // The list helper gives null when the XML fails to parse.
                _grabberStatusList = XmlToBroadcasterStatusList(msg, index, msg.Length - index);
                // An XML body with no grab_stat elements still gives an empty list, which counts
                // as valid.
                _isValid = (null != _grabberStatusList);

                return index;
            }
            else
            {
                return -1;
            }
        }
        public override byte[] Serialize()
        {
            byte[] tempSerial = base.Serialize();
            // The body is the XML list, placed right after the header bytes by the copies below.
            byte[] ret = GrabberStatusListToXml();
            byte[] packet = new byte[(tempSerial.Length + ret.Length)];
            int index = 0;

            Util.CopyArray(tempSerial, 0, packet, index, tempSerial.Length);
            index += tempSerial.Length;
            Util.CopyArray(ret, 0, packet, index, ret.Length);
            index += ret.Length;

            return packet;
        }

        public ArrayList GrabberStatus
        {
            get { return _grabberStatusList; }
        }
        public String Sender
        {
            get { return _sender; }
        }
        public String Receiver
        {
            get { return _receiver; }
        }
        public override string ToString()
        {
            // A null list counts as 0.
            return String.Format("PublicActiveCamListResp:{0};sender={1};grabbers={2};receiver{3}", base.ToString(), _sender, (null == _grabberStatusList) ? 0 : _grabberStatusList.Count,_receiver);
        }

        /// <summary>
        /// Each grab_stat element holds the fields that XmlToBroadcasterStatusList reads back. The
        /// on and off strings and the preview image are not round-trip symmetric: preview is
        /// never written here.
        /// </summary>
        private byte[] GrabberStatusListToXml()
        {
            XmlDocument doc;
            XmlElement node;
            XmlNode parentNode;
            XmlNode childNode;
            byte[] ret;

            try
            {
                doc = new XmlDocument();
                // The reader's absolute paths hard-code grab_stat_lst, so this constant must name
                // that root for a round trip.
                doc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_GRABBER_STATUS_LIST, Xml.NODE_GRABBER_STATUS_LIST));

                // sndr and rcvr come before the entries, but the reader finds them by path, so the
                // order is not required.
                node = doc.CreateElement("sndr");
                node.InnerText = _sender;
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("rcvr");
                node.InnerText = _receiver;
                doc.DocumentElement.AppendChild(node);

                // An empty list writes only sndr and rcvr. A null list throws inside the try, and
                // the method returns null.
                foreach (GrabberStatus gs in _grabberStatusList)
                {
                    // The entry element is attached to the root first. parentNode keeps it while
                    // node is reused for each child field.
                    node = doc.CreateElement("grab_stat");
                    doc.DocumentElement.AppendChild(node);
                    parentNode = node;

                    // Uses the same ip layout, with addr and port children, as the request body,
                    // so both readers parse endpoints alike.
                    childNode = doc.CreateElement("ip");
                    parentNode.AppendChild(childNode);

                    node = doc.CreateElement("addr");
                    node.InnerText = gs.IP.Address.ToString();
                    childNode.AppendChild(node);
                    node = doc.CreateElement("port");
                    node.InnerText = gs.IP.Port.ToString();
                    childNode.AppendChild(node);


                    node = doc.CreateElement("host");
                    node.InnerText = gs.Host;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("alias");
                    node.InnerText = gs.Alias;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("grab");
                    node.InnerText = gs.Grabber;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("enc_prof");
                    node.InnerText = gs.EncoderProfile;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("pub_pt");
                    node.InnerText = gs.PublishingPoint;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("on");
                    node.InnerText = gs.On;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("off");
                    node.InnerText = gs.Off;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("always_on");
                    // Written with ToString. The reader uses the overload whose default is true,
                    // so an absent element reads as always on.
                    node.InnerText = gs.AlwaysOn.ToString();
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("state");
                    // State and mode are sent as numeric byte text, for example 3, and the reader
                    // casts them back to their enums after reading a byte.
                    node.InnerText = ((byte)gs.State).ToString();
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("grab_mode");
                    node.InnerText = ((byte)gs.Mode).ToString();
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("guid");
                    // The GUID is written in upper case. The Guid parser on the reading side
                    // accepts either case.
                    node.InnerText = gs.Guid.ToString().ToUpper();
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("capture");
                    // Written with ToString. The reader defaults to false when capture or public
                    // is missing.
                    node.InnerText = gs.Capture.ToString();
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("public");
                    node.InnerText = gs.Public.ToString();
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("descr");
                    node.InnerText = gs.ErrorDescription;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("owner");
                    node.InnerText = gs.Owner;
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("last_update");
                    // Stored as Unix milliseconds, but the reader never parses last_update back.
                    node.InnerText = Util.DateTimeToUnixMilliseconds(gs.LastUpdateTime).ToString();
                    parentNode.AppendChild(node);
                    node = doc.CreateElement("media_transport");
                    // Sent as a byte value. When the element is absent the reader substitutes udp.
                    node.InnerText = ((byte)gs.Transport).ToString();
                    parentNode.AppendChild(node);
                }

                // Encodes the whole list, header fields and entries together, as UTF-8 with no
                // declaration.
                ret = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch (Exception e)
            {
                // Any failing entry discards the whole document, and the caller gets null.
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Parse errors stop the loop and give null, so a bad entry fails the message.
        /// </summary>
        public ArrayList XmlToBroadcasterStatusList(byte[] raw, int index, int count)
        {
            // Starts empty and is replaced by null in the catch, so a partly filled list never
            // reaches the caller.
            ArrayList ret = new ArrayList();

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                String xmlPacket = Encoding.UTF8.GetString(raw, index, count);
                doc.LoadXml(xmlPacket);

                // These fields are assigned as a side effect of parsing. If a later entry fails,
                // they keep the new names even though the list is null.
                _sender = Util.GetXmlNodeData(doc, "/grab_stat_lst/sndr");
                _receiver = Util.GetXmlNodeData(doc, "/grab_stat_lst/rcvr");


                // The absolute path requires the root element to be grab_stat_lst.
                XmlNodeList grabberStatusList = doc.SelectNodes("/grab_stat_lst/grab_stat");
                // Entries are added in document order, and each one must parse fully before it is
                // added.
                foreach (XmlNode grabberStatus in grabberStatusList)
                {
                    // Absent fields fall back to defaults: udp transport, always_on true, idle
                    // state, web mode, capture and public false. The ip and guid fields have no
                    // default and throw when missing.
                    GrabberStatus gs = new GrabberStatus(
                         new IPEndPoint(IPAddress.Parse(Util.GetXmlNodeData(grabberStatus, "ip/addr")), Int32.Parse(Util.GetXmlNodeData(grabberStatus, "ip/port"))),
                         Util.GetXmlNodeData(grabberStatus, "host"),
                         Util.GetXmlNodeData(grabberStatus, "alias"),
                         Util.GetXmlNodeData(grabberStatus, "grab"),
                         (eTransport)Util.GetXmlNodeData(grabberStatus, "media_transport", (byte)eTransport.udp),
                         Util.GetXmlNodeData(grabberStatus, "pub_pt"),
                         Util.GetXmlNodeData(grabberStatus, "on"),
                         Util.GetXmlNodeData(grabberStatus, "off"),
                         Util.GetXmlNodeData(grabberStatus, "always_on", true),
                         (eGrabberState)Util.GetXmlNodeData(grabberStatus, "state", (byte)eGrabberState.idle),
                         (eGrabberMode)Util.GetXmlNodeData(grabberStatus, "grab_mode", (byte)eGrabberMode.web),
                         new Guid(Util.GetXmlNodeData(grabberStatus, "guid")),
                         Util.GetXmlNodeData(grabberStatus, "capture", false),
                         Util.GetXmlNodeData(grabberStatus, "public", false),
                         Util.GetXmlNodeData(grabberStatus, "descr"),
                         Util.ByteArray2Image(Encoding.ASCII.GetBytes(Util.GetXmlNodeData(grabberStatus, "preview"))));

                    // Owner is set after construction because the constructor takes no owner
                    // argument.
                    gs.Owner = Util.GetXmlNodeData(grabberStatus, "owner");

                    // Only a fully built status is added, so the list never holds half-read
                    // entries.
                    ret.Add(gs);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }
    }
    #endregion Public Active Cam List Response

    #region Publish Cam Request
    /// <summary>
    /// Asks to publish or unpublish a grabber for a user. The body is XML with ip, grab, user and
    /// public under the data root.
    /// </summary>
    public class PublishCamReq : NetMessage
    {
        /// <summary>
        /// Sent as ip/addr and ip/port. A null value makes DataToXml throw and return null.
        /// </summary>
        private IPEndPoint _originatorIP = null;
        private String _grabber = "";
        private String _user = "";
        /// <summary>
        /// The requested public state. Its false default matches the fallback XmlToData uses when
        /// public is absent.
        /// </summary>
        private bool _public = false;

        /// <summary>
        /// The publik argument becomes _public and is written to the public element.
        /// </summary>
        public PublishCamReq(eOriginatorType originatorType, IPEndPoint originatorIP, String grabber, String user, bool publik)
            : base(NetMessage.ID_PUBLISH_CAM_REQ, originatorType)
        {
            _originatorIP = originatorIP;
            _grabber = grabber;
            _user = user;
            _public = publik;
        }
        public PublishCamReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // A positive index marks where the XML body begins, and the remaining bytes are parsed
            // as XML.
            int index = base.DeSerialize(msg);

            if ((index > 0) && ((msg.Length - index) > 0))
            {
                // As with the other XML messages, the returned index points at the start of the
                // body.
                _isValid = XmlToData(msg, index, (msg.Length - index));
                return index;
            }
            else
            {
                return -1;
            }
        }
        public override byte[] Serialize()
        {
            byte[] tempSerial = base.Serialize();
            // The XML body is appended after the base header, with the same layout as the other
            // messages.
            byte[] ret = DataToXml();
            byte[] packet = new byte[(tempSerial.Length + ret.Length)];
            int index = 0;

            Util.CopyArray(tempSerial, 0, packet, index, tempSerial.Length);
            index += tempSerial.Length;
            Util.CopyArray(ret, 0, packet, index, ret.Length);
            index += ret.Length;

            return packet;
        }

        /// <summary>
        /// Writes ip, grab, user and public under the data root. XmlToData reads those same names
        /// relative to the root.
        /// </summary>
        protected byte[] DataToXml()
        {
            XmlDocument doc;
            XmlNode newNode;
            XmlNode ipNode;
            byte[] ret;

            try
            {
                doc = new XmlDocument();
                doc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_DATA, Xml.NODE_DATA));

                // ip is attached before its children are filled. The DOM allows a node to be
                // filled after it is inserted.
                ipNode = doc.CreateElement("ip");
                doc.DocumentElement.AppendChild(ipNode);
                newNode = doc.CreateElement("addr");
                newNode.InnerText = _originatorIP.Address.ToString();
                ipNode.AppendChild(newNode);
                newNode = doc.CreateElement("port");
                newNode.InnerText = _originatorIP.Port.ToString();
                ipNode.AppendChild(newNode);

                newNode = doc.CreateElement("grab");
                newNode.InnerText = _grabber;
                doc.DocumentElement.AppendChild(newNode);

                newNode = doc.CreateElement("user");
                newNode.InnerText = _user;
                doc.DocumentElement.AppendChild(newNode);

                newNode = doc.CreateElement("public");
                // bool.ToString writes True or False, which the reader's bool overload is expected
                // to parse.
                newNode.InnerText = _public.ToString();
                doc.DocumentElement.AppendChild(newNode);

                // The encoded body has no declaration, so on the receiving side doc.FirstChild is
                // the data root.
                ret = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                String xmlPacket = Encoding.UTF8.GetString(raw, index, count);

                // An empty or malformed body throws here and the method returns false.
                doc.LoadXml(xmlPacket);

                // Reads relative to the first child, which must be the data root. A leading XML
                // declaration or comment would shift this node and the paths would miss.
                XmlNode node = doc.FirstChild;
                // IPAddress.Parse accepts IPv4 or IPv6 text. IPEndPoint rejects ports outside 0 to
                // 65535, so for example 70000 throws and the method returns false.
                _originatorIP = new IPEndPoint(IPAddress.Parse(Util.GetXmlNodeData(node, "ip/addr")), Int32.Parse(Util.GetXmlNodeData(node, "ip/port")));
                _grabber = Util.GetXmlNodeData(node, "grab");
                _user = Util.GetXmlNodeData(node, "user");
                // An absent public element reads as false, so a request that omits it asks to
                // unpublish.
                _public = Util.GetXmlNodeData(node, "public", false);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        public IPEndPoint OriginatorIP
        {
            get { return _originatorIP; }
        }
        public String Grabber
        {
            get { return _grabber; }
        }
        public String User
        {
            get { return _user; }
        }
        public bool Public
        {
            get { return _public; }
        }

        /// <summary>
        /// The grabber name is labelled cam in the log text.
        /// </summary>
        public override string ToString()
        {
            return String.Format("PublishCamReq: {0}; originator_ip={1}; cam: {2}; user: {3}; public: {4}", base.ToString(), _originatorIP, _grabber, _user, _public);
        }
    }
    #endregion Publish Cam Request


    #region Publish Cam Response
    /// <summary>
    /// Reply stating whether a grabber is now public. It only exposes Public; the grabber name
    /// stays internal.
    /// </summary>
    public class PublishCamResp : NetMessage
    {
        /// <summary>
        /// Sent and parsed as grab, but it has no property, so outside the class only ToString
        /// shows it.
        /// </summary>
        private String _grabber = "";
        private bool _public = false;

        /// <summary>
        /// state is the public flag reported back for the grabber.
        /// </summary>
        public PublishCamResp(eOriginatorType originatorType, String grabber, bool state)
            : base(NetMessage.ID_PUBLISH_CAM_RESP, originatorType)
        {
            _grabber = grabber;
            _public = state;
        }
        public PublishCamResp(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);

            if ((index > 0) && ((msg.Length - index) > 0))
            {
                // _isValid reflects only the XML parse. The returned index still points at the
                // start of the body.
                _isValid = XmlToData(msg, index, (msg.Length - index));
                return index;
            }
            else
            {
                return -1;
            }
        }
        public override byte[] Serialize()
        {
            byte[] tempSerial = base.Serialize();
            byte[] ret = DataToXml();
            byte[] packet = new byte[(tempSerial.Length + ret.Length)];
            int index = 0;

            Util.CopyArray(tempSerial, 0, packet, index, tempSerial.Length);
            index += tempSerial.Length;
            Util.CopyArray(ret, 0, packet, index, ret.Length);
            index += ret.Length;

            return packet;
        }

        /// <summary>
        /// The body is just grab and public under the data root.
        /// </summary>
        protected byte[] DataToXml()
        {
            XmlDocument doc;
            XmlNode node;
            byte[] ret;

            try
            {
                doc = new XmlDocument();
                doc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_DATA, Xml.NODE_DATA));

                node = doc.CreateElement("grab");
                node.InnerText = _grabber;
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("public");
                // bool.ToString writes True or False, and the reader's bool overload reads the
                // value back with false as its default.
                node.InnerText = _public.ToString();
                doc.DocumentElement.AppendChild(node);

                ret = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                ret = null;
            }
            return ret;
        }
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                String xmlPacket = Encoding.UTF8.GetString(raw, index, count);

                doc.LoadXml(xmlPacket);


                // Looks up the data root by path, unlike PublishCamReq, so a leading declaration
                // does not break it.
                XmlNode node = Util.GetXmlNode(doc, "data");
                _grabber = Util.GetXmlNodeData(node, "grab");
                // When public is absent the response reads as not public.
                _public = Util.GetXmlNodeData(node, "public", false);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        public bool Public
        {
            get { return _public; }
        }

        public override string ToString()
        {
            return String.Format("PublishCamResp:{0};grabber={1};public={2}", base.ToString(), _grabber, _public);
        }
    }
    #endregion Publish Cam Response
	
	#region Broadcaster Purge Request
    /// <summary>
    /// Asks a peer to purge the given clients. Each ClientInfo writes its own XML element under the
    /// client list root.
    /// </summary>
    public class PurgeClientsReq : NetMessage
    {
        /// <summary>
        /// Keeps the caller's ArrayList reference. Its entries are expected to be ClientInfo
        /// objects when serialized.
        /// </summary>
        public PurgeClientsReq(eOriginatorType originatorType, ArrayList clientList)
            : base(NetMessage.ID_PURGE_CLIENTS_REQ, originatorType)
        {
            _clientList = clientList;
        }
        public PurgeClientsReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);

            if ((index > 0) && ((msg.Length - index) > 0))
            {
                _clientList = XmlToClientList(msg, index, msg.Length - index);
                // XmlToClientList gives null when parsing failed part way.
                _isValid = (null != _clientList);

                return index;
            }
            else
            {
                return -1;
            }
        }
        public override byte[] Serialize()
        {
            // The header comes first and the XML client list follows it directly.
            byte[] temp = base.Serialize();
            byte[] data = ClientListToXml();
            byte[] packet = new byte[(temp.Length + data.Length)];
            int index = 0;

            Util.CopyArray(temp, 0, packet, index, temp.Length);
            index += temp.Length;
            Util.CopyArray(data, 0, packet, index, data.Length);
            index += data.Length;

            return packet;
        }
        private byte[] ClientListToXml()
        {
            XmlDocument doc;
            byte[] ret;

            try
            {
                doc = new XmlDocument();
                // The root comes from NODE_CLIENT_LIST, while XmlToClientList hard-codes
                // client_lst in its path.
                doc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_CLIENT_LIST, Xml.NODE_CLIENT_LIST));
                // FirstChild is the root only because the document was just built from a string
                // with no declaration.
                XmlNode tempNode = doc.FirstChild;

                // An entry of any other type throws an invalid cast here. A null list throws
                // before the loop runs. Both give a null body.
                foreach (ClientInfo ci in _clientList)
                {
                    ci.ToXmlNode(doc, tempNode);
                }

                // Whatever the ClientInfo writers added under the root is encoded as UTF-8.
                ret = Encoding.UTF8.GetBytes(doc.OuterXml);

            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }
        private ArrayList XmlToClientList(byte[] raw, int index, int count)
        {
            // Starts empty. A body without client elements still gives an empty, valid list.
            ArrayList ret = new ArrayList();

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                String xmlPacket = Encoding.UTF8.GetString(raw, index, count);

                doc.LoadXml(xmlPacket);

                // The root is assumed to be client_lst, which must match XML_ROOT_CLIENT_LIST_NODE
                // for a round trip.
                XmlNodeList clientList = doc.SelectNodes("/client_lst/client");
                foreach (XmlNode client in clientList)
                {
                    if (client.Name.Equals("client"))
                    {
                        // Each client is rebuilt from its own outer XML, so ClientInfo owns its
                        // field layout.
                        ret.Add(new ClientInfo(client.OuterXml));
                    }
                }
            }
            catch (Exception e)
            {
                // One client that fails to rebuild discards the whole list, since ret becomes
                // null.
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Null after a failed parse, or when the constructor was given null.
        /// </summary>
        public ArrayList ClientList
        {
            get { return _clientList; }
        }
        public override string ToString()
        {
            return String.Format("PurgeClientsReq:{0},clients_count={1}", base.ToString(), (null == _clientList) ? 0 : _clientList.Count);
        }

        /// <summary>
        /// Set by the constructor or by DeSerialize. It stays null when the header or body is
        /// missing.
        /// </summary>
        private ArrayList _clientList = null;
    }
    #endregion Broadcaster Purge Request

    #region User Purge Request
    /// <summary>
    /// Asks a peer to purge users by login name. The body is one login element per user.
    /// </summary>
    public class PurgeUsersReq : NetMessage
    {
        /// <summary>
        /// Entries must be strings, because UserListToXml casts each one in its foreach.
        /// </summary>
        public PurgeUsersReq(eOriginatorType originatorType, ArrayList userList)
            : base(NetMessage.ID_PURGE_USERS_REQ, originatorType)
        {
            _userList = userList;
        }
        public PurgeUsersReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);

            if ((index > 0) && ((msg.Length - index) > 0))
            {
                // A null result marks the message invalid, while an empty user_lst root gives an
                // empty, valid list.
                _userList = XmlToUserList(msg, index, msg.Length - index);
                _isValid = (null != _userList);

                return index;
            }
            else
            {
                return -1;
            }
        }
        public override byte[] Serialize()
        {


            // The header bytes come first and the login list XML follows without a separator.
            byte[] temp = base.Serialize();
            byte[] data = UserListToXml();
            byte[] packet = new byte[(temp.Length + data.Length)];
            int index = 0;

            Util.CopyArray(temp, 0, packet, index, temp.Length);
            index += temp.Length;
            Util.CopyArray(data, 0, packet, index, data.Length);
            index += data.Length;

            return packet;
        }
        private byte[] UserListToXml()
        {
            XmlDocument doc;
            XmlNode node;
            byte[] ret;

            try
            {
                doc = new XmlDocument();
                // The root comes from NODE_USER_LIST and each entry from NODE_LOGIN. The reader's
                // path hard-codes user_lst and login.
                doc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_USER_LIST, Xml.NODE_USER_LIST));

                // Every entry must be a string, because any other type throws an invalid cast and
                // the whole payload becomes null.
                foreach (string user in _userList)
                {
                    // One element per user, in list order. Duplicates are written as they are.
                    node = doc.CreateElement(Xml.NODE_LOGIN);
                    node.InnerText = user;
                    doc.DocumentElement.AppendChild(node);
                }

                // An empty list produces only the root element, which still parses on the
                // receiving side.
                ret = Encoding.UTF8.GetBytes(doc.OuterXml);

            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }
        private ArrayList XmlToUserList(byte[] raw, int index, int count)
        {
            ArrayList ret = new ArrayList();

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                String xmlPacket = Encoding.UTF8.GetString(raw, index, count);

                doc.LoadXml(xmlPacket);

                // The path assumes the root name user_lst and the element name login, which must
                // match the constants used when writing.
                XmlNodeList userList = doc.SelectNodes("/user_lst/login");
                foreach (XmlNode user in userList)
                {
                    // Duplicates and empty logins pass through unchanged, in document order.
                    ret.Add(user.InnerText);
                }
            }
            catch (Exception e)
            {
                // Any parse error discards the partial list, and the method returns null.
                Console.WriteLine("### " + e.Message);
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Holds strings after a parse. When built by the constructor it holds whatever the caller
        /// passed.
        /// </summary>
        public ArrayList UserList
        {
            get { return _userList; }
        }
        public override string ToString()
        {
            return String.Format("PurgeUsersReq:{0},users_count={1}", base.ToString(), (null == _userList) ? 0 : _userList.Count);
        }

        /// <summary>
        /// Null until set. DeSerialize leaves it null when the header or body is missing.
        /// </summary>
        private ArrayList _userList = null;
    }
    #endregion User Purge Request
}
