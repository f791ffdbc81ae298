/*
 * Carries a list of Common.ClientInfo entries as a NetMessage header followed by a UTF-8 XML body
 * rooted at client_lst. ClientListToXml has each entry append its own node under that root.
 * XmlToClientList rebuilds entries from every /client_lst/client node by passing the node's
 * OuterXml to the ClientInfo constructor. The received list is exposed as-is through ClientList.
 */
using System;
using System.Collections;
using System.Text;
using Common = FenviVo.Common;
using Generic = FenviVo.Generic;
using Xml = System.Xml;

namespace FenviVo.Net {
	public class ClientListResp : NetMessage {
		private ArrayList _clientList = null;
		public ClientListResp(Common.eOriginatorType originatorType, ArrayList clientList)
			: base(NetMessage.ID_CLIENT_LIST_RESP, originatorType) {
			_clientList = clientList;
		}

		public ClientListResp(byte[] msg) { DeSerialize(msg); }

		protected override int DeSerialize(byte[] msg) {
			int index = base.DeSerialize(msg);
			if (index > 0 && msg.Length - index > 0) {
				// A body that fails to parse gives a null list and leaves the message invalid.
				_clientList = XmlToClientList(msg, index, msg.Length - index);
				_isValid = (null != _clientList);
				return index;
			}
			return -1;
		}
		public override byte[] Serialize() {
			byte[] baseSer = base.Serialize();
			byte[] serData = ClientListToXml();
			byte[] serialized = new byte[baseSer.Length + serData.Length];
			int istr = 0;
			Generic.Util.CopyArray(baseSer, 0, serialized, istr, baseSer.Length);
			istr += baseSer.Length;
			Generic.Util.CopyArray(serData, 0, serialized, istr, serData.Length);
			istr += serData.Length;
			return serialized;
		}

		public ArrayList ClientList { get { return _clientList; } }

		public override string ToString() {
			// A null list counts as 0.
			return String.Format("ClientListResp:{0},clients={1}", base.ToString(), (null == _clientList) ? 0 : _clientList.Count);
		}

		private byte[] ClientListToXml() {
			byte[] serialize = null;
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.LoadXml(String.Format("<{0}></{1}>", "client_lst", "client_lst"));

				// The foreach casts each ArrayList item to ClientInfo; an item of another type, or
				// a null list, throws, and the catch turns that into a null body.
				foreach (Common.ClientInfo client in _clientList) {
					client.ToXmlNode(doc, doc.DocumentElement);
				}

				serialize = Encoding.UTF8.GetBytes(doc.OuterXml);
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
				serialize = null;
			}
			return serialize;
		}
		private ArrayList XmlToClientList(byte[] raw, int index, int count) {
			ArrayList clientList = new ArrayList();
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.XmlResolver = null;
				string xml = Encoding.UTF8.GetString(raw, index, count);
				doc.LoadXml(xml);
				// The absolute path requires the root to be client_lst; a different root or an
				// empty <client_lst/> gives an empty but non-null list, which still counts as
				// valid.
				Xml.XmlNodeList nodelist = doc.SelectNodes("/client_lst/client");
				foreach (Xml.XmlNode node in nodelist) {
					Common.ClientInfo client = new Common.ClientInfo(node.OuterXml);
					clientList.Add(client);
				}
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
				// A failure from any single ClientInfo discards the entries already read.
				clientList = null;
			}
			return clientList;
		}
	}
}
