/*
 * Asks for one user's details to be updated, sending a UserInfo as UTF-8 XML after the base
 * header. The XML has a <data> root holding what UserInfo.ToXmlNode writes. Serialize appends it
 * to the header bytes. The byte-array constructor runs DeSerialize, which rebuilds the UserInfo
 * from the content inside <data> and marks the message valid only when a UserInfo comes back.
 */
using System;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
    public class UpdateUserInfoReq : NetMessage
    {
        /// <summary>
        /// The user is stored as passed, so it may be null when built for sending. After parsing,
        /// it is null if the XML could not be read.
        /// </summary>
        private FenviVo.Common.UserInfo _user = null;
       public UpdateUserInfoReq(FenviVo.Common.eOriginatorType originatorType,FenviVo.Common.UserInfo user)
           : base(NetMessage.ID_UPDATE_USER_INFO_REQ, originatorType)
        {
            // No null check is made here, unlike SystemInfoResp; DataToXml calls ToXmlNode on this
            // object.
            _user = user;
        }

        public UpdateUserInfoReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // A non-positive header offset or an empty payload returns -1 without touching _user.
            if (finger > 0 && ((msg.Length - finger) > 0))
            {
                _user = XmlToData(msg, finger, msg.Length - finger);
                // XmlToData gives null when the XML could not be read.
                _isValid = (null != _user);
                // Returns the offset where the XML starts, not the end of the message.
                return finger;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] result = base.Serialize();
            byte[] xmlData = DataToXml();

            // Example: a 12-byte header and 80 bytes of XML give a 92-byte array with the XML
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

        public FenviVo.Common.UserInfo User { get { return _user; } }

        #endregion

        public override string ToString()
        {
            return string.Format("UpdateUserInfoReq:{0},user={1}", 
                base.ToString(),
                this._user);
        }

        #region Xml 操作

        private byte[] DataToXml()
        {
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // The <data> wrapper is removed again on receipt by taking InnerXml of the root.
                doc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));

                _user.ToXmlNode(doc, doc.DocumentElement);

                return System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

            }
            catch (Exception ex)
            {
                // Errors only go to the console, and the caller gets null instead of bytes.
                Console.WriteLine("### " + ex.Message);
                return null;
            }
        }


        public UserInfo XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, DTDs and external entities named in received XML are not
                // fetched.
                doc.XmlResolver = null;
                string xml = (System.Text.Encoding.UTF8.GetString(raw, index, count));
                doc.LoadXml(xml);

                // UserInfo receives only what is inside <data>, which is the fragment ToXmlNode
                // placed there.
                return new UserInfo(doc.DocumentElement.InnerXml);

            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);

            }
            return null;
        }
        #endregion

    }
}
