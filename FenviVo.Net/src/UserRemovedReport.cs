/*
 * Reports that a user was removed, carrying that user's UserInfo inside a DATA root after the base
 * header. Serialize builds the body through DataToXml, where the UserInfo writes its own markup.
 * On receipt, DeSerialize reads the header and gives the body to XmlToData, which rebuilds the
 * UserInfo from the root's inner markup and sets validity.
 */
using System;
using System.Xml;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Net
{
	public class UserRemovedReport : NetMessage
	{
		private UserInfo _user = null;

        //constructor
        public UserRemovedReport(eOriginatorType originatorType, UserInfo user)
            : base(NetMessage.ID_USER_REMOVED, originatorType)
        {
            // The UserInfo is stored by reference and is serialized in whatever state it is in
            // when Serialize runs.
            _user = user;
        }

        public UserRemovedReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);
            // With no bytes after a readable header, the method returns -1 without touching
            // _isValid.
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

        public UserInfo User
        {
            get
            {
                return (_user);
            }
        }

        public override string ToString()
        {
            return (String.Format("UserRemovedReport:{0},client={1}", base.ToString(), _user));
        }

        private byte[] DataToXml()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_DATA, Xml.NODE_DATA));

				// ToXmlNode writes the user under DATA; that inner markup is what XmlToData reads
				// back.
				_user.ToXmlNode(xmlDoc, xmlDoc.DocumentElement);

                return (System.Text.Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        private bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                XmlDocument xmlDoc = new XmlDocument();
                // Prevents external DTDs or entities in the received XML from being fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);
                // Only the markup inside DATA is passed on, not the DATA element itself.
                _user = new UserInfo(xmlDoc.DocumentElement.InnerXml);
                return true;
            }
            catch (Exception e)
            {
                // When parsing fails _user is left unset, null for a byte-built message, and the
                // false result makes the report invalid.
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
	}
}
