/*
 * Carries a client's network endpoint and user-agent string as a message: a NetMessage header
 * followed by a UTF-8 XML body shaped <data><ip><addr/><port/></ip><ua/></data>. Serialize appends
 * the body built by DataToXml to the base header bytes. The byte-array constructor runs
 * DeSerialize, which lets the base class read the header and hands the remaining bytes to
 * XmlToData. A received message reports success through the inherited _isValid flag, since parse
 * errors are caught and logged.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;
using Common = FenviVo.Common;
using Generic = FenviVo.Generic;

namespace FenviVo.Net {
	public class ClientIpReport : NetMessage {
		private IPEndPoint _ip = null;
		private string _userAgent = "";

		public ClientIpReport(Common.eOriginatorType originatorType, IPEndPoint ip, string ua)
			: base(NetMessage.ID_CLIENT_IP_REPORT, originatorType) {
			_ip = ip;
			_userAgent = ua;
		}

		public ClientIpReport(byte[] msg) { DeSerialize(msg); }

		protected override int DeSerialize(byte[] msg) {
			int index = base.DeSerialize(msg);
			// The base result is used as the offset where the body starts; a non-positive offset,
			// or no bytes after it, returns -1 without setting _isValid here.
			if (index > 0 && msg.Length - index > 0) {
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

		protected byte[] DataToXml() {
			byte[] rst = null;
			try {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));
				XmlNode node = null;
				XmlNode ipnode = doc.CreateElement("ip");
				doc.DocumentElement.AppendChild(ipnode);
				node = doc.CreateElement("addr");
				node.InnerText = _ip.Address.ToString();
				ipnode.AppendChild(node);
				node = doc.CreateElement("port");
				node.InnerText = _ip.Port.ToString();
				ipnode.AppendChild(node);
				node = doc.CreateElement("ua");
				// Setting InnerText escapes markup characters, so a user agent containing < or &
				// still round-trips.
				node.InnerText = _userAgent;
				doc.DocumentElement.AppendChild(node);
				rst = Encoding.UTF8.GetBytes(doc.OuterXml);
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
				rst = null;
			}
			return rst;
		}
		protected bool XmlToData(byte[] raw, int index, int count) {
			try {
				XmlDocument doc = new XmlDocument();
				// With no resolver, the parser does not load external DTDs or entities named in
				// the received bytes.
				doc.XmlResolver = null;
				string xml = Encoding.UTF8.GetString(raw, index, count);
				doc.LoadXml(xml);
				// Address and port must both parse, and the port must fit IPEndPoint's 0 to 65535
				// range, or the exception makes the result false; <port>8080</port> gives port
				// 8080, while <port>70000</port> fails and _ip keeps its earlier value.
				_ip = new IPEndPoint(IPAddress.Parse(Generic.Util.GetXmlNodeData(doc, "data/ip/addr")), int.Parse(Generic.Util.GetXmlNodeData(doc, "data/ip/port")));
				_userAgent = Generic.Util.GetXmlNodeData(doc, "data/ua");
				return true;
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
			}
			return false;
		}

		public IPEndPoint IP { get { return _ip; } }
		public string UserAgent { get { return _userAgent; } }

		public override string ToString() {
			return String.Format("ClientIpReport:{0}, ip: {1}, ua: {2}", base.ToString(), _ip, _userAgent);
		}
	}
}
