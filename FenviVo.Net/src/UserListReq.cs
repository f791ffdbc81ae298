/*
 * Requests a user list on behalf of the named user, sending the login as a DATA/LOGIN element
 * after the base header. Serialize appends the XML from DataToXml to the header. The byte
 * constructor runs DeSerialize, which hands the body to XmlToData to fill _user and set validity.
 * The name keeps the case it was given, both when the request is built and when it is read.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Net
{
	public class UserListReq : NetMessage
	{
        public UserListReq(eOriginatorType originatorType, string user)
            : base(NetMessage.ID_USER_LIST_REQ, originatorType)
        {
            // The name is stored as given, with no lowercasing in either direction.
            _user = user;
		}

		public UserListReq(byte[] msg)
		{
			DeSerialize(msg);
		}

        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);
            // A message that is only a header returns -1, and _isValid is not assigned here.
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
                // InnerText escapes markup characters in the name, so the DATA body stays
                // well-formed.
                userNode.InnerText = this._user;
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
                // LOGIN is read under the root whatever the root is named, with "" as the
                // fallback.
                this._user = Util.GetXmlNodeData(xmlDoc.DocumentElement, Xml.NODE_LOGIN, "");
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }


		/// <summary>
		/// Although declared after the methods, this initializer runs before any constructor body.
		/// User is therefore "" when the body cannot be parsed.
		/// </summary>
		private string _user = "";

		public string User
		{
			get
			{
				return _user;
			}
		}

		public override string ToString()
		{
			return(String.Format("UserListReq:{0},user={1}", base.ToString(), _user));
		}

	}
}
