/*
 * Reports a single integer count as UTF-8 XML after the base header. The payload is a <data> root
 * with one <count> child holding the number as decimal text. Serialize appends this XML to the
 * header bytes from the base class. The byte-array constructor runs DeSerialize, which reads the
 * number back through Util.GetXmlNodeData. The report is valid only if that parse did not throw.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    public class UserCountReport : NetMessage
    {
        /// <summary>
        /// A signed int, so a negative count is written with a minus sign and read back into the
        /// same type.
        /// </summary>
        private int _count;

        public UserCountReport(eOriginatorType originatorType, int count)
            : base(NetMessage.ID_USER_COUNT_REPORT, originatorType)
        {
            _count = count;
        }

        public UserCountReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // Needs a positive header offset and at least one XML byte after it; otherwise -1 is
            // returned and _count is unchanged.
            if (finger > 0 && ((msg.Length - finger) > 0))
            {
                _isValid = XmlToData(msg, finger, msg.Length - finger);

                return finger;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] result = base.Serialize();
            byte[] xmlData = DataToXml();

            // Example: a 12-byte header and 30 bytes of XML give a 42-byte array with the XML
            // starting at index 12.
            byte[] temp = new byte[result.Length + xmlData.Length];
            int finger = 0;
            Util.CopyArray(result, 0, temp, finger, result.Length);
            finger += result.Length;
            Util.CopyArray(xmlData, 0, temp, finger, xmlData.Length);
            finger += xmlData.Length;

            return temp;
        }

        #endregion

        #region Xml 操作
        protected byte[] DataToXml()
        {
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));

                // A count of 5 gives <data><count>5</count></data>.
                XmlNode countNode = doc.CreateElement("count");
                countNode.InnerText = _count.ToString();
                doc.DocumentElement.AppendChild(countNode);

                return System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch (Exception ex)
            {
                // Errors are only printed, and the caller receives null instead of bytes.
                Console.WriteLine("### " + ex.Message);
                return null;
            }

        }

        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, DTDs and external entities named in received XML are not
                // fetched.
                doc.XmlResolver = null;
                string xml = (System.Text.Encoding.UTF8.GetString(raw, index, count));
                doc.LoadXml(xml);

                // The number is looked up as the <count> child of the root, the element DataToXml
                // writes.
                _count = Util.GetXmlNodeData(doc.DocumentElement, "count", 0);

                // Reaching this line means the parse and the read did not throw; any exception
                // skips it and gives false.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            return false;
        } 
        #endregion

        #region Property

        public int Count { get { return _count; } }

        #endregion

        public override string ToString()
        {
            return string.Format("UserCountReport:{0};count={1}", 
                base.ToString(), 
                this._count);
        }
    }
}
