/*
 * Carries grabber settings together with the sender's endpoint. Serialize joins the NetMessage
 * header with a UTF-8 XML body, and the byte[] constructor parses the header and then fills every
 * field from that body. The body holds ip/addr and ip/port for the endpoint, grab for the grabber
 * text, capture and public as bool text, and grab_mode as a decimal byte, all under a data root.
 */
using System;
using System.Net;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for SetGrabberParamReq.
	/// </summary>
	public class SetGrabberParamReq : NetMessage {

        #region Member Vars
        /// <summary>
        /// DataToXml reads Address and Port from this endpoint, so a null endpoint makes DataToXml
        /// throw and return null through its catch.
        /// </summary>
        IPEndPoint _originatorIP = null;
        string _grabber = "";
        bool _capture = false;
        bool _public = false;
        eGrabberMode _grabberMode = eGrabberMode.web;
        #endregion

        #region Ctor
        /// <summary>
        /// Each argument maps to one element of the XML body that DataToXml writes.
        /// </summary>
        public SetGrabberParamReq(eOriginatorType originatorType, IPEndPoint originatorIP, string grabber, bool capture, bool publik, eGrabberMode grabberMode) :
            base(NetMessage.ID_SET_GRABBER_PARAM_REQ, originatorType)	{
            this._originatorIP = originatorIP;
            this._grabber = grabber;
            this._grabberMode = grabberMode;
            this._capture = capture;
            this._public = publik;
		}

        public SetGrabberParamReq(byte[] msg)	{
            this.DeSerialize(msg);
		}

        /// <summary>
        /// l is where the header ends; with no bytes after it, -1 is returned and no field is read.
        /// </summary>
        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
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
            // For example, a 12-byte header and a 150-byte body give 162 bytes, with the body
            // starting at index 12.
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

                XmlNode ipNode = xdoc.CreateElement("ip");
                xdoc.DocumentElement.AppendChild(ipNode);

                XmlNode node = xdoc.CreateElement("addr");
                // IPAddress.ToString gives the text form that IPAddress.Parse accepts when
                // XmlToData reads it back.
                node.InnerText = this._originatorIP.Address.ToString();
                ipNode.AppendChild(node);
                node = xdoc.CreateElement("port");
                node.InnerText = this._originatorIP.Port.ToString();
                ipNode.AppendChild(node);

                node = xdoc.CreateElement("grab");
                node.InnerText = this._grabber;
                xdoc.DocumentElement.AppendChild(node);
                node = xdoc.CreateElement("capture");
                // bool.ToString writes True or False, and these are read back with a false
                // default.
                node.InnerText = this._capture.ToString();
                xdoc.DocumentElement.AppendChild(node);
                node = xdoc.CreateElement("public");
                node.InnerText = this._public.ToString();
                xdoc.DocumentElement.AppendChild(node);

                node = xdoc.CreateElement("grab_mode");
                // The mode is written as its numeric value so that XmlToData can read it as a
                // byte.
                node.InnerText = ((byte)this._grabberMode).ToString();
                xdoc.DocumentElement.AppendChild(node);

                return System.Text.Encoding.UTF8.GetBytes(xdoc.OuterXml);
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        protected bool XmlToData(byte[] raw, int index, int count)	{
            try {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                xdoc.LoadXml(xml);
                // FirstChild is the data root here because DataToXml writes no XML declaration; a
                // leading declaration or comment would put the paths below under the wrong node.
                XmlNode xn = xdoc.FirstChild;
                // A missing or malformed address or port makes Parse throw, so the method returns
                // false and none of the later fields is read.
                this._originatorIP = new IPEndPoint(IPAddress.Parse(Util.GetXmlNodeData(xn, "ip/addr")),
                    int.Parse(Util.GetXmlNodeData(xn, "ip/port")));
                this._grabber = Util.GetXmlNodeData(xn, "grab");
                // Passing false as the default selects the bool overload of GetXmlNodeData.
                this._capture = Util.GetXmlNodeData(xn, "capture", false);
                this._public = Util.GetXmlNodeData(xn, "public", false);
                // A missing grab_mode falls back to web.
                this._grabberMode = (eGrabberMode)Util.GetXmlNodeData(xn, "grab_mode", (byte)eGrabberMode.web);

                return true;
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion

        #region Properties
        public IPEndPoint OriginatorIP
        {
            get { return this._originatorIP; }
        }

        public string Grabber
        {
            get { return this._grabber; }
        }

        public bool Capture
        {
            get { return this._capture; }
        }

        public bool Public
        {
            get { return this._public; }
        }

        public eGrabberMode GrabberMode
        {
            get { return this._grabberMode; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("SetGrabberParamReq: {0}; originator_ip={1}; capture={2}; public: {3}; grab_mode: {4}",
                base.ToString(),
                this._originatorIP, this._capture, this._public, this._grabberMode);
        }
        #endregion
    }
}
