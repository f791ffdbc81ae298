/*
 * Carries an invoice, a user, a service type, a period and a fee over the network. The bytes are
 * the NetMessage header followed by a UTF-8 XML body under a data root. Serialize writes the
 * header and appends what DataToXml builds. The byte[] constructor runs DeSerialize, which parses
 * the header, passes the remaining bytes to XmlToData and stores its result in _isValid. Writer
 * and reader must agree on the element names and on sending the service type as a byte.
 */
using System;
using System.Xml;


using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for StartTransactionReq.
	/// </summary>
	public class StartTransactionReq : NetMessage {

        #region Member Vars
        string _invoice = "";
        string _user = "";
        UserInfo.eServiceType _service = UserInfo.eServiceType.sBasic;
        /// <summary>
        /// The period and fee are carried as plain numbers; their units are not defined here.
        /// </summary>
        int _period = 0;
        float _fee = 0;
        #endregion

        #region Ctor
        public StartTransactionReq(eOriginatorType originatorType, string invoice, string user, 
            UserInfo.eServiceType service, int period, float fee) : 
            base(57, originatorType)	{
            this._invoice = invoice;
            this._user = user;
            this._service = service;
            this._period = period;
            this._fee = fee;
		}

        public StartTransactionReq(byte[] msg)	{
            // The return value of DeSerialize is dropped, so a caller can only learn about failure
            // through _isValid.
            this.DeSerialize(msg);
		}

        /// <summary>
        /// A message with a header but no payload gives -1 and does not touch _isValid.
        /// </summary>
        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
            // The payload is everything after the header, e.g. a header length of 10 in a 40-byte
            // message passes index 10 and count 30 to XmlToData; a 10-byte message has no payload
            // and gets -1.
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
            // The buffer is exactly header plus payload, and k is the write offset. A null from
            // DataToXml makes b1.Length throw here.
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

                // Each child is added under the data root in a fixed order, though the reader
                // finds each one by path, so the order does not matter.
                XmlNode l = null;
                l = xdoc.CreateElement("invoice");
                l.InnerText = this._invoice;
                xdoc.DocumentElement.AppendChild(l);

                l = xdoc.CreateElement("user");
                l.InnerText = this._user;
                xdoc.DocumentElement.AppendChild(l);

                l = xdoc.CreateElement("service_type");
                // The service type is sent as its byte value.
                l.InnerText = ((byte)this._service).ToString();
                xdoc.DocumentElement.AppendChild(l);

                l = xdoc.CreateElement("serv_per");
                l.InnerText = this._period.ToString();
                xdoc.DocumentElement.AppendChild(l);

                l = xdoc.CreateElement("fee");
                // The fee uses the current culture's ToString, so a comma decimal separator can be
                // written.
                l.InnerText = this._fee.ToString();
                xdoc.DocumentElement.AppendChild(l);

                return System.Text.Encoding.UTF8.GetBytes(xdoc.OuterXml);
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
                // A null result is not handled by Serialize, which fails on it.
                return null;
            }
        }

        protected bool XmlToData(byte[] raw, int index, int count)	{
            try {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(xml);
                // Absolute paths from the document, so the root must be named data.
                this._invoice = Util.GetXmlNodeData(xdoc, "/data/invoice");
                this._user = Util.GetXmlNodeData(xdoc, "/data/user");
                // A missing service_type reads as 0 and is cast straight to the enum, so the
                // sBasic field default is overwritten either way.
                this._service = (UserInfo.eServiceType)Util.GetXmlNodeData(xdoc, "/data/service_type", (byte)0);
                // A missing serv_per reads as 0.
                this._period = Util.GetXmlNodeData(xdoc, "/data/serv_per", 0);
                // Read back as a double and narrowed to float; a missing fee reads as 0.
                this._fee = (float)Util.GetXmlNodeData(xdoc, "/data/fee", 0.0);
                return true;
            } catch(Exception e) {
                // The exception is only printed to the console; the caller sees false, which
                // DeSerialize stores in _isValid.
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

        public string User
        {
            get { return this._user; }
        }

        public UserInfo.eServiceType Service
        {
            get { return this._service; }
        }

        public int Period
        {
            get { return this._period; }
        }

        public float Fee
        {
            get { return this._fee; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            // The fee is formatted with the current culture here as well.
            return string.Format("StartTransactionReq:{0}; invoice={1}; user={2}; service={3}; period={4}; fee={5}", 
                base.ToString(), this._invoice, 
                this._user, this._service, this._period, this._fee);
        }
        #endregion
    }
}
