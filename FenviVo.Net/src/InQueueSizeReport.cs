/*
 * Reports an integer size as a NetMessage header followed by a UTF-8 XML body that holds a single
 * size element. Serialize joins the base header to the DataToXml output. The byte-array
 * constructor runs DeSerialize, which passes whatever follows the header to XmlToData to restore
 * _size. Outgoing messages use the value constructor, and received bytes use the other one.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// InQueueSizeReport message
    /// </summary>
    public class InQueueSizeReport : NetMessage
    {
        #region Member Variables

        /// <summary>
        /// Stays 0 in a message read from bytes when no body follows the header or parsing fails
        /// before the field is set.
        /// </summary>
        private int _size;

        #endregion

        public InQueueSizeReport(eOriginatorType originatorType, int size)
            : base(NetMessage.ID_IN_QUEUE_SIZE_REPORT, originatorType)
        {
            _size = size;
        }

        public InQueueSizeReport(byte[] msg)
        {
            DeSerialize(msg);
        }        

        /// <summary>
        /// Returns the end of the base header, or -1 when the header is rejected or nothing follows
        /// it. Whether the body parsed goes to _isValid.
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
            byte[] data = DataToXml();

            // The body is placed directly after the header with no length prefix between them.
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
               
                // size
                XmlNode node = xdoc.CreateElement("size");
                // Written as the int's decimal text, so a size of 42 gives the body
                // <data><size>42</size></data>.
                node.InnerText = _size.ToString();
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
                xdoc.XmlResolver = null;
                String str = System.Text.UTF8Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(str);

                // Reads the size child directly under the root element that DataToXml writes.
                _size = Util.GetXmlNodeData(xdoc.DocumentElement, "size", 0);

                return true;
            }
            catch (Exception err)
            {
                // An error is printed and the method returns false, leaving _size as it was.
                Console.WriteLine("### " + err.Message);
            }

            return false;
        }

        public int Size
        {
            get { return _size; }
        }

        public override string ToString()
        {
            return String.Format("InQueueSizeReport:{0};size={1}",
                base.ToString(),
                _size);
        }
    }
}
