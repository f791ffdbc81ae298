/*
 * Answers a guest list request with the owning user and the logins of that user's guests, sent
 * after the base header as a GUEST_LIST XML body. GuestListToXml writes one USER element first and
 * then a LOGIN element for each guest string. XmlToGuestList reads the same shape back: it sets
 * _user as a side effect and returns the guests. DeSerialize treats a null list as an invalid
 * message, and the ClientList property exposes the guest strings.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Net;
using FenviVo.Generic;


namespace FenviVo.Net
{
	/// <summary>
	/// UserGuestListResp: contain the list of guest login names
	/// </summary>
	public class UserGuestListResp : NetMessage
	{
		private string _user = "";
		/// <summary>
		/// Holds plain strings, one guest login each; GuestListToXml casts every entry to string as
		/// it writes.
		/// </summary>
		private ArrayList _guestList = null;

        //constructor
        public UserGuestListResp(eOriginatorType originatorType, string user, ArrayList guestList)
            : base(NetMessage.ID_USER_GUEST_LIST_RESP, originatorType)
        {
			_user = user;
			_guestList = guestList;
        }

        public UserGuestListResp(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);
            if (index > 0 && msg.Length - index > 0)
            {
                _guestList = this.XmlToGuestList(msg, index, msg.Length - index);
				_isValid = (null != _guestList);
                return index;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] data1 = base.Serialize();
            byte[] data2 = this.GuestListToXml();
            byte[] result = new byte[data1.Length + data2.Length];
            int index = 0;
            Util.CopyArray(data1, 0, result, index, data1.Length);
            index += data1.Length;
            Util.CopyArray(data2, 0, result, index, data2.Length);
            index += data2.Length;
            return (result);
        }

		public ArrayList ClientList
		{
			get
			{
				return (_guestList);
			}
		}

		public override string ToString()
		{
			// A null guest list, as after a byte message with no body, counts as 0.
			return (String.Format("UserGuestListResp:{0},grabbers={1}", base.ToString(), (null == _guestList) ? 0 : _guestList.Count));
		}

		private byte[] GuestListToXml()
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_GUEST_LIST, Xml.NODE_GUEST_LIST));
				// The owner is written before the guests, so it is the first child of the root.
				XmlElement childNode = xmlDoc.CreateElement(Xml.NODE_USER);
				childNode.InnerText = _user;
				xmlDoc.DocumentElement.AppendChild(childNode);
				foreach(string user in _guestList)
				{
					childNode = xmlDoc.CreateElement(Xml.NODE_LOGIN);
					childNode.InnerText = user;
					xmlDoc.DocumentElement.AppendChild(childNode);
				}

				return (System.Text.Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
			}
			catch(Exception e)
			{
				Console.WriteLine("### " + e.Message);
				return null;
			}
		}

		public ArrayList XmlToGuestList(byte[] raw, int index, int count)
		{
			ArrayList guestList = new ArrayList();
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
				xmlDoc.LoadXml(xml);
				// FirstChild is the root element here because the serialized text has no XML
				// declaration in front of it.
				_user = Util.GetXmlNodeData(xmlDoc.FirstChild, Xml.NODE_USER);

				// Only LOGIN children directly under GUEST_LIST are taken, so the USER element is
				// never counted as a guest. A body with no guests gives an empty list, which is
				// still valid.
				XmlNodeList nodes = xmlDoc.SelectNodes("/" + Xml.NODE_GUEST_LIST + 
					"/" + Xml.NODE_LOGIN);
				foreach(XmlNode node in nodes)
				{
					guestList.Add(node.InnerText);
				}

			}
			catch(Exception e)
			{
				Console.WriteLine("### " + e.Message);
				// A parse failure yields null even when _user was already set above.
				guestList = null;
			}
			return guestList;
		}

	}
}
