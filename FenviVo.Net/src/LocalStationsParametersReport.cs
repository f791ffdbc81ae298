/*
 * Sends local station parameters as a NetMessage header followed by a UTF-8 XML body, and
 * LocalStationParameters supplies the body's contents. On send, DataToXml creates an empty data
 * root and the parameters object appends its own nodes through ToXmlNode. On receive, XmlToData
 * takes the root's inner markup and builds a new parameters object from that string. The single
 * _params field is the shared state that Serialize, Parameters and ToString read.
 */
using FenviVo.Common;
using FenviVo.Generic;
using System;
using System.Xml;

namespace FenviVo.Net
{
    /// <summary>
    /// LocalStationsParametersReport message
    /// </summary>
    public class LocalStationsParametersReport : NetMessage
    {		
        #region Member Variables

        /// <summary>
        /// Null after construction from bytes if the body is missing or fails to parse, in which
        /// case Parameters returns null.
        /// </summary>
        private LocalStationParameters _params;

        #endregion

        public LocalStationsParametersReport(eOriginatorType originatorType,
            LocalStationParameters param)
            : base(NetMessage.ID_LOCAL_STATION_PARAMETERS_REPORT, originatorType)
        {
            _params = param;           
        }

        public LocalStationsParametersReport(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // The return value marks the end of the header, or -1 when the header is rejected or
            // no body follows it. The body's outcome is stored in _isValid.
            int index = base.DeSerialize(msg);

            if (index > 0)
            {
                if (msg.Length - index > 0)
                {
                    _isValid = XmlToData(msg, index, (msg.Length - index));
                    return index;
                }
            }

            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] head = base.Serialize();
            byte[] data = DataToXml();

            byte[] buf = new byte[head.Length + data.Length];
            int i = 0;

            Util.CopyArray(head, 0, buf, i, head.Length);
            i += head.Length;

            Util.CopyArray(data, 0, buf, i, data.Length);
            i += data.Length;

            return buf;
        }

        protected byte[] DataToXml()
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(String.Format("<{0}></{1}>", "data", "data"));

                // The parameters object writes its nodes as children of <data>, and those are what
                // InnerXml returns on the receiving side.
                _params.ToXmlNode(xdoc, xdoc.DocumentElement);             

                return System.Text.UTF8Encoding.UTF8.GetBytes(xdoc.OuterXml);
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
                return null;
            }   
        }

        protected bool XmlToData(byte[] raw, int index, int count)
        {
            try
            {
                String str = System.Text.UTF8Encoding.UTF8.GetString(raw, index, count);

                XmlDocument xdoc = new XmlDocument();                
                xdoc.XmlResolver = null;
                // Loading the text here checks that the body is well-formed, with external DTDs
                // and entities left unresolved, before the markup is passed on.
                xdoc.LoadXml(str);

                // Only the root's inner markup is passed, so the parameters constructor never sees
                // the data wrapper.
                _params = new LocalStationParameters(xdoc.DocumentElement.InnerXml);
                
                return true;
            }
            catch (Exception err)
            {
                Console.WriteLine("### " + err.Message);
            }

            return false;
        }

        #region Properties

        public LocalStationParameters Parameters 
        { 
            get { return _params; } 
        }

        #endregion

        public override string ToString()
        {
            // A null _params appears as an empty string here.
            return String.Format("LocalStationsParametersReport:{0};params={1}", 
                base.ToString(), _params);
        }
    }
}
