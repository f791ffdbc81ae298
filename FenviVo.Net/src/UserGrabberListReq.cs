/*
 * Requests the grabber list for one user by sending the user's name as UTF-8 XML after the base
 * header. The payload is a <data> root with one <login> child holding the name as text. Serialize
 * writes the header from the base class and then this XML. The byte-array constructor runs
 * DeSerialize, which reads the name back with the XPath /data/login. The request is valid only if
 * that succeeded.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    public class UserGrabberListReq : NetMessage
    {
        /// <summary>
        /// Starts as an empty string; the sending constructor replaces it with the caller's value
        /// unchanged.
        /// </summary>
        private string _user = "";

        public UserGrabberListReq(eOriginatorType originatorType, string user)
            : base(NetMessage.ID_USER_GRABBER_LIST_REQ, originatorType)
        {
            _user = user;
        }

        public UserGrabberListReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // A non-positive header offset or nothing after the header gives -1, and _user keeps
            // its old value.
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

            // Example: a 12-byte header and 40 bytes of XML give a 52-byte array with the XML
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

                XmlNode node = doc.CreateElement("login");
                // InnerText escapes characters such as < and &, so the name cannot break the XML
                // structure.
                node.InnerText = _user;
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

                // The absolute path /data/login matches only the layout DataToXml writes; XML with
                // another root name will not match it.
                _user = Util.GetXmlNodeData(doc, "/data/login");

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            // Reached only after an exception was caught, which makes DeSerialize mark the request
            // invalid.
            return false;
        }
        #endregion

        #region Property

        public string User { get { return _user; } }

        #endregion

        public override string ToString()
        {
            return string.Format("UserGrabberListReq:{0};user={1}", 
                base.ToString(), 
                this._user);
        }
    }
}
