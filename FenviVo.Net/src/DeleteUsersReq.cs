/*
 * Carries a list of Common.UserInfo entries to delete, framed as a NetMessage header followed by a
 * UTF-8 XML body rooted at user_lst. UserListToXml lets each UserInfo append its own node under
 * that root. XmlToUserList rebuilds the list from user_inf children, and DeSerialize marks the
 * message valid only when that produced a list.
 */
using System;
using System.Collections;
using System.Text;
using Common = FenviVo.Common;
using Generic = FenviVo.Generic;
using Xml = System.Xml;

namespace FenviVo.Net {
	public class DeleteUsersReq : NetMessage {
		private ArrayList _userList = null;
		public DeleteUsersReq(Common.eOriginatorType originatorType, ArrayList userList)
			: base(NetMessage.ID_DELETE_USERS_REQ, originatorType) {
			_userList = userList;
		}

		public DeleteUsersReq(byte[] msg) { DeSerialize(msg); }

		protected override int DeSerialize(byte[] msg) {
			int index = base.DeSerialize(msg);
			if (index > 0 && msg.Length - index > 0) {
				// Bad XML gives a null list and leaves the message invalid.
				_userList = XmlToUserList(msg, index, msg.Length - index);
				_isValid = (null != _userList);
				return index;
			}
			return -1;
		}
		public override byte[] Serialize() {
			byte[] baseSer = base.Serialize();
			byte[] serData = UserListToXml();
			byte[] serialized = new byte[baseSer.Length + serData.Length];
			int istr = 0;
			Generic.Util.CopyArray(baseSer, 0, serialized, istr, baseSer.Length);
			istr += baseSer.Length;
			Generic.Util.CopyArray(serData, 0, serialized, istr, serData.Length);
			istr += serData.Length;
			return serialized;
		}

		public ArrayList UserList { get { return _userList; } }

		public override string ToString() {
			return String.Format("DeleteUsersReq:{0},users={1}", base.ToString(), (null == _userList) ? 0 : _userList.Count);
		}

		private byte[] UserListToXml() {
			byte[] serialize = null;
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.LoadXml(String.Format("<{0}></{1}>", "user_lst", "user_lst"));

				// Each ArrayList item is cast to UserInfo; a wrong item type or a null list
				// throws, and the body becomes null.
				foreach (Common.UserInfo user in _userList) {
					user.ToXmlNode(doc, doc.DocumentElement);
				}

				serialize = Encoding.UTF8.GetBytes(doc.OuterXml);
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
				serialize = null;
			}
			return serialize;
		}
		public ArrayList XmlToUserList(byte[] raw, int index, int count) {
			ArrayList userList = new ArrayList();
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.XmlResolver = null;
				string xml = Encoding.UTF8.GetString(raw, index, count);
				doc.LoadXml(xml);
				// Unlike ClientListResp, the root's name is not checked; only direct children
				// named user_inf become entries, and other children such as text or comment nodes
				// are skipped.
				foreach (Xml.XmlNode node in doc.DocumentElement.ChildNodes) {
					if (node.Name.Equals("user_inf")) {
						Common.UserInfo user = new Common.UserInfo(node.OuterXml);
						userList.Add(user);
					}
				}
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
				// One bad user_inf discards the whole list, not just that entry.
				userList = null;
			}
			return userList;
		}
	}
}
