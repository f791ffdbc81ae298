/*
 * Wraps a UserInfo in a network message. Serialize joins the NetMessage header bytes with a UTF-8
 * XML body, built by letting the UserInfo write itself under a data root. The byte[] constructor
 * parses the header and then rebuilds the UserInfo from the user_inf element of the body.
 */
using System;
using System.Xml;


using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for RegistrationReq.
	/// </summary>
	public class RegistrationReq : NetMessage  {

        #region Member Vars
        UserInfo _user = null;
        #endregion

        #region Ctor
        public RegistrationReq(eOriginatorType originatorType, UserInfo user) : 
            base(NetMessage.ID_REGISTRATION_REQ, originatorType)	{
            this._user = user;
		}

        /// <summary>
        /// _isValid records the outcome only when bytes follow the header; a message that is only a
        /// header makes DeSerialize return -1.
        /// </summary>
        public RegistrationReq(byte[] msg)	{
            this.DeSerialize(msg);
		}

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
            // The result holds the header first, with the XML body following at offset b0.Length.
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
                // _user must be set; a null user throws here, and the method returns null through
                // the catch.
                this._user.ToXmlNode(xdoc, xdoc.DocumentElement);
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
                // FirstChild is the data root only when the body has no XML declaration or leading
                // comment, which holds for text produced by DataToXml.
                foreach(XmlNode xn in xdoc.FirstChild)
                {
                    // Only the first user_inf child is used, and its full markup is handed to
                    // UserInfo; a body without one makes the method return false.
                    if(xn.Name.Equals("user_inf"))
                    {
                        this._user = new UserInfo(xn.OuterXml);
                        return true;
                    }
                }
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Properties
        public UserInfo User
        {
            get { return this._user; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("RegistrationReq:{0}:user={1}", 
                base.ToString(), this._user);
        }
        #endregion
    }
}
