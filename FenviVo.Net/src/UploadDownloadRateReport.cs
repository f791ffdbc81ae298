/*
 * Reports two unsigned rates, upload and download, as UTF-8 XML after the base header. The XML is
 * a <data> root with <upload> and <download> children holding the numbers as decimal text.
 * Serialize writes the header from the base class and then this XML. The byte-array constructor
 * runs DeSerialize, which reads both numbers back through Util.GetXmlNodeData. The report is valid
 * when the XML parsed and both reads succeeded.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    public class UploadDownloadRateReport : NetMessage
    {
        /// <summary>
        /// Written as decimal text and read back into the same uint type, so any value from 0 to
        /// 4294967295 makes the round trip.
        /// </summary>
        private uint _upload;
        private uint _download;

        public UploadDownloadRateReport(eOriginatorType originatorType, uint upload, uint download)
            : base(NetMessage.ID_UPLOAD_DOWNLOAD_RATE_REPORT, originatorType)
        {
            _upload = upload;
            _download = download;
        }

        public UploadDownloadRateReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // Needs a positive header offset and at least one XML byte after it; otherwise -1 is
            // returned and both rates keep their old values.
            if (finger > 0 && ((msg.Length - finger) > 0))
            {
                // Validity comes only from XmlToData, which returns false if an exception was
                // thrown.
                _isValid = XmlToData(msg, finger, msg.Length - finger);

                return finger;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] result = base.Serialize();
            byte[] xmlData = DataToXml();

            // Example: a 12-byte header and 58 bytes of XML give a 70-byte array with the XML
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

                // Upload 1200 and download 3400 give
                // <data><upload>1200</upload><download>3400</download></data>.
                XmlNode node = doc.CreateElement("upload");
                node.InnerText = _upload.ToString();
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("download");
                node.InnerText = _download.ToString();
                doc.DocumentElement.AppendChild(node);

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

                // Both values are looked up by child name under the root, so the order of <upload>
                // and <download> does not matter to this code.
                _upload = Util.GetXmlNodeData(doc.DocumentElement, "upload", 0u);
                _download =  Util.GetXmlNodeData(doc.DocumentElement, "download", 0u);
                // If the first read succeeds and the second throws, _upload is already changed
                // while false is returned.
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

        public uint Upload { get { return _upload; } }
        public uint Download { get { return _download; } }

        #endregion

        public override string ToString()
        {
            return string.Format("UploadDownloadRateReport:{0};upload={1};download={2}", 
                base.ToString(), 
                this._upload, 
                this._download);
        }

    }
}
