/*
 * Sends a list of UserInfo entries after the base header as a USER_LIST XML body, together with an
 * index and a total. UserListToXml writes TOTAL and INDEX first, then one element per user through
 * UserInfo.ToXmlNode. XmlToUserList reads the two numbers into the fields and rebuilds a UserInfo
 * from each USER_INFO child. DeSerialize marks the message valid only when that list is produced.
 * ToString prints the counts followed by one numbered line per user.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Net
{
	public class UserListResp : NetMessage
	{
        /// <summary>
        /// Holds UserInfo objects; it is null after a received body fails to parse.
        /// </summary>
        private ArrayList _userList = null;
        /// <summary>
        /// _index and _total are carried as given and are never checked against the size of the
        /// list.
        /// </summary>
        private int _index = 0;
        private int _total = 0;

        //contructors
        public UserListResp(eOriginatorType originatorType, ArrayList userList) 
            : base(NetMessage.ID_USER_LIST_RESP, originatorType)
        {
			_userList = userList;
			_index = 0;
			// Without explicit values, index is 0 and total is the list's own count, for example 0
			// and 5 for five users.
			_total = userList.Count;
		}

        public UserListResp(eOriginatorType originatorType, ArrayList userList, int index, int total)
            : base(NetMessage.ID_USER_LIST_RESP, originatorType)
        {
            _userList = userList;
            _index = index;
            _total = total;
        }

        public UserListResp(byte[] msg)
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
                _userList = this.XmlToUserList(msg, index, msg.Length - index);
				_isValid = (null != _userList);
                return index;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] data1 = base.Serialize();
            byte[] data2 = this.UserListToXml();
            byte[] result = new byte[data1.Length + data2.Length];
            int index = 0;
            Util.CopyArray(data1, 0, result, index, data1.Length);
            index += data1.Length;
            Util.CopyArray(data2, 0, result, index, data2.Length);
            index += data2.Length;
            return (result);
        }

		public ArrayList UserList
		{
			get
			{
				return (_userList);
			}
		}

		public int Total
		{
			get
			{
				return _total;
			}
		}

        public int Index
        {
            get
            {
                return _index;
            }
        }

		public override string ToString()
		{
            StringBuilder sb = new StringBuilder();
			// A null user list, as after a byte message with no body, counts as empty.
			sb.Append(String.Format("UserListResp:{0},users={1},index={2},total={3}", base.ToString(), (null == _userList) ? 0 : _userList.Count, _index, _total));
            int n = 0;
			// Numbering starts at 1. The newline before the first entry is added only when there
			// is at least one user, so an empty list prints on a single line.
			foreach(UserInfo info in (null == _userList) ? new ArrayList() : _userList)
            {
                if (n == 0)
                {
                    sb.Append("\n");
                }
                sb.Append(String.Format("{0}: {1}\n", n+1, info));
                n++;
            }
            return (sb.ToString());
		}

        private byte[] UserListToXml()
        {
            try
            {
                XmlDocument xmlDoc;
                XmlNode childNode;

                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(String.Format("<{0}></{1}>", Xml.NODE_USER_LIST, Xml.NODE_USER_LIST));

                // TOTAL and INDEX come before the user elements, and the reader passes over them
                // because it builds users only from USER_INFO children.
                childNode = xmlDoc.CreateElement(Xml.NODE_TOTAL);
                childNode.InnerText = _total.ToString();
                xmlDoc.DocumentElement.AppendChild(childNode);

                childNode = xmlDoc.CreateElement(Xml.NODE_INDEX);
                childNode.InnerText = _index.ToString();
                xmlDoc.DocumentElement.AppendChild(childNode);

                foreach(UserInfo user in _userList)
				{
					user.ToXmlNode(xmlDoc, xmlDoc.DocumentElement);
				}

                return (System.Text.Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        public ArrayList XmlToUserList(byte[] raw, int index, int count)
        {
            ArrayList userList = new ArrayList();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xmlDoc.LoadXml(xml);
                // Both numbers are read before the users, with 0 as the fallback. They stay stored
                // even if a later user entry fails and the list becomes null.
                _total = Util.GetXmlNodeData(xmlDoc.DocumentElement, Xml.NODE_TOTAL, 0);
                _index = Util.GetXmlNodeData(xmlDoc.DocumentElement, Xml.NODE_INDEX, 0);
                XmlNodeList nodes = xmlDoc.SelectNodes("/" +
                    Xml.NODE_USER_LIST + "/" + Xml.NODE_USER_LIST);
                // Only direct children named USER_INFO become entries. A body with no users gives
                // an empty list, which is still valid.
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
					if(node.Name.Equals(Xml.NODE_USER_INFO))
					{
						UserInfo info = new UserInfo(node.OuterXml);
						userList.Add(info);
					}
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("### " + e.Message);
                // A single bad entry discards the whole list.
                userList = null;
            }
            return userList;
        }
	}
}
