/*
 * Holds one outgoing message (channel, sender, recipient, subject, body) and converts it to and
 * from XML. Values come either from constructor arguments or from an XML string that FromXmlNode
 * parses. ToXmlNode writes them back as child elements of a server_notification element under a
 * parent the caller supplies. After construction the object is read-only and exposes its values
 * through getters.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for ServerNotification.
	/// </summary>
	public class ServerNotification
	{	
		protected Notifier.eChannel _channel = Notifier.eChannel.Mail;
		protected string _to = "";
		protected string _from = "";
		protected string _subject = "";
		protected string _body = "";
				
		public ServerNotification(Notifier.eChannel channel, string to, string from, string subject, string body)
		{
			_channel = channel;
			_to = to;
			_from = from;
			_subject = subject;
			_body = body;
		}

		/// <summary>
		/// When no sender is given, the channel decides it: the Mail channel gets an address-style
		/// sender string and every other channel gets a plain name.
		/// </summary>
		public ServerNotification(Notifier.eChannel channel, string to, string subject, string body)
		{
			_channel = channel;
			_to = to;
			
			if (_channel == Notifier.eChannel.Mail)
				_from = "FenviVo <noreply@notify.example>";
			else			
				_from = "FenviVo";

			_subject = subject;
			_body = body;
		}

		public ServerNotification (string xml)
		{
			FromXmlNode(xml);						
		}
			
		/// <summary>
		/// Appends one server_notification element to parent, with text children in the order
		/// channel, from, to, subject, body. A null field throws at its ToString call, and so can a
		/// bad doc or parent. The exception is logged and the method returns false, but elements
		/// appended before the failure stay in parent.
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)		
		{
			try
			{																				
				XmlNode serverNotificationNode = doc.CreateElement("server_notification");		
				parent.AppendChild(serverNotificationNode);		
				XmlNode node = null;

				node = doc.CreateElement("channel");		
				// The channel is written as its enum name, which FromXmlNode parses back
				// case-insensitively.
				node.InnerText = _channel.ToString();
				serverNotificationNode.AppendChild(node);
			
				node = doc.CreateElement("from");		
				node.InnerText = _from.ToString();
				serverNotificationNode.AppendChild(node);
			
				node = doc.CreateElement("to");		
				node.InnerText = _to.ToString();
				serverNotificationNode.AppendChild(node);
			
				node = doc.CreateElement("subject");		
				node.InnerText = _subject.ToString();
				serverNotificationNode.AppendChild(node);
			
				node = doc.CreateElement("body");		
				node.InnerText = _body.ToString();
				serverNotificationNode.AppendChild(node);

				return true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				return false;
			}			
		}

		/// <summary>
		/// Reads each field from a child of the parsed document's first node, so the
		/// server_notification element must be that first node. On any exception the error is only
		/// logged, and fields not yet assigned keep their defaults (Mail channel and empty
		/// strings).
		/// </summary>
		private void FromXmlNode (string xml)
		{
			try
			{
				XmlDocument serviceDoc = new XmlDocument();
				// A null resolver keeps LoadXml from fetching external entities or DTDs that the
				// text refers to.
				serviceDoc.XmlResolver = null;
				serviceDoc.LoadXml(xml);

				// The parse ignores case. A name that matches no channel throws, which skips the
				// four assignments below.
				_channel = (Notifier.eChannel)Enum.Parse(typeof(Notifier.eChannel), Util.GetXmlNodeData(serviceDoc.FirstChild, "channel"), true);
				
				_from = Util.GetXmlNodeData(serviceDoc.FirstChild, "from");			
				_to = Util.GetXmlNodeData(serviceDoc.FirstChild, "to");			
				_subject = Util.GetXmlNodeData(serviceDoc.FirstChild, "subject");			
				_body = Util.GetXmlNodeData(serviceDoc.FirstChild, "body");			
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
		}

		public Notifier.eChannel Channel
		{
			get { return _channel; }
		}

		public string To 
		{
			get { return _to; }
		}

		public string From 
		{
			get { return _from; }
		}

		public string Subject
		{
			get { return _subject; }
		}

		public string Body 
		{
			get { return _body; }
		}

		public override string ToString()
		{
			// Includes every field, body included, so the result can be long.
			return string.Format("Notification: channel={0}; from={1}; to={2}; subject={3}; body={4}", _channel, _from, _to, _subject, _body);
		}
	}
}
