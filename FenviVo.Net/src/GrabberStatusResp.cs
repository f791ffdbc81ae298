/*
 * Carries a list of grabber status records together with sender and receiver names, encoded as XML
 * after the shared message header. Serialize joins base.Serialize's header with the output of
 * GrabberStatusListToXml, which writes sndr and rcvr and then one grab_stat element per list item.
 * On receipt, the byte-array constructor runs DeSerialize, which passes the payload to
 * XmlToBroadcasterStatusList to rebuild GrabberStatus objects from the same element names. That
 * parser writes _sender and _receiver directly, and validity depends on whether it returns a list.
 */
using System;
using System.Net;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;
using System.Collections;

namespace FenviVo.Net
{
    /// <summary>
    /// GrabberStatusResp message
    /// </summary>
    public class GrabberStatusResp : NetMessage
    {        
        #region Member Variables

        /// <summary>
        /// Only the reference passed by the sending constructor is stored, not a copy, so later
        /// changes the caller makes to that list show up in what is serialised.
        /// </summary>
        private ArrayList _grabberStatusList = null;
        /// <summary>
        /// Set by the sending constructor or, for received messages, by the parser before any entry
        /// is read, so it can hold a value even when a later entry fails.
        /// </summary>
        private String _sender = "";
        private String _receiver = "";

        #endregion

        /// <summary>
        /// Message type 5 on the wire; the list must hold only GrabberStatus items because
        /// serialisation casts each element.
        /// </summary>
        public GrabberStatusResp(eOriginatorType originatorType, String sender, ArrayList grabberStatusList, string receiver)
            : base(NetMessage.ID_GRABBER_STATUS_RESP, originatorType)
        {
            _grabberStatusList = grabberStatusList;
            _sender = sender;
            _receiver = receiver;
        }

        public GrabberStatusResp(byte[] msg)
        {
            // The return value is discarded; check the validity flag, or whether GrabberStatus is
            // null, after construction.
            DeSerialize(msg);
        }

        /// <summary>
        /// Valid when a payload exists and its XML parses; a parse failure gives a null list.
        /// </summary>
        protected override int DeSerialize(byte[] msg)
        {
            // A positive index marks where the grab_stat_lst payload begins in the byte array.
            int index = base.DeSerialize(msg);

            if (index > 0)
            {
                if (msg.Length - index > 0)
                {
                    // This call also fills _sender and _receiver as a side effect, so those stay
                    // empty when parsing fails early.
                    _grabberStatusList = 
                    XmlToBroadcasterStatusList(msg, index, (msg.Length - index));
                    // An empty list still counts as valid: a payload with sndr and rcvr but no
                    // grab_stat elements yields a list of zero items, not null.
                    _isValid = (null != _grabberStatusList);
                    return index;
                }
            }

            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] head = base.Serialize();
            byte[] data = GrabberStatusListToXml();

            // Header first, then the payload, with no length field; a 12-byte header and a
            // 500-byte payload give 512 bytes.
            byte[] buf = new byte[head.Length + data.Length];
            int i = 0;

            Util.CopyArray(head, 0, buf, i, head.Length);
            i += head.Length;

            Util.CopyArray(data, 0, buf, i, data.Length);
            i += data.Length;

            return buf;
        }

        /// <summary>
        /// Returns the stored list itself, so callers share it with this message rather than
        /// getting a copy.
        /// </summary>
        public ArrayList GrabberStatus
        {
            get { return _grabberStatusList; }
        }

        public string Sender
        {
            get { return _sender; }
        }

        public string Receiver
        {
            get { return _receiver; }
        }

        public override string ToString()
        {
            // A null list, as for a received message that was rejected, counts as 0.
            return String.Format("GrabberStatusResp:{0};sender={1};grabbers={2};receiver{3}",
                base.ToString(),
                _sender,
                (null == _grabberStatusList) ? 0 : _grabberStatusList.Count,
                _receiver);
        }

        private byte[] GrabberStatusListToXml()
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // The root is grab_stat_lst, not data, and the parser below relies on that name.
                xdoc.LoadXml(String.Format("<{0}></{1}>", "grab_stat_lst", "grab_stat_lst"));

                // sender
                XmlElement node = xdoc.CreateElement("sndr");
                node.InnerText = _sender;
                xdoc.DocumentElement.AppendChild(node);

                // receiver
                node = xdoc.CreateElement("rcvr");
                node.InnerText = _receiver;
                xdoc.DocumentElement.AppendChild(node);

