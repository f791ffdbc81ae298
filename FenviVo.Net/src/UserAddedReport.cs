/*
 * Announces that a user was added, carrying the UserInfo as UTF-8 XML after the base header. The
 * XML has a <data> root wrapping what UserInfo.ToXmlNode writes. Serialize adds that XML after the
 * header bytes. The byte-array constructor runs DeSerialize, where XmlToData rebuilds the UserInfo
 * from the inside of <data>. XmlToData's result sets whether the report is valid.
 */
using System;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
    public class UserAddedReport : NetMessage
    {

        /// <summary>
        /// Holds the caller's object as given, which may be null. When parsing fails, it is left as
        /// it was.
        /// </summary>
        private UserInfo _user = null;

        public UserAddedReport(eOriginatorType originatorType, UserInfo user)
            : base(NetMessage.ID_USER_ADDED, originatorType)
        {
            _user = user;
        }

        public UserAddedReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // A non-positive header offset or an empty payload returns -1 without setting _user.
            if (finger > 0 && ((msg.Length - finger) > 0))
            {
                // XmlToData stores the user itself and returns only success or failure.
                _isValid = XmlToData(msg, finger, msg.Length - finger);
                return finger;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] result = base.Serialize();
            byte[] xmlData = DataToXml();

            // Example: a 12-byte header and 70 bytes of XML give an 82-byte array with the XML
            // starting at index 12.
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

        public UserInfo User { get { return _user; } }

        #endregion

        public override string ToString()
        {
            return string.Format("UserAddedReport:{0},client={1}", 
                base.ToString(), 
                this._user);
        }

        #region Xml 操作

        private byte[] DataToXml()
        {
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // The <data> root is only a wrapper; XmlToData keeps just its InnerXml.
                doc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));

                _user.ToXmlNode(doc, doc.DocumentElement);

                return System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

            }
            catch (Exception ex)
            {
                // Errors only reach the console, and the caller receives null instead of bytes.
                Console.WriteLine("### " + ex.Message);
                return null;
            }

        }


        private bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                string xml = (System.Text.Encoding.UTF8.GetString(raw, index, count));
                XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, DTDs and external entities named in received XML are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml(xml);

                // UserInfo gets only the content of <data>, the fragment ToXmlNode placed under
                // it.
                _user = new UserInfo(doc.DocumentElement.InnerXml);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);

            }
            return false;
        } 
        #endregion

    }
}
