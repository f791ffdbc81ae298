/*
 * Builds and reads the request that asks for the list of clients of one originator type. The
 * sender constructs it with a list type and calls Serialize, which appends a one-element XML body
 * to the base header. The receiver passes the bytes to the second constructor, whose DeSerialize
 * reads the header first and then the body from the index the header returns.
 */
using System;
using System.Text;
using Common = FenviVo.Common;
using Generic = FenviVo.Generic;
using Xml = System.Xml;

namespace FenviVo.Net {
	public class ClientListReq : NetMessage {
		/// <summary>
		/// Stays undefined until the first constructor sets it or a received body is parsed.
		/// </summary>
		private Common.eOriginatorType _clientType = Common.eOriginatorType.undefined;
		/// <summary>
		/// Message code 6. listType says which kind of client is asked for. It is separate from the
		/// sender's own originator type.
		/// </summary>
		public ClientListReq(Common.eOriginatorType originatorType, Common.eOriginatorType listType)
			: base(NetMessage.ID_CLIENT_LIST_REQ, originatorType) {
			_clientType = listType;
		}

		/// <summary>
		/// The parameterless base constructor runs first. DeSerialize then fills the header fields
		/// and this type's field from the same buffer.
		/// </summary>
		public ClientListReq(byte[] msg) { DeSerialize(msg); }

		protected override int DeSerialize(byte[] msg) {
			int index = base.DeSerialize(msg);
			if (index > 0 && msg.Length - index > 0) {
				_isValid = XmlToData(msg, index, msg.Length - index);
				// The header end is returned even when the body fails to parse, so _isValid, not
				// this value, tells a caller whether ClientType can be used.
				return index;
			}
			return -1;
		}
		public override byte[] Serialize() {
			byte[] baseSer = base.Serialize();
			byte[] serData = DataToXml();
			// Example: a 10-byte header and a 40-byte body give a 50-byte buffer with the XML
			// starting at offset 10.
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
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));
				Xml.XmlNode node = doc.CreateElement("client_type");
				// The enum is written as its byte value, so values above 255 would wrap.
				node.InnerText = ((byte)_clientType).ToString();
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
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.XmlResolver = null;
				string xml = Encoding.UTF8.GetString(raw, index, count);
				doc.LoadXml(xml);
				// A missing client_type is read as undefined.
				_clientType = (Common.eOriginatorType)Generic.Util.GetXmlNodeData(doc, "/data/client_type", (byte)Common.eOriginatorType.undefined);
				return true;
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Holds the requested list type, not the sender's type, which comes from the base header.
		/// </summary>
		public Common.eOriginatorType ClientType { get { return _clientType; } }

		public override string ToString() {
			return String.Format("ClientListReq:{0};client_type={1}", base.ToString(), _clientType);
		}
	}
}