                // grabber
                foreach (GrabberStatus status in _grabberStatusList)
                {                    
                    node = xdoc.CreateElement("grab_stat");
                    xdoc.DocumentElement.AppendChild(node);
                    // statusCursor holds the current grab_stat element while node is reused for
                    // each child, so every field below lands inside the current entry.
                    XmlNode statusCursor = node;

                    XmlNode ipNode = xdoc.CreateElement("ip");
                    statusCursor.AppendChild(ipNode);

                    node = xdoc.CreateElement("addr");
                    // Address and port sit under a nested ip element, matching the relative
                    // ip/addr and ip/port paths the parser reads.
                    node.InnerText = status.IP.Address.ToString();
                    ipNode.AppendChild(node);

                    node = xdoc.CreateElement("port");
                    node.InnerText = status.IP.Port.ToString();
                    ipNode.AppendChild(node);

                    node = xdoc.CreateElement("host");
                    node.InnerText = status.Host;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("alias");
                    node.InnerText = status.Alias;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("grab");
                    node.InnerText = status.Grabber;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("enc_prof");
                    node.InnerText = status.EncoderProfile;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("pub_pt");
                    node.InnerText = status.PublishingPoint;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("on");
                    node.InnerText = status.On;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("off");
                    node.InnerText = status.Off;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("always_on");
                    // Written with bool.ToString, so the text is True or False; capture and public
                    // below use the same form.
                    node.InnerText = status.AlwaysOn.ToString();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("state");
                    // Enums are written as the decimal text of their byte value, for example a
                    // value of 2 becomes "2", and the parser casts that byte back to the enum.
                    node.InnerText = ((byte)status.State).ToString();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("grab_mode");
                    node.InnerText = ((byte)status.Mode).ToString();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("guid");
                    // Upper-cased GUID text; the Guid constructor on the reading side accepts
                    // either case.
                    node.InnerText = status.Guid.ToString().ToUpper();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("capture");
                    node.InnerText = status.Capture.ToString();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("public");
                    node.InnerText = status.Public.ToString();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("descr");
                    node.InnerText = status.ErrorDescription;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("owner");
                    node.InnerText = status.Owner;
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("last_update");
                    // Sent as Unix milliseconds, but the parser below never reads last_update
                    // back, so received statuses do not carry it.
                    node.InnerText = FenviVo.Generic.Util.DateTimeToUnixMilliseconds(status.LastUpdateTime).ToString();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("media_transport");
                    node.InnerText = ((byte)status.Transport).ToString();
                    statusCursor.AppendChild(node);

                    node = xdoc.CreateElement("preview");
                    // The preview image is sent as Base64 of its encoded bytes, which is usually
                    // the bulk of each entry's size.
                    node.InnerText = Convert.ToBase64String(FenviVo.Generic.Util.Image2ByteArray(status.Preview));
                    statusCursor.AppendChild(node);
                }

                // The document was loaded without an XML declaration, so OuterXml starts directly
                // with the grab_stat_lst root.
                return System.Text.UTF8Encoding.UTF8.GetBytes(xdoc.OuterXml);
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
                return null;
            }
        }

        /// <summary>
        /// Any exception stops the loop and gives null, so a bad entry fails the whole list.
        /// </summary>
        public ArrayList XmlToBroadcasterStatusList(byte[] raw, int index, int count)
        {
            // Created before parsing so that a payload with no grab_stat elements returns an empty
            // list; the catch replaces it with null.
            ArrayList list = new ArrayList();

            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                String str = System.Text.UTF8Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(str);

                // These absolute paths tie the parse to the grab_stat_lst root written by
                // GrabberStatusListToXml; a payload with another root yields no sender, no
                // receiver and no entries.
                _sender = FenviVo.Generic.Util.GetXmlNodeData(xdoc, "/grab_stat_lst/sndr");
                _receiver = FenviVo.Generic.Util.GetXmlNodeData(xdoc, "/grab_stat_lst/rcvr");

                // SelectNodes returns the grab_stat children of the root in document order, so the
                // rebuilt list keeps the sender's order.
                XmlNodeList statusList = xdoc.SelectNodes("/grab_stat_lst/grab_stat");

                foreach (XmlNode node in statusList)
                {
                    // Defaults apply only to the flagged fields: transport tcp, always_on
                    // true, state idle, mode web, capture and public false; guid, address, port and
                    // preview must be present and well formed.
                    GrabberStatus status = new GrabberStatus(
                        new IPEndPoint(
                        IPAddress.Parse(FenviVo.Generic.Util.GetXmlNodeData(node, "ip/addr")),
                        int.Parse(FenviVo.Generic.Util.GetXmlNodeData(node, "ip/port"))),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "host"),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "alias"),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "grab"),
                        (eTransport) FenviVo.Generic.Util.GetXmlNodeData(node, "media_transport", (byte)eTransport.tcp),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "pub_pt"),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "on"),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "off"),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "always_on", true),
                        (eGrabberState)FenviVo.Generic.Util.GetXmlNodeData(node, "state", (byte)eGrabberState.idle),
                        (eGrabberMode)FenviVo.Generic.Util.GetXmlNodeData(node, "grab_mode", (byte)eGrabberMode.web),
                        new Guid(FenviVo.Generic.Util.GetXmlNodeData(node, "guid")),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "capture", false),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "public", false),
                        FenviVo.Generic.Util.GetXmlNodeData(node, "descr"),
                        FenviVo.Generic.Util.ByteArray2Image(Convert.FromBase64String(FenviVo.Generic.Util.GetXmlNodeData(node, "preview"))));
                    // Owner is not a constructor argument, so it is set afterwards.
                    status.Owner = FenviVo.Generic.Util.GetXmlNodeData(node, "owner");

                    // Entries are added one at a time, but when a later entry fails, the entries
                    // already added are lost too, because the catch replaces the whole list with
                    // null.
                    list.Add(status);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
                list = null;
            }

            // Returns a list, possibly empty, on success and null on any failure; DeSerialize
            // turns that into the validity flag.
            return list;
        }
    }
}
