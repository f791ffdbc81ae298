/*
 * Returns an invoice string in a network message. Serialize joins the NetMessage header with a
 * UTF-8 XML body that holds one invoice element under a data root. The byte[] constructor parses
 * the header and then reads the invoice back.
 */
using System;
using System.Xml;


using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for StartTransactionResp.
	/// </summary>
	public class StartTransactionResp : NetMessage  {

        #region Member Vars
        /// <summary>
        /// Empty until the constructor or XmlToData sets it.
        /// </summary>
        string _invoice = "";
        #endregion

        #region Ctor
        public StartTransactionResp(eOriginatorType originatorType, string invoice) : 
            base(58, originatorType)	{
            this._invoice = invoice;
		}

        public StartTransactionResp(byte[] msg)	{
            this.DeSerialize(msg);
		}

        /// <summary>
        /// _isValid is set only when an XML body follows the header; otherwise -1 is returned.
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
            // Header and body sit back to back; for example, 14 header bytes and 45 body bytes
            // give 59 bytes with the body at index 14.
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
                XmlNode l = xdoc.CreateElement("invoice");
                // The InnerText setter escapes markup characters, so an invoice containing < or &
                // is stored as text rather than as elements.
                l.InnerText = this._invoice;
                xdoc.DocumentElement.AppendChild(l);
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
                // The path is given from the document down through the data root that DataToXml
                // writes.
                this._invoice = Util.GetXmlNodeData(xdoc, "/data/invoice");
                return true;
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Properties
        public string Invoice
        {
            get { return this._invoice; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("StartTransactionResp:{0};invoice={1}", 
                base.ToString(), this._invoice);
        }
        #endregion
    }
}
