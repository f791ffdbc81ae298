/*
 * Requests information about one user by login, sending the name in lowercase as a DATA/LOGIN body
 * after the base header. Lowercasing is applied both when the request is built and when it is read
 * from bytes, so User is lowercase on either side. Serialize and DeSerialize frame the message as
 * header then UTF-8 XML, and XmlToData decides validity.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Net
{
	public class UserInfoReq : NetMessage
	{
		private string _user = "";

		public UserInfoReq(eOriginatorType originatorType, string user)
            : base(NetMessage.ID_USER_INFO_REQ, originatorType)
		{
			// Because of this, "Alice" and "alice" produce the same request.
			_user = user.ToLower();
		}

		public UserInfoReq(byte[] msg)
		{
			DeSerialize(msg);
		}

        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);
            // With no bytes after a readable header, the method returns -1 without parsing and
            // leaves _isValid unassigned here.
            if (index > 0 && msg.Length - index > 0)
            {
                _isValid = this.XmlToData(msg, index, msg.Length - index);
                return index;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] data1 = base.Serialize();
            byte[] data2 = this.DataToXml();
            byte[] result = new byte[data1.Length + data2.Length];
            int index = 0;
            Util.CopyArray(data1, 0, result, index, data1.Length);
            index += data1.Length;
            Util.CopyArray(data2, 0, result, index, data2.Length);
            index += data2.Length;
            return (result);
        }

        protected byte[] DataToXml()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_DATA, Xml.NODE_DATA));

                XmlNode userNode = xmlDoc.CreateElement(Xml.NODE_LOGIN);
                // InnerText escapes markup characters, so the body stays well-formed for any
                // login.
                userNode.InnerText = _user;
                xmlDoc.DocumentElement.AppendChild(userNode);

                return (System.Text.Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xmlDoc.LoadXml(xml);
                // LOGIN is looked up under the root whatever the root is named, with "" as the
                // fallback. The name is lowercased again, so a mixed-case name received from a
                // peer still ends up lowercase.
                _user = Util.GetXmlNodeData(xmlDoc.DocumentElement, Xml.NODE_LOGIN, "").ToLower();
                return true;
            }
            catch (Exception e)
            {
                // The error is only logged, and false marks the request invalid in DeSerialize.
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }

		public string User
		{
			get
			{
				return _user;
			}
		}

		public override string ToString()
		{
			return (String.Format("UserInfoReq:{0}, user={1}", base.ToString(), _user));
		}
	}
}
