/*
 * Holds one service plan's limits (simultaneous broadcasts and watches, maximum bitrate, framerate
 * and smoothness) plus a fee and bonus text. A Yield is built from explicit values, from defaults,
 * or by parsing an XML string. ToXmlNode writes it back as an element tagged with a service type.
 * If parsing fails, the numeric values fall back to the defaults and the error is logged, so a
 * Yield always ends up usable. Values are read-only once construction finishes.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
    public class Yield
    {
        private int _simultaneousBroadcast = 1;
        private int _simultaneousWatch = 1;
        private int _maximumBitrate = 56;
        private int _maximumFramerate = 10;
        private int _maximumSmoothness = 30;
        /// <summary>
        /// These initial values match CreateDefaultYield, so every constructor starts from the same
        /// defaults before it assigns anything.
        /// </summary>
        private float _fee = 1.99f;
        /// <summary>
        /// Only this initializer sets the bonus for the explicit-value and default constructors,
        /// because neither they nor CreateDefaultYield assign _bonus. That keeps Bonus non-null.
        /// </summary>
        private string _bonus = "";

        public Yield(int simultaneousBroadcast, int simultaneousWatch, int maximumBitrate,
            int maximumFramerate, int maximumSmoothness, float fee)
        {
            _simultaneousBroadcast = simultaneousBroadcast;
            _simultaneousWatch = simultaneousWatch;
            _maximumBitrate = maximumBitrate;
            _maximumFramerate = maximumFramerate;
            _maximumSmoothness = maximumSmoothness;
            _fee = fee;
        }

        /// <summary>
        /// Parses the XML after the field initializers have run. A malformed string therefore
        /// yields default values rather than an exception.
        /// </summary>
        public Yield(string xml)
        {
            FromXmlNode(xml);
        }

        private void CreateDefaultYield()
        {
            _simultaneousBroadcast = 1;
            _simultaneousWatch = 1;
            _maximumBitrate = 56;
            _maximumFramerate = 10;
            _maximumSmoothness = 30;
            _fee = 1.99f;
        }

        public Yield()
        {
            CreateDefaultYield();
        }

        /// <summary>
        /// Reads each value from the children of the document's first node. Each read passes the
        /// same default that CreateDefaultYield uses.
        /// </summary>
        private void FromXmlNode(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                _simultaneousBroadcast = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_SIMULTANEOUS_BROADCAST, 1);
                _simultaneousWatch = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_SIMULTANEOUS_WATCH, 1);
                _maximumBitrate = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_MAX_BITRATE, 56);
                _maximumFramerate = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_MAX_FRAMERATE, 10);
                _maximumSmoothness = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_MAX_SMOOTHNESS, 30);
                // The default is given as the double 1.99 and the result is narrowed to float to
                // fit _fee.
                _fee = (float)Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_CHARGE, 1.99);
                // The bonus is read with no default argument, unlike the numeric values.
                _bonus = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_BONUS);
            }
            catch (Exception e)
            {
                CreateDefaultYield();
                Logger.WriteLog(e.Message, 1);
                Logger.WriteLog(e.StackTrace, 1);
            }
        }

        /// <summary>
        /// Appends a yield element to parent and then fills in its child values. Returns true on
        /// success; on any exception it logs the message and returns false.
        /// </summary>
        public bool ToXmlNode(XmlDocument doc, XmlNode parent, UserInfo.eServiceType serviceType)
        {
            bool result;
            try
            {
                XmlElement node = doc.CreateElement(Xml.NODE_YIELD);
                // The service type is stored as the enum's integer value, not its name.
                node.SetAttribute(Xml.NODE_SERVICE_TYPE, ((int)serviceType).ToString());
                // The element is attached to parent before its children exist. Children added
                // afterwards still appear under parent.
                parent.AppendChild(node);

                XmlNode tNode = null;
                // simult. broad.
                tNode = doc.CreateElement(Xml.NODE_SIMULTANEOUS_BROADCAST);
                tNode.InnerText = _simultaneousBroadcast.ToString();
                node.AppendChild(tNode);
                // simult. watch.
                tNode = doc.CreateElement(Xml.NODE_SIMULTANEOUS_WATCH);
                tNode.InnerText = _simultaneousWatch.ToString();
                node.AppendChild(tNode);
                // max. bitrate.
                tNode = doc.CreateElement(Xml.NODE_MAX_BITRATE);
                tNode.InnerText = _maximumBitrate.ToString();
                node.AppendChild(tNode);
                // max. framer.
                tNode = doc.CreateElement(Xml.NODE_MAX_FRAMERATE);
                tNode.InnerText = _maximumFramerate.ToString();
                node.AppendChild(tNode);
                // max. smoothness.
                tNode = doc.CreateElement(Xml.NODE_MAX_SMOOTHNESS);
                tNode.InnerText = _maximumSmoothness.ToString();
                node.AppendChild(tNode);
                tNode = doc.CreateElement(Xml.NODE_CHARGE);
                tNode.InnerText = _fee.ToString();
                node.AppendChild(tNode);
                tNode = doc.CreateElement(Xml.NODE_BONUS);
                tNode.InnerText = _bonus;
                node.AppendChild(tNode);

                result = true;
            }
            catch (Exception e)
            {
                Logger.WriteLog(e.Message, 1);
                Logger.WriteLog(e.StackTrace, 1);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The properties expose the fields with getters only, so the values can't change after
        /// construction.
        /// </summary>
        public int SimultaneousBroadcast
        {
            get
            {
                return _simultaneousBroadcast;
            }
        }

        public int SimultaneousWatch
        {
            get
            {
                return _simultaneousWatch;
            }
        }

        public int MaximumBitrate
        {
            get
            {
                return _maximumBitrate;
            }
        }

        public int MaximumFramerate
        {
            get
            {
                return _maximumFramerate;
            }
        }

        public int MaximumSmoothness
        {
            get
            {
                return _maximumSmoothness;
            }
        }

        public float Fee
        {
            get
            {
                return _fee;
            }
        }

        public string Bonus
        {
            get
            {
                return _bonus;
            }
        }
    }
}
