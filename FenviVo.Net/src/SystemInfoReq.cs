/*
 * Asks for system information with a message whose body carries no values. Serialize appends an
 * empty data element to the NetMessage header. The byte[] constructor parses the header and checks
 * only that the bytes after it are well-formed XML.
 */
using System;
using System.Xml;


using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for SystemInfoReq.
	/// </summary>
	public class SystemInfoReq : NetMessage	{
        #region Ctor
        public SystemInfoReq(eOriginatorType originatorType) : 
            base(NetMessage.ID_SYSTEM_INFO_REQ, originatorType)	{
		}

        /// <summary>
        /// _isValid stores the outcome only when some body follows the header.
        /// </summary>
        public SystemInfoReq(byte[] msg)	{
            this.DeSerialize(msg);
		}

        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
            // A message made of the header alone is rejected with -1, so the empty body from
            // DataToXml is required.
            if((l > 0) && ((msg.Length - l) > 0))
            {
                this._isValid = this.XmlToData(msg, l, msg.Length - l);
                return l;
            }
            return -1;	// Error!
		}
        #endregion

        #region Methods
        public override byte[] Serialize()	{
            byte[] b0 = base.Serialize();
            byte[] b1 = this.DataToXml();
            // For example, an 8-byte header plus the 13-byte body gives 21 bytes.
            byte[] b = new byte[b0.Length + b1.Length];
            int k = 0;
            Util.CopyArray(b0, 0, b, k, b0.Length);
            k += b0.Length;
            Util.CopyArray(b1, 0, b, k, b1.Length);
            k += b1.Length;
            return b;
		}

        protected byte[] DataToXml()	{
            try  {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));
                // The body comes out as <data></data>, which is 13 bytes in UTF-8.
                return System.Text.Encoding.UTF8.GetBytes(xdoc.OuterXml);
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        protected bool XmlToData(byte[] raw, int index, int count)	{
            try {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(xml);
                // No element is read, so any well-formed body passes.
                return true;
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("SystemInfoReq:{0}", 
                base.ToString());
        }
        #endregion
    }
}
