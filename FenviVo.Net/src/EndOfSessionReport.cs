/*
 * Signals the end of a session with no payload of its own: the message is a NetMessage header
 * followed by an empty <data></data> XML body. Serialize appends that body to the header. The
 * byte-array constructor runs DeSerialize, which sets _isValid from whether the remaining bytes
 * parse as XML.
 */
using System;
using System.Text;
using Common = FenviVo.Common;
using Generic = FenviVo.Generic;
using Xml = System.Xml;

namespace FenviVo.Net {
	public class EndOfSessionReport: NetMessage {
		public EndOfSessionReport(Common.eOriginatorType originatorType)
			: base(NetMessage.ID_END_OF_SESSION_REPORT, originatorType) {
		}

		public EndOfSessionReport(byte[] msg) { DeSerialize(msg); }

		protected override int DeSerialize(byte[] msg) {
			int index = base.DeSerialize(msg);
			if (index > 0 && msg.Length - index > 0) {
				_isValid = XmlToData(msg, index, msg.Length - index);
				return index;
			}
			return -1;
		}
		public override byte[] Serialize() {
			byte[] baseSer = base.Serialize();
			// The empty root leaves bytes after the header, which DeSerialize needs because it
			// returns -1 when nothing follows the header.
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
				// Content is ignored, so any well-formed document, whatever its root, makes the
				// message valid.
				doc.LoadXml(xml);
				return true;
			} catch (Exception ex) {
				Console.WriteLine("### " + ex.Message);
			}
			return false;
		}

		public override string ToString() {
			return String.Format("EndOfSessionReport:{0}", base.ToString());
		}
	
	}
}
