/*
 * Carries the authentication result from the Mediator as the 3-byte header followed by a UTF-8 XML
 * payload holding the result number and a description. For sending, Serialize appends the output
 * of DataToXml to the header from base.Serialize. For receiving, the byte[] constructor runs
 * DeSerialize, which reads the header through the base and passes the remaining bytes to
 * XmlToData; the result of XmlToData becomes IsValid. Until a received message parses, Result
 * reads rInvalidLogin and ErrorDescription reads an empty string.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{    
    /// <summary>
    /// Mediator -> Client
    /// This message provide the authentication result.
    /// </summary>
    public class AuthenticationResp : NetMessage
    {
        /// <summary>
        /// Defaults to rInvalidLogin, so a received message whose payload is missing, or fails
        /// before this field is read, never reads as a success.
        /// </summary>
        private eAuthenticationResult _authResult = eAuthenticationResult.rInvalidLogin;
        private string _errorDescription = "";

        public AuthenticationResp(eOriginatorType originatorType, eAuthenticationResult authResult, string errorDescription) : 
            base(NetMessage.ID_AUTHENTICATION_RESP, originatorType)
        {
            _authResult = authResult;
            _errorDescription = errorDescription;
        }
        /// <summary>
        /// This overload leaves the description empty.
        /// </summary>
        public AuthenticationResp(eOriginatorType originatorType, eAuthenticationResult authResult) : 
            base(NetMessage.ID_AUTHENTICATION_RESP, originatorType)
        {
            _authResult = authResult;
        }

        public AuthenticationResp(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // The base returns 3 when the header is complete, or -1 for a null or short buffer.
            int i = base.DeSerialize(msg);
            if(i > 0)
            {
                if(msg.Length - i > 0)
                {
                    // This returns the offset 3 even when the XML fails to parse, so callers must
                    // check IsValid, not the return value.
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

            // If DataToXml caught an error, xmlData is null and reading its Length throws here.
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
                 *   <auth_res>0</auth_res>
                 *   <descr></descr>
                 * </data>
                 */
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));

                XmlNode node = null;

                // XmlToData finds auth_res and descr by name under the root, so their order in the
                // payload does not matter to the reader.
                node = doc.CreateElement("auth_res");
                // The result is sent as its numeric byte value, not its name.
                node.InnerText = ((byte)_authResult).ToString();
                doc.DocumentElement.AppendChild(node);

                node = doc.CreateElement("descr");
                node.InnerText = _errorDescription;
                doc.DocumentElement.AppendChild(node);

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
                // Without a resolver, loading received bytes does not fetch external resources
                // such as DTDs.
                doc.XmlResolver = null;
                string xml = Encoding.UTF8.GetString(raw, index, count);
                doc.LoadXml(xml);

                // FirstChild is the <data> element only when the XML has no declaration or leading
                // node, which DataToXml never writes.
                XmlNode root = doc.FirstChild;
                // A missing or unparseable auth_res falls back to rInvalidLogin, never to rOk.
                _authResult = (eAuthenticationResult) Util.GetXmlNodeData(root, "auth_res", (byte) eAuthenticationResult.rInvalidLogin);
                // If this lookup throws, _authResult may already hold the parsed value, but the
                // method returns false and the message stays invalid.
                _errorDescription = Util.GetXmlNodeData(root, "descr");
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Description of the error 
        /// </summary>
        public string ErrorDescription
        {
            get { return _errorDescription; }
        }

        public eAuthenticationResult Result
        {
            get { return _authResult; }
        }

        public override string ToString()
        {
            // The text form shows the enum name of the result, while the wire form carries its
            // number.
            return String.Format("AuthenticationResp:{0}:auth_result={1}:err_descr={2}", base.ToString(), _authResult, _errorDescription);
        }
    }
}
