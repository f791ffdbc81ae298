/*
 * Sends an account status and an error text back in a network message. Serialize joins the
 * NetMessage header with a UTF-8 XML body that holds account_status as a decimal byte and descr as
 * text. The byte[] constructor parses the header and then reads both values back. Of the two value
 * constructors, the shorter one leaves the description empty.
 */
using System;
using System.Xml;


using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for RegistrationResp.
	/// </summary>
	public class RegistrationResp : NetMessage	{

        #region Member Vars
        /// <summary>
        /// These defaults hold until a constructor or XmlToData sets the fields; the two-argument
        /// constructor keeps the empty description.
        /// </summary>
        eUserAccountStatus _userAccountStatus = eUserAccountStatus.sValid;
        string _errorDescription = "";
        #endregion

        #region Ctor
        public RegistrationResp(eOriginatorType originatorType, eUserAccountStatus userAccountStatus, string errorDescription) :
            base(11, originatorType)	{
            this._userAccountStatus = userAccountStatus;
            this._errorDescription = errorDescription;
		}

        public RegistrationResp(eOriginatorType originatorType, eUserAccountStatus userAccountStatus) :
            base(11, originatorType)	{
            this._userAccountStatus = userAccountStatus;
		}

        /// <summary>
        /// _isValid stores the outcome only when an XML body follows the header.
        /// </summary>
        public RegistrationResp(byte[] msg)	{
            this.DeSerialize(msg);
		}

        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
            // l marks where the header ends; if nothing follows it there is no body, and -1 is
            // returned.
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

                XmlNode l = null;

                l = xdoc.CreateElement("account_status");
                // The enum is written as its numeric value, so a status backed by 2 becomes the
                // text 2; XmlToData reads it back with a byte default.
                l.InnerText = ((byte)this._userAccountStatus).ToString();
                xdoc.DocumentElement.AppendChild(l);
                l = xdoc.CreateElement("descr");
                l.InnerText = this._errorDescription;
                xdoc.DocumentElement.AppendChild(l);

                return System.Text.Encoding.UTF8.GetBytes(xdoc.OuterXml);
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        protected bool XmlToData(byte[] raw, int index, int count)	{
            try  {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(xml);
                // FirstChild is taken as the data root, so the body must not start with an XML
                // declaration or a comment.
                XmlNode xn = xdoc.FirstChild;
                // The byte-typed default selects the byte overload of GetXmlNodeData, and its
                // result is cast back to the enum without any range check.
                this._userAccountStatus = (eUserAccountStatus)Util.GetXmlNodeData(xn, "account_status", (byte)0);
                // The two-argument overload yields the descr text as a string.
                this._errorDescription = Util.GetXmlNodeData(xn, "descr");
                return true;
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Properties
        public string ErrorDescription
        {
            get { return this._errorDescription; }
        }

        public eUserAccountStatus UserAccountStatus
        {
            get { return this._userAccountStatus; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("RegistrationResp:{0}:user_account_status={1}:err_descr={2}", 
                base.ToString(), this._userAccountStatus, this._errorDescription);
        }
        #endregion
    }
}
