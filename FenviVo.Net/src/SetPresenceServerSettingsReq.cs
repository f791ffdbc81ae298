/*
 * Sends presence server settings and a restart flag in a network message. Serialize joins the
 * NetMessage header with a UTF-8 XML body rooted at presence_server, which holds a restart element
 * followed by the markup the settings object writes. The byte[] constructor parses the header,
 * reads restart, and leaves the validity result to the settings object's LoadFromXml.
 */
using System;
using System.Xml;

using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for SetPresenceServerSettingsReq.
	/// </summary>
	public class SetPresenceServerSettingsReq : NetMessage  {

        #region Member Vars
        PresenceServerSettings _settings = null;
        /// <summary>
        /// Written as True or False by bool.ToString and read back with a false default.
        /// </summary>
        bool _restart = false;
        #endregion

        #region Ctor
        public SetPresenceServerSettingsReq(eOriginatorType originatorType, PresenceServerSettings settings, bool restart) : 
            base(NetMessage.ID_SET_PRESENCE_SERVER_SETTINGS_REQ, originatorType)	{
            this._settings = settings;
            this._restart = restart;
		}

        public SetPresenceServerSettingsReq(byte[] msg)	{
            this.DeSerialize(msg);
		}

        /// <summary>
        /// A header with no following bytes returns -1 without touching the settings.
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
            // The header comes first and the body after it; for example, 20 header bytes and 300
            // body bytes make 320.
            byte[] b = new byte[b0.Length + b1.Length];
            int k = 0;
            Util.CopyArray(b0, 0, b, k, b0.Length);
            k += b0.Length;
            Util.CopyArray(b1, 0, b, k, b1.Length);
            k += b1.Length;
            return b;
		}
        #endregion

        #region Properties
        public PresenceServerSettings Settings
        {
            get { return this._settings; }
        }

        public bool Restart
        {
            get { return this._restart; }
        }
		#endregion

        #region Overriden Methods
        public override string ToString()	{
            return string.Format("SetPresenceServerSettingsReq:{0},settings={1}", 
                base.ToString(), this._settings);
        }
        #endregion

        #region Private Helpers
        private byte[] DataToXml()	{
            try  {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(string.Format("<{0}></{1}>", "presence_server", "presence_server"));

                // restart goes in before the settings, so it is the first child of
                // presence_server.
                XmlNode l = xdoc.CreateElement("restart");
                l.InnerText = this._restart.ToString();
                xdoc.DocumentElement.AppendChild(l);

                // A null _settings throws here, and the method returns null through the catch.
                this._settings.ToXmlNode(xdoc, xdoc.DocumentElement);
                return System.Text.Encoding.UTF8.GetBytes(xdoc.OuterXml);
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
                return null;
            }
        }

        private bool XmlToData(byte[] raw, int index, int count)	{
            try {
                string xml = System.Text.Encoding.UTF8.GetString(raw, index, count);
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.LoadXml(xml);
                // The path is taken relative to DocumentElement, which is the presence_server
                // root.
                this._restart = Util.GetXmlNodeData(xdoc.DocumentElement, "restart", false);
                this._settings = new PresenceServerSettings("");
                // xdoc.InnerXml is the whole document's markup, including the presence_server root
                // and the restart element; the message is valid only if LoadFromXml returns true.
                return this._settings.LoadFromXml(xdoc.InnerXml);
            } catch(Exception e) {
                Console.WriteLine("### " + e.Message);
            }
            return false;
        }
        #endregion
    }
}
