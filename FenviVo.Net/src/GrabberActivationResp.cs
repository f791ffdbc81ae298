/*
 * Carries the reply to a grabber activation request as a NetMessage header followed by a UTF-8 XML
 * body holding a grabber identifier, its resulting state and an error text. Outgoing messages come
 * from one of the value constructors and become bytes in Serialize, which appends the DataToXml
 * output to the header the base class writes. Incoming bytes go through the byte-array constructor
 * to DeSerialize, which lets the base class read the header and passes the rest to XmlToData. The
 * three private fields are the only state; the constructors or XmlToData write them, and
 * DataToXml, ToString and the properties read them.
 */
using FenviVo.Common;
using FenviVo.Generic;
using System;
using System.Xml;

namespace FenviVo.Net
{
    /// <summary>
    /// GrabberActivationResp message
    /// </summary>
    public class GrabberActivationResp : NetMessage
    {
        /// <summary>
        /// The initializers are the values a message keeps when nothing sets a field: the shorter
        /// constructor leaves the description empty, and a byte message with no body after its
        /// header keeps all three.
        /// </summary>
        private string _grabber = "";
        private eGrabberState _state = eGrabberState.idle;
        private string _errorDescription = "";

        public GrabberActivationResp(eOriginatorType originatorType, string grabber, eGrabberState state, string errorDescription)
            : base(NetMessage.ID_GRABBER_ACTIVATION_RESP, originatorType)
        {
            _grabber = grabber;
            _state = state;
            _errorDescription = errorDescription;
        }

        public GrabberActivationResp(eOriginatorType originatorType, string grabber, eGrabberState state)
            : base(NetMessage.ID_GRABBER_ACTIVATION_RESP, originatorType)
        {
            _grabber = grabber;
            _state = state;
        }

        public GrabberActivationResp(byte[] msg)
        {
            DeSerialize(msg);
        }

        /// <summary>
        /// Returns where the base header ends, not the total length, and -1 when the header is
        /// rejected or no body bytes follow it. Only when a body is present is _isValid set, from
        /// the XML parse result.
        /// </summary>
        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);

            if (index > 0)
            {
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
            // The buffer is the header bytes followed directly by the XML bytes, with no length
            // field, so the reader finds the body from where the header ends. For example, a
            // 12-byte header and a 60-byte body give a 72-byte buffer with the body starting at
            // offset 12.
            byte[] data = DataToXml();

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
                // Starts from the empty root <data></data>, and the grab, state and descr children
                // are appended under it in that order.
                xdoc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));

                // grabber
                XmlNode node = xdoc.CreateElement("grab");
                node.InnerText = _grabber;
                xdoc.DocumentElement.AppendChild(node);
                
                // grabber state
                node = xdoc.CreateElement("state");
                // The state is written as the enum's numeric value in decimal, so a member with
                // value 3 becomes <state>3</state>, which is the byte form XmlToData reads back.
                node.InnerText = ((byte)_state).ToString();
                xdoc.DocumentElement.AppendChild(node);

                // grabber error description
                node = xdoc.CreateElement("descr");
                node.InnerText = _errorDescription;
                xdoc.DocumentElement.AppendChild(node);

                return System.Text.UTF8Encoding.UTF8.GetBytes(xdoc.OuterXml);
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
                return null;
            }   
        }

        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, the parser does not load external DTDs or entities that the
                // received text refers to.
                xdoc.XmlResolver = null;
                String str = System.Text.UTF8Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(str);

                // The children are looked up under the node named data, the root that DataToXml
                // writes.
                XmlNode node = Util.GetXmlNode(xdoc, "data");

                _grabber = Util.GetXmlNodeData(node, "grab");
                // A missing or unparsable state element falls back to idle rather than
                // failing the whole message.
                _state = (eGrabberState)Util.GetXmlNodeData(node, "state", (byte)eGrabberState.idle);
                _errorDescription = Util.GetXmlNodeData(node, "descr");

                return true;
            }
            catch (Exception err)
            {
                // Any parse error is printed and reported as false. Fields assigned before the
                // failing step keep their new values.
                Console.WriteLine("### " + err.Message);
            }

            return false;
        }

        public string ErrorDescription
        {
            get { return _errorDescription; }
        }

        public eGrabberState State
        {
            get { return _state;}
        }

        public override string ToString()
        {
            // The state is shown through SystemDefinitions.GrabberStateToString rather than as its
            // number.
            return String.Format("GrabberActivationResp:{0};grabber={1};state={2};error={3}", 
                base.ToString(),
                _grabber,
                SystemDefinitions.GrabberStateToString(_state),
                _errorDescription);
        }
    }
}
