/*
 * Wraps an invoice string as message 60, with the same layout the request uses: NetMessage header
 * bytes followed by the UTF-8 XML <data><invoice>…</invoice></data>. Outgoing messages come from
 * the constructor arguments and Serialize. Incoming bytes go through DeSerialize, which lets the
 * base class read the header and XmlToData fill the invoice, setting _isValid from the outcome.
 */
using System;
using System.Text;
using Common = FenviVo.Common;
using Generic = FenviVo.Generic;
using Xml = System.Xml;

namespace FenviVo.Net {
	public class CommitTransactionResp : NetMessage {
		private string _invoice = "";
		public CommitTransactionResp(Common.eOriginatorType originatorType, string invoice)
			: base(60, originatorType) {
			_invoice = invoice;
		}

		public CommitTransactionResp(byte[] msg) { DeSerialize(msg); }

		protected override int DeSerialize(byte[] msg) {
			int index = base.DeSerialize(msg);
			// A non-positive base offset, or a header with nothing after it, returns -1 and leaves
			// _isValid unset here.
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
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));
				Xml.XmlNode node = doc.CreateElement("invoice");
				// InnerText escaping keeps the document well-formed whatever characters the
				// invoice holds.
				node.InnerText = _invoice;
				doc.DocumentElement.AppendChild(node);
				return Encoding.UTF8.GetBytes(doc.OuterXml);
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
				return null;
			}
		}
		protected bool XmlToData(byte[] raw, int index, int count) {
			try {
				Xml.XmlDocument doc = new Xml.XmlDocument();
				doc.XmlResolver = null;
				string xml = Encoding.UTF8.GetString(raw, index, count);
				doc.LoadXml(xml);
				// The path is absolute, so the root must be named data for the lookup to reach the
				// invoice.
				_invoice = Generic.Util.GetXmlNodeData(doc, "/data/invoice");
				return true;
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
			}
			return false;
		}

		public string Invoice { get { return _invoice; } }

		public override string ToString() {
			return String.Format("CommitTransactionResp:{0};invoice={1}", base.ToString(), _invoice);
		}
	}
}
