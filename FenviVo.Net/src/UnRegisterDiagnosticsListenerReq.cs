/*
 * Asks to stop diagnostics listening for a list of eDiagnosticsType values. The list travels after
 * the base header as UTF-8 XML: a <data> root holding one <diagnostics> element with one <type>
 * child per value, written as its byte number. Serialize builds that XML and adds it after the
 * header. DeSerialize, run by the byte-array constructor, reads the numbers back into a new
 * ArrayList. The message is valid only if the XML parsed.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    public class UnRegisterDiagnosticsListenerReq : NetMessage
    {
        /// <summary>
        /// The list keeps the caller's ArrayList as given. It stays null after parsing when the XML
        /// has no &lt;type&gt; elements.
        /// </summary>
        private System.Collections.ArrayList _diagnosticsTypes = null;

       public UnRegisterDiagnosticsListenerReq(eOriginatorType originatorType,System.Collections.ArrayList diagnosticsTypes)
           : base(NetMessage.ID_UNREGISTER_DIAGNOSTICS_LISTENER_REQ, originatorType)
        {
            _diagnosticsTypes = diagnosticsTypes;            
        }

        public UnRegisterDiagnosticsListenerReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // Needs a positive header offset and at least one XML byte after it; otherwise -1 and
            // the list is left as it was.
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

                // The <diagnostics> element is written even when the list is null or empty. In
                // that case the XML is just <data><diagnostics /></data>.
                XmlNode diagnosticsTypeNode = doc.CreateElement("diagnostics");
                doc.DocumentElement.AppendChild(diagnosticsTypeNode);

                if (_diagnosticsTypes != null)
                {
                    // Each element must be an eDiagnosticsType, because foreach casts it. A list
                    // holding values numbered 1 and 3 gives <type>1</type><type>3</type>.
                    foreach (eDiagnosticsType type in _diagnosticsTypes)
                    {
                        XmlNode typeNode = doc.CreateElement("type");
                        // Written as the enum's number cast to byte, which is what byte.Parse in
                        // XmlToData expects.
                        typeNode.InnerText = ((Byte)type).ToString();
                        diagnosticsTypeNode.AppendChild(typeNode);
                    }
                }
                
               return System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch (Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
                return null;
            }

        }
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument xd = new System.Xml.XmlDocument();
                xd.XmlResolver = null;
                string xml = (System.Text.Encoding.UTF8.GetString(raw, index, count));
                xd.LoadXml(xml);

                // Finds <type> elements at any depth, not only under <diagnostics>.
                XmlNodeList sourceTypeNodeList = xd.GetElementsByTagName("type");
                // With no <type> elements the list is not replaced, yet the parse still counts as
                // a success.
                if (sourceTypeNodeList != null && sourceTypeNodeList.Count > 0)
                {
                    _diagnosticsTypes = new System.Collections.ArrayList();
                    foreach (XmlNode node in sourceTypeNodeList)
                    {
                        // byte.Parse throws on text that is not a number from 0 to 255. The catch
                        // below then makes the whole message invalid.
                        _diagnosticsTypes.Add((eDiagnosticsType)byte.Parse(node.InnerText));
                    }
                }
                // A list partly filled before an exception keeps the values added so far, but
                // false is returned.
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

        public System.Collections.ArrayList DiagnosticsTypes { get { return _diagnosticsTypes; } }

        #endregion

        public override string ToString()
        {
            return string.Format("UnRegisterDiagnosticsListenerReq:{0};client_type={1}", 
                base.ToString(), 
                _diagnosticsTypes);
        }

    }
}
