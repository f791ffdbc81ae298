/*
 * Carries a list of diagnostics type codes inside a network message. Serialize appends a UTF-8 XML
 * body to the header bytes that NetMessage produces. The byte[] constructor runs DeSerialize,
 * which parses the header first and hands the remaining bytes to XmlToData. Each type is written
 * as a decimal byte in its own type element under data/diagnostics and is read back in document
 * order.
 */
using System;
using System.Collections;
using System.Xml;


using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for RegisterDiagnosticsListenerReq.
	/// </summary>
	public class RegisterDiagnosticsListenerReq : NetMessage  {

        #region Member Vars
        /// <summary>
        /// Stays null when the message was parsed from bytes that hold no type element, so a
        /// sender's empty list reads back as null rather than as an empty list.
        /// </summary>
        ArrayList _diagnosticsTypes = null;
        #endregion

        #region Ctor
        public RegisterDiagnosticsListenerReq(eOriginatorType originatorType, ArrayList diagnosticsTypes) : 
            base(NetMessage.ID_REGISTER_DIAGNOSTICS_LISTENER_REQ, originatorType)	{
            this._diagnosticsTypes = diagnosticsTypes;
		}

        /// <summary>
        /// Both header and body are filled from the bytes, and _isValid records the outcome only
        /// when a body follows the header.
        /// </summary>
        public RegisterDiagnosticsListenerReq(byte[] msg)	{
            this.DeSerialize(msg);
		}

        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
            // l is the offset where the header ends and the XML body starts; a message with
            // nothing after the header is rejected with -1, and _isValid is not assigned on that
            // path.
            if((l > 0) && ((msg.Length - l) > 0))
            {
                this._isValid = this.XmlToData(msg, l, msg.Length - l);
                return l;
            }
            return -1;	// Error!
		}
        #endregion

        #region Methods
        public override byte[] Serialize()	{
            byte[] b0 = base.Serialize();
            byte[] b1 = this.DataToXml();
            // Header and body are laid back to back; for example, a 12-byte header and a 40-byte
            // body give a 52-byte array with the body starting at index 12.
            byte[] b = new byte[b0.Length + b1.Length];
            int k = 0;
            Util.CopyArray(b0, 0, b, k, b0.Length);
            k += b0.Length;
            Util.CopyArray(b1, 0, b, k, b1.Length);
            k += b1.Length;
            return b;
		}

        protected byte[] DataToXml()	{
            try  {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(string.Format("<{0}></{1}>", "data", "data"));
                XmlNode diagnosticsNode = xdoc.CreateElement("diagnostics");
                xdoc.DocumentElement.AppendChild(diagnosticsNode);
                if(this._diagnosticsTypes != null)
                {
                    // Each element is cast to eDiagnosticsType; an element of another type throws,
                    // and the catch then returns null.
                    foreach(eDiagnosticsType type in this._diagnosticsTypes)
                    {
                        XmlNode typeNode = xdoc.CreateElement("type");
                        // The cast to byte writes the numeric value, so an enum value backed by 3
                        // becomes the text 3, and XmlToData reverses this with byte.Parse.
                        typeNode.InnerText = ((byte)type).ToString();
                        diagnosticsNode.AppendChild(typeNode);
                    }
                }
                return System.Text.Encoding.UTF8.GetBytes(xdoc.OuterXml);
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        protected bool XmlToData(byte[] raw, int index, int count)	{
            try  {
                XmlDocument xdoc = new XmlDocument();
                // With no resolver the parser does not fetch external DTDs or entities named in
                // the received XML.
                xdoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(xml);
                // GetElementsByTagName matches type elements at any depth, not only under
                // diagnostics, and keeps duplicates.
                XmlNodeList xnl = xdoc.GetElementsByTagName("type");
                if((xnl != null) && (xnl.Count > 0))
                {
                    this._diagnosticsTypes = new ArrayList();
                    foreach(XmlNode xn in xnl)
                    {
                        // Text that is not a number or lies outside 0..255 makes byte.Parse throw,
                        // which turns the whole result into false; a parsed byte outside the
                        // enum's named values is still accepted by the cast.
                        this._diagnosticsTypes.Add((eDiagnosticsType)byte.Parse(xn.InnerText));
                    }
                }

                return true;
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Properties
        public ArrayList DiagnosticsTypes
        {
            get { return this._diagnosticsTypes; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("RegisterDiagnosticsListenerReq:{0};client_type={1}", 
                base.ToString(), this._diagnosticsTypes);
        }
        #endregion
    }
}
