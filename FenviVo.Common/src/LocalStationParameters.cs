/*
 * Holds the user, host and IP of a local station and converts them to and from XML. ToXmlNode
 * appends a local_station_params element with user, host and ip children under a given parent. The
 * string constructor parses XML and reads those three children from the document's first node.
 * Failures in either direction are logged; a failed parse leaves every field as an empty string.
 */
using System;
using FenviVo.Generic;
using System.Xml;

namespace FenviVo.Common
{
	public class LocalStationParameters
	{
		string _user = "";
		string _host = "";
		string _ip = "";

		public LocalStationParameters(string user, string host, string ip)
		{
			_user = user;
			_host = host;
			_ip = ip;
		}
		public LocalStationParameters(string xml)
		{
			FromXmlNode(xml);
		}
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			try
			{
				XmlNode root = doc.CreateElement("local_station_params");
				parent.AppendChild(root);

				XmlNode xmlNode = null;

				xmlNode = doc.CreateElement("user");
				xmlNode.InnerText = _user;
				root.AppendChild(xmlNode);

				xmlNode = doc.CreateElement("host");
				xmlNode.InnerText = _host;
				root.AppendChild(xmlNode);

				xmlNode = doc.CreateElement("ip");
				xmlNode.InnerText = _ip;
				root.AppendChild(xmlNode);

				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERROR);
				return false;
			}
		}
		private void FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, external references in the input are not fetched while
				// loading.
				doc.XmlResolver = null;
				doc.LoadXml(xml);

				_user = Util.GetXmlNodeData(doc.FirstChild, "user");
				_host = Util.GetXmlNodeData(doc.FirstChild, "host");
				_ip = Util.GetXmlNodeData(doc.FirstChild, "ip");
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERROR);
			}
		}

		public string User { get { return _user; } }
		public string Host { get { return _host; } }
		public string IP { get { return _ip; } }

		public override string ToString()
		{
			return string.Format("{0}/{1}/{2}", _user, _host, _ip);
		}
	}
}
