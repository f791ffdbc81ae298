/*
 * Reports two counters of client handlers, active and total, as the 3-byte header followed by an
 * XML payload of the form <data><active/><total/></data>. For sending, the constructor stores both
 * counts and Serialize appends the output of DataToXml to the header from base.Serialize. For
 * receiving, the byte[] constructor calls DeSerialize, which reads the header and passes the
 * remaining bytes to XmlToData. Validity comes only from whether that XML loads. Neither side
 * checks that active is at most total.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// Diagnostic count of client handlers, active and total, sent as XML.
    /// </summary>
    public class ClientHandlerCountReport : NetMessage
    {
        private int _active = 0;
        private int _total = 0;

        public ClientHandlerCountReport(eOriginatorType originatorType, int active, int total) :
            base(NetMessage.ID_CLIENT_HANDLER_COUNT_REPORT, originatorType)
        {
            _active = active;
            _total = total;
        }

        public ClientHandlerCountReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            int i = base.DeSerialize(msg);
            if (i > 0)
            {
                if (msg.Length - i > 0)
                {
                    // The offset 3 is returned even if XmlToData fails, so IsValid is the only
                    // success signal.
                    _isValid = XmlToData(msg, i, msg.Length - i);
                    return i;
                }
            }

            // Reached for a null or short header, or for a header with no payload bytes; the
            // message then stays invalid.
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] baseData = base.Serialize();
            byte[] xmlData = DataToXml();

            // A null result from DataToXml makes this line throw.
            byte[] raw = new byte[baseData.Length + xmlData.Length];

            int count = 0;
            Util.CopyArray(baseData, 0, raw, count, baseData.Length);
            count += baseData.Length;

            Util.CopyArray(xmlData, 0, raw, count, xmlData.Length);
            count += xmlData.Length;

            return raw;
        }

        protected byte[] DataToXml()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));

                XmlNode node = doc.CreateElement("active");
                node.InnerText = _active.ToString();
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("total");
                node.InnerText = _total.ToString();
                doc.DocumentElement.AppendChild(node);
                // The document was loaded without an XML declaration, so the payload starts
                // directly with <data>.
                return Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch(Exception ex)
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
                // Loading received bytes without a resolver means no external resources are
                // fetched.
                doc.XmlResolver = null;
                string xml = Encoding.UTF8.GetString(raw, index, count);
                doc.LoadXml(xml);

                // Missing or unparseable counts read as 0 instead of failing the message.
                _active = Util.GetXmlNodeData(doc.DocumentElement, "active", 0);
                _total = Util.GetXmlNodeData(doc.DocumentElement, "total", 0);
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            return false;
        }

        public int Active
        {
            get { return _active; }
        }

        public int Total
        {
            get { return _total; }
        }

        public override string ToString()
        {
            // With ID 28 and counts 2 and 5, this gives
            // "ClientHandlerCountReport:id=28:client_type=…;active=2;total=5".
            return String.Format("ClientHandlerCountReport:{0};active={1};total={2}", base.ToString(), _active, _total);
        }

    }
}
