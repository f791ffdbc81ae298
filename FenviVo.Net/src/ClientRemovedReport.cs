/*
 * Carries a removed client's details as an XML body after the base header. DataToXml flattens the
 * held ClientInfo into login, auth, version, ip, type, last_seen and an optional tag. XmlToData
 * builds a new ClientInfo from the endpoint, type, last_seen and login, then sets Authenticated,
 * Tag and Version on it. Serialize joins header and body with no length between them, and the byte
 * constructor splits them again through DeSerialize.
 */
using System;
using System.Text;
using System.Net;
using Common = FenviVo.Common;
using Generic = FenviVo.Generic;
using Xml = System.Xml;

namespace FenviVo.Net {
	/// <summary>
	/// Reports a removed client. Message code 31. Unlike the property-change report, it also
	/// carries the client's version.
	/// </summary>
	public class ClientRemovedReport : NetMessage {
		/// <summary>
		/// Set to the caller's object by the first constructor, or replaced by a new object when a
		/// body is parsed.
		/// </summary>
		private Common.ClientInfo _client = null;
		public ClientRemovedReport(Common.eOriginatorType originatorType, Common.ClientInfo client)
			: base(NetMessage.ID_CLIENT_REMOVED, originatorType) {
			_client = client;
		}
		public ClientRemovedReport(byte[] msg) { DeSerialize(msg); }

		protected override int DeSerialize(byte[] msg) {
			int index = base.DeSerialize(msg);
			if (index > 0 && msg.Length - index > 0) {
				// A false result leaves _isValid false, even though _client may already point at a
				// partly filled object.
				_isValid = XmlToData(msg, index, msg.Length - index);
				return index;
			}
			return -1;
		}
		public override byte[] Serialize() {
			byte[] baseSer = base.Serialize();
			byte[] serData = DataToXml();
			byte[] serialized = new byte[baseSer.Length + serData.Length];
			int istr = 0;
			Generic.Util.CopyArray(baseSer, 0, serialized, istr, baseSer.Length);
			istr += baseSer.Length;
			Generic.Util.CopyArray(serData, 0, serialized, istr, serData.Length);
			istr += serData.Length;
			return serialized;
		}

		public Common.ClientInfo Client { get { return _client; } }

		public override string ToString() {
			return String.Format("ClientRemovedReport:{0},client={1}", base.ToString(), _client);
		}

		private byte[] DataToXml() {
			byte[] rst = null;
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));
				Xml.XmlNode node = doc.DocumentElement;
				Xml.XmlNode childNode = doc.CreateElement("login");
				childNode.InnerText = _client.User;
				node.AppendChild(childNode);

				childNode = doc.CreateElement("auth");
				childNode.InnerText = _client.Authenticated.ToString();
				node.AppendChild(childNode);

				// Written between auth and ip here, but the reader finds each element by path, so
				// its placement does not matter.
				childNode = doc.CreateElement("version");
				// Version must not be null. A null here makes the method return null.
				childNode.InnerText = _client.Version.ToString();
				// Example: a Version of 2.1.0 is written as the text 2.1.0, and new Version parses
				// that text back into the same major, minor and build parts.
				node.AppendChild(childNode);

				Xml.XmlNode ipnode = doc.CreateElement("ip");
				node.AppendChild(ipnode);
				childNode = doc.CreateElement("addr");
				childNode.InnerText = _client.IP.Address.ToString();
				ipnode.AppendChild(childNode);
				childNode = doc.CreateElement("port");
				childNode.InnerText = _client.IP.Port.ToString();
				ipnode.AppendChild(childNode);

				childNode = doc.CreateElement("type");
				childNode.InnerText = ((byte)_client.Type).ToString();
				node.AppendChild(childNode);

				childNode = doc.CreateElement("last_seen");
				// Example: one second is 10,000,000 ticks, so the value 10000000 reads back as a
				// DateTime one second after DateTime.MinValue.
				childNode.InnerText = _client.LastSeen.Ticks.ToString();
				node.AppendChild(childNode);

				// Tag is written with ToString, so on receipt it is always a string or null,
				// whatever type was sent.
				if (_client.Tag != null) {
					childNode = doc.CreateElement("tag");
					childNode.InnerText = _client.Tag.ToString();
					node.AppendChild(childNode);
				}

				rst = Encoding.UTF8.GetBytes(doc.OuterXml);
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
				rst = null;
			}
			return rst;
		}
		private bool XmlToData(byte[] raw, int index, int count) {
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.XmlResolver = null;
				string xml = Encoding.UTF8.GetString(raw, index, count);
				doc.LoadXml(xml);
				// The address and port must be present and parseable, or this call throws before
				// _client changes. Type and last_seen are given fallbacks, with the current time
				// used for last_seen.
				_client = new FenviVo.Common.ClientInfo(
					new IPEndPoint(IPAddress.Parse(Generic.Util.GetXmlNodeData(doc.DocumentElement, "ip/addr")),
						int.Parse(Generic.Util.GetXmlNodeData(doc.DocumentElement, "ip/port"))),
					(Common.eOriginatorType)Generic.Util.GetXmlNodeData(doc.DocumentElement, "type", (byte)Common.eOriginatorType.undefined),
					new DateTime(Generic.Util.GetXmlNodeData(doc.DocumentElement, "last_seen", DateTime.Now.Ticks)),
					Generic.Util.GetXmlNodeData(doc.DocumentElement, "login")
				);
				_client.Authenticated = Generic.Util.GetXmlNodeData(doc.DocumentElement, "auth", false);
				// The tag text is fetched twice: once to test for an empty string and once to
				// store it.
				_client.Tag = Generic.Util.GetXmlNodeData(doc.DocumentElement, "tag").Equals("") ? null : (object)Generic.Util.GetXmlNodeData(doc.DocumentElement, "tag");
				// The version is parsed last. A missing or malformed version makes the method
				// return false, but _client has already been replaced.
				_client.Version = new Version(Generic.Util.GetXmlNodeData(doc.DocumentElement, "version"));
				return true;
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
			}
			return false;
		}
	}
}
