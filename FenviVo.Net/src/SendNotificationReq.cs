/*
 * Carries a ServerNotification in a network message. Serialize joins the NetMessage header with a
 * UTF-8 XML body in which the notification writes itself under a data root. The byte[] constructor
 * parses the header and then rebuilds the notification from the markup inside that root.
 */
using System;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for SendNotificationReq.
	/// </summary>
	public class SendNotificationReq : NetMessage {

        #region Member Vars
        ServerNotification _notif = null;
        #endregion

        #region Ctor
        public SendNotificationReq(eOriginatorType originatorType, ServerNotification notif) : 
            base(NetMessage.ID_SEND_NOTIFICATION_REQ, originatorType)	{
            this._notif = notif;
		}

        /// <summary>
        /// _isValid records the result only when bytes follow the header.
        /// </summary>
        public SendNotificationReq(byte[] msg)	{
            this.DeSerialize(msg);
		}

        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
            // A header with no following bytes yields -1 and leaves the notification unset.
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
            // Header and body are placed back to back; for example, 16 header bytes and 90 body
            // bytes give 106 bytes with the body at index 16.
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
                // A null _notif throws here, and the catch returns null.
                this._notif.ToXmlNode(xdoc, xdoc.DocumentElement);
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
                // InnerXml drops the data wrapper, so for a body <data><n/></data> the
                // notification is built from <n/>; an empty root hands over an empty string.
                this._notif = new ServerNotification(xdoc.DocumentElement.InnerXml);
                return true;
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Properties
        public ServerNotification Notification
        {
            get { return this._notif; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("SendNotificationReq:{0};notif={1}", 
                base.ToString(), this._notif);
        }
        #endregion
    }
}
