/*
 * Announces a camera by GUID, owner and alias, sent as the 3-byte NetMessage header followed by
 * UTF-8 XML that fills the rest of the message. Serialize joins the base header with the DataToXml
 * output. On receipt, the byte[] constructor runs DeSerialize. That method has the base class read
 * the header, then hands every remaining byte to XmlToData, whose result becomes IsValid.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// Cam -> Mediator; Cam -> Presence
    /// Each Cam started sends this message to Mediator and Presence.
    /// After that cam will be registered at Presence and able to communicate with clients (mobile and PC)
    /// </summary>
    public partial class CamIDReport : NetMessage
    {
        private Guid _guid = Guid.Empty;
        private string _owner = "";
        private string _alias = "";

        public CamIDReport(eOriginatorType originatorType, Guid guid, string owner, string alias) :
            base(NetMessage.ID_CAM_ID_REPORT, originatorType)
        {
            _guid = guid;
            _owner = owner;
            _alias = alias;
        }

        public CamIDReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // Returns the offset where the XML starts (3), not the end of the message. Returns -1
            // when the header is short or nothing follows it, and IsValid then stays false.
            int offset = base.DeSerialize(msg);
            if (offset > 0)
            {
                if (msg.Length - offset > 0)
                {
                    // No length prefix is used, so everything after the header is taken as the XML
                    // body.
                    _isValid = XmlToData(msg, offset, msg.Length - offset);
                    return offset;
                }
            }

            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] baseData = base.Serialize();
            byte[] xmlData = DataToXml();

            // Example: a 3-byte header and 150 bytes of XML give a 153-byte message, with the XML
            // starting at index 3.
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
                // Loading an empty data element creates the root that the guid, owner and alias
                // elements below are appended to as direct children.
                doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));

                /*
                * <data>
                  <guid>003048CA17EC</guid>
                  <owner>cam1</owner>
                  <alias>Office</alias>
                  </data>
                  */
                XmlNode node = doc.CreateElement("guid");
                // Written in the hyphenated, upper-case Guid.ToString form.
                node.InnerText = _guid.ToString().ToUpper();
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("owner");                
                node.InnerText = _owner;
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("alias");
                node.InnerText = _alias;
                doc.DocumentElement.AppendChild(node);

                // The document was loaded without an XML declaration, so OuterXml holds none and
                // the bytes begin with the data start tag.
                return Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch(Exception ex)
            {
                // Any failure while building the XML is logged, and null is returned in place of
                // the bytes.
                Console.WriteLine("### " + ex.Message);
                return null;
            }
        }

        public string Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Cam unique ID provided by MS.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// The device neme. (It can be camera or mobile device).
        /// </summary>
        public string Alias
        {
            get { return _alias; }
        }

        public override string ToString()
        {
            return string.Format("CamIDReport: {0}; owner: {1}, guid: {2}, alias: {3}",
                                  base.ToString(), _owner, _guid.ToString().ToUpper(), _alias);
        }
    }
}
