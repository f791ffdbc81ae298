/*
 * Decodes count bytes of raw from index as UTF-8 XML and reads guid, owner and alias from children
 * of the document element. Returns true only if every step succeeds.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// Reading half of CamIDReport: the reverse of DataToXml.
    /// </summary>
    public partial class CamIDReport
    {
        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                string xml = Encoding.UTF8.GetString(raw, index, count);
                doc.LoadXml(xml);

                XmlNode root = doc.DocumentElement;
                // A missing or malformed guid throws; the catch prints the message and returns
                // false, leaving owner and alias as they were.
                _guid = new Guid(Util.GetXmlNodeData(root, "guid"));
                _owner = Util.GetXmlNodeData(root, "owner");
                _alias = Util.GetXmlNodeData(root, "alias");
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            return false;
        }
    }
}
