/*
 * Returns the details of one user as a UserInfo, sent after the base header inside a USER_LIST XML
 * root. UserInfoToXml lets the UserInfo append its own element to that root. XmlToUserInfo finds
 * the first USER_INFO child and rebuilds a UserInfo from its markup. DeSerialize marks the message
 * valid only when that object was produced.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Net
{
	public class UserInfoResp : NetMessage
	{
		private UserInfo _user = null;

        //constructor
        public UserInfoResp(eOriginatorType originatorType, UserInfo user)
            : base(NetMessage.ID_USER_INFO_RESP, originatorType)
        {
			// A null user is replaced by an empty UserInfo, so a message built this way always has
			// an object to serialize.
			_user = user == null ? new UserInfo() : user;
        }

        public UserInfoResp(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {

            int index = base.DeSerialize(msg);
            // Only bytes after a readable header are parsed; otherwise the method returns -1 and
            // _isValid is not assigned here.
            if (index > 0 && msg.Length - index > 0)
            {
                _user = this.XmlToUserInfo(msg, index, msg.Length - index);
				_isValid = (_user == null ? false : true);
                return index;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] data1 = base.Serialize();
            byte[] data2 = this.UserInfoToXml();
            byte[] result = new byte[data1.Length + data2.Length];
            int index = 0;
            Util.CopyArray(data1, 0, result, index, data1.Length);
            index += data1.Length;
            Util.CopyArray(data2, 0, result, index, data2.Length);
            index += data2.Length;
            return (result);
        }

		public UserInfo User
		{
			get
			{
				return (_user);
			}
		}

		public override string ToString()
		{
			return(String.Format("UserInfoResp:{0},user={1}", base.ToString(), _user));
		}

        private byte[] UserInfoToXml()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_USER_LIST, Xml.NODE_USER_LIST));
				// ToXmlNode adds the user's element under the USER_LIST root, where XmlToUserInfo
				// later looks for it among the root's children.
				_user.ToXmlNode(xmlDoc, xmlDoc.DocumentElement);

                return (System.Text.Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        public UserInfo XmlToUserInfo(byte[] raw, int index, int count)
        {
            UserInfo info = null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xmlDoc.LoadXml(xml);

                XmlNodeList nodes = xmlDoc.SelectNodes("/" +
                    Xml.NODE_USER_LIST + "/" + Xml.NODE_USER_LIST);
                // Only direct children of the root are checked, and the loop stops at the first
                // USER_INFO, so any later ones are ignored.
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                     if(node.Name.Equals(Xml.NODE_USER_INFO))
					{
						// OuterXml passes the USER_INFO element itself, tags included, to the
						// UserInfo constructor.
						info = new UserInfo(node.OuterXml);
						break;
					}
                }
            }
            catch (Exception e)
            {
                // info is assigned only after the constructor returns, so it stays null on failure
                // and DeSerialize marks the message invalid.
                Console.WriteLine("### " + e.Message);
            }
            // Also null when the body parses but has no USER_INFO child.
            return info;
        }
	}
}
