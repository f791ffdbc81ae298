/*
 * Acknowledges a notification with a message whose body carries no values. Serialize appends an
 * empty data element to the NetMessage header. The byte[] constructor parses the header and then
 * checks only that the rest is well-formed XML.
 */
using System;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for SendNotificationResp.
	/// </summary>
	public class SendNotificationResp : NetMessage {
        #region Ctor
        public SendNotificationResp(eOriginatorType originatorType) : 
            base(NetMessage.ID_SEND_NOTIFICATION_RESP, originatorType)	{
		}

        public SendNotificationResp(byte[] msg)	{
            this.DeSerialize(msg);
		}

        /// <summary>
        /// The body must be present even though it holds no values; a header with no following
        /// bytes returns -1.
        /// </summary>
        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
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
            // For example, a 10-byte header plus the 13-byte body gives a 23-byte message.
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
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.LoadXml(xml);
                // Success means only that the body parsed; its contents are never read.
                return true;
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("SendNotificationResp: {0}", 
                base.ToString());
        }
        #endregion
    }
}
