/*
 * Sends a SystemInfo as a network message whose payload, after the base header, is UTF-8 XML with
 * a <data> root wrapping the info's own XML. Serialize puts that XML after the header bytes from
 * the base class. The byte-array constructor runs DeSerialize, which parses the bytes after the
 * header back into a SystemInfo. The message counts as valid only when that parse gives an object.
 */
using System;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
    public class SystemInfoResp : NetMessage
    {
        /// <summary>
        /// The sending constructor never leaves this null. The byte-array constructor leaves it
        /// null when the header or the XML cannot be read.
        /// </summary>
        private SystemInfo _info = null;

        public SystemInfoResp(eOriginatorType originatorType, SystemInfo info)
            : base(NetMessage.ID_SYSTEM_INFO_RESP, originatorType)
        {
            // A null argument becomes an empty SystemInfo, so DataToXml always has an object to
            // write.
            _info = (info == null) ? new SystemInfo() : info;
        }

        public SystemInfoResp(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // Needs a positive header offset and at least one byte after it; otherwise -1 is
            // returned and _info is left untouched.
            if (finger > 0 && ((msg.Length - finger) > 0))
            {
                _info = XmlToData(msg, finger, msg.Length - finger);
                _isValid = (null != _info);

                // Returns the offset where the XML starts, not the end of the message.
                return finger;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] result = base.Serialize();
            byte[] xmlData = DataToXml();

            // Header first, then XML: a 12-byte header and 40 bytes of XML give a 52-byte array
            // with the XML starting at index 12.
            byte[] temp = new byte[result.Length + xmlData.Length];
            int finger = 0;
            Generic.Util.CopyArray(result, 0, temp, finger, result.Length);
            finger += result.Length;
            Generic.Util.CopyArray(xmlData, 0, temp, finger, xmlData.Length);
            finger += xmlData.Length;

            return temp;
        }

        #endregion

        #region Property

        public SystemInfo Info { get { return _info; } }

        #endregion

        public override string ToString()
        {
            return string.Format("SystemInfoResp:{0},user={1}",
                base.ToString(),
                this._info);
        }

        #region Xml 操作

        private byte[] DataToXml()
        {
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // The <data> root is the wrapper that XmlToData strips again with InnerXml on the
                // receiving side.
                doc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));

                _info.ToXmlNode(doc, doc.DocumentElement);

                return System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

            }
            catch (Exception ex)
            {
                // Failures are only written to the console, and the caller gets null instead of
                // bytes.
                Console.WriteLine("### " + ex.Message);
                return null;
            }
        }


        public SystemInfo XmlToData(byte[] raw, int index, int count)
        {
            SystemInfo result = null;
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, DTDs and external entities named in received XML are not
                // fetched.
                doc.XmlResolver = null;
                string xml = (System.Text.Encoding.UTF8.GetString(raw, index, count));
                doc.LoadXml(xml);
                // Passes only the content inside <data>, so SystemInfo gets the fragment without
                // the wrapper that DataToXml added.
                result = new SystemInfo(doc.DocumentElement.InnerXml);
            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);

            }

            // Null here means the bytes were not valid UTF-8 XML, or SystemInfo rejected them;
            // DeSerialize turns that into an invalid message.
            return result;
        }
        #endregion

    }
}
