/*
 * Sends a user's login, password and GUID to the mediator as the 3-byte NetMessage header followed
 * by UTF-8 XML that fills the rest of the message. A sender builds it from an originator type and
 * a UserInfo, and Serialize joins the base header with the DataToXml output. A receiver passes raw
 * bytes to the byte[] constructor, which runs DeSerialize: the base class reads the header, then
 * XmlToData rebuilds _user from the remaining bytes. IsValid reports whether that parse succeeded.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{    
    /// <summary>
    /// Client -> Mediator
    /// This message contains userID and password to FenviVo Media Server.
    /// Format:
    /// 1. Immediately after connection to Mediator the CamApp sends this request to Mediator.
    /// 4. After AuthenticationResp message has been received, the CamApp must send CamIDReport
    /// and register at FenviVo Presence
    /// </summary>
    public class AuthenticationReq : NetMessage
    {
        /// <summary>
        /// Set by the sending constructor or by a successful XmlToData, and read by User and
        /// ToString; null when the message came from bytes that failed to parse.
        /// </summary>
        private UserInfo _user = null;

        public AuthenticationReq(eOriginatorType originatorType, UserInfo user) : 
            base(NetMessage.ID_AUTHENTICATION_REQ, originatorType)
        {
            _user = user;
        }

        public AuthenticationReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        /// <summary>
        /// Returns the offset where the XML begins (3, just past the base header), not the end of
        /// the message. Returns -1 when the header is short or no body follows; _isValid then keeps
        /// the false left by the parameterless base constructor.
        /// </summary>
        protected override int DeSerialize(byte[] msg)
        {
            int i = base.DeSerialize(msg);
            if(i > 0)
            {
                if(msg.Length - i > 0)
                {
                    // The XML carries no length prefix, so it is taken to run from the header end
                    // to the last byte of the buffer.
                    _isValid = XmlToData(msg, i, msg.Length - i);
                    return i;
                }
            }

            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] baseData = base.Serialize();

            byte[] xmlData = DataToXml();

            // Example: a 3-byte header plus 120 bytes of XML gives a 123-byte message, with the
            // XML starting at index 3.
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
            byte[] xmlData;

            try
            {
                /*
                 * <data>
                 *    <user_inf>
                 *       <login>cam1</login>
                 *       <psw>cam1@</psw>
                 *       <guid>0123-45-67-89-ABCDEF</guid>
                 *   </user_inf>
                 * </data>
                 */
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));
                XmlNode root = doc.CreateElement("user_inf");
                doc.DocumentElement.AppendChild(root);

                XmlNode node = null;

                node = doc.CreateElement("login");
                node.InnerText = _user.Login;
                root.AppendChild(node);

                node = doc.CreateElement("psw");
                node.InnerText = _user.Password;
                root.AppendChild(node);

                node = doc.CreateElement("guid");
                // Guid.ToString gives the hyphenated form. Upper-casing it does not affect the
                // round trip, because the Guid string constructor in XmlToData accepts either
                // case.
                node.InnerText = _user.Guid.ToString().ToUpper();
                root.AppendChild(node);

                xmlData = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
                xmlData = null;
            }

            return xmlData;
        }

        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external resources such as a DTD
                // referenced by the incoming text.
                doc.XmlResolver = null;
                string xml = Encoding.UTF8.GetString(raw, index, count);
                doc.LoadXml(xml);

                // Malformed XML, or a guid string the Guid constructor cannot parse, throws here.
                // The catch below logs it and returns false, and _user is left unchanged.
                _user = new UserInfo(Util.GetXmlNodeData(doc, "/data/user_inf/login"),
                                    Util.GetXmlNodeData(doc, "/data/user_inf/psw"),
                                    new Guid(Util.GetXmlNodeData(doc, "/data/user_inf/guid")));
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            return false;
        }

        public UserInfo User
        {
            get { return _user; }
        }

        public override string ToString()
        {
            return String.Format("AuthenticationReq:{0}:user={1}", base.ToString(), _user.Login);
        }
    }
}
