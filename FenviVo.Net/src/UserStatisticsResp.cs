/*
 * Carries one user's session statistics as a network message made of the base message header
 * followed by a UTF-8 XML body. Serialize appends the XML built by DataToXml to the base header
 * bytes. The byte[] constructor runs DeSerialize, which reads the header through the base class
 * and hands the remaining bytes to XmlToData, storing its result in _isValid. The XML holds a
 * login element and a statistics element of sessions, each with id, login time, activations and
 * logout time, with every time written as DateTime ticks.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	public class UserStatisticsResp : NetMessage
	{
		/// <summary>
		/// Stays null after deserializing if the XML has no statistics element or parsing throws.
		/// </summary>
		private Statistics				_statistics			= null;

		public UserStatisticsResp(eOriginatorType originatorType, Statistics statistics)
			:base(NetMessage.ID_USER_STATISTICS_RESP, originatorType)
		{
			_statistics			= statistics;
		}

		public UserStatisticsResp(byte[] msg)
		{
			DeSerialize(msg);
		}

		protected override int DeSerialize(byte[] msg) 
		{
			int offset	= base.DeSerialize (msg);
			if (offset > 0) 
			{
				// A header with no body counts as failure: -1 is returned and _isValid is left
				// unchanged.
				if ((msg.Length - offset) > 0) 
				{
					_isValid = XmlToData(msg, offset, msg.Length - offset);
					// Returns the header offset, not the body's end, even when XmlToData fails, so
					// callers must read _isValid for the parse result.
					return offset;
				}
				else
					return -1;
			} 
			else 
				return -1;
		}

		public override byte[] Serialize() 
		{
			byte[] msg	= base.Serialize ();
			byte[] data	= DataToXml();

			// For example, a 20-byte header and a 300-byte body give a 320-byte array with the
			// body starting at index 20.
			byte[] all	= new byte[msg.Length + data.Length];
			int		j	= 0;
   
			Util.CopyArray(msg,  0, all, j, msg.Length);	j += msg.Length;
			Util.CopyArray(data, 0, all, j, data.Length);	j += data.Length;
			
			return all;
		}

		public Statistics Statistics
		{
			get { return _statistics; }
		}

		public override string ToString()
		{
			return String.Format("UserStatisticsResp:{0},statistics={1}", base.ToString(), _statistics);
		}

		private byte[] DataToXml() 
		{
			XmlDocument	doc				= null;
			XmlNode		node			= null;
			XmlNode		statisticsNode	= null;
			XmlNode		sessionNode		= null;
			XmlNode		activationNode	= null;
			byte[]		result			= null;

			try
			{
				doc = new XmlDocument();
				doc.LoadXml(String.Format("<{0}></{1}>",Xml.NODE_DATA,Xml.NODE_DATA));

				node = doc.CreateElement(Xml.NODE_LOGIN);
				node.InnerText = _statistics.UserLogin;
				doc.DocumentElement.AppendChild(node);

				statisticsNode = doc.CreateElement("statistics");
				doc.DocumentElement.AppendChild(statisticsNode);

				foreach (Statistics.Session session in _statistics.Sessions)
				{
					sessionNode = doc.CreateElement("session");
					statisticsNode.AppendChild(sessionNode);

					node = doc.CreateElement("id");
					node.InnerText = session.ID.ToString();
					sessionNode.AppendChild(node);

					node = doc.CreateElement("login");
					// Raw tick counts let XmlToData rebuild the exact value with new
					// DateTime(ticks).
					node.InnerText = session.Login.Ticks.ToString();
					sessionNode.AppendChild(node);

					foreach (Statistics.Session.Activation activation in session.Activations)
					{
						activationNode = doc.CreateElement("activation");
						sessionNode.AppendChild(activationNode);

						node = doc.CreateElement("type");
						// Enum values are written as their byte value in decimal, and XmlToData
						// casts them back.
						node.InnerText = ((Byte)activation.Type).ToString();
						activationNode.AppendChild(node);

						node = doc.CreateElement("grab");
						node.InnerText = activation.Grabber;
						activationNode.AppendChild(node);

						node = doc.CreateElement("mode");
						node.InnerText = ((Byte)activation.Mode).ToString();
						activationNode.AppendChild(node);

						node = doc.CreateElement("datetime");
						node.InnerText = activation.DateTime.Ticks.ToString();
						activationNode.AppendChild(node);

						node = doc.CreateElement("bitrate");
						node.InnerText = activation.Bitrate.ToString();
						activationNode.AppendChild(node);
					}

					node = doc.CreateElement("logout");
					node.InnerText = session.Logout.Ticks.ToString();
					sessionNode.AppendChild(node);
				}

				result = Encoding.UTF8.GetBytes(doc.OuterXml);
			} 
			catch (Exception e) 
			{
				Console.WriteLine("### " + e.Message);
				// On any exception the method returns null rather than rethrowing.
				result = null;
			}

			return result;
		}    

		private bool XmlToData(byte[] raw, int index, int count) 
		{
			try 
			{
				string			xmlData			= Encoding.UTF8.GetString(raw, index, count);

				XmlDocument	doc				= new XmlDocument();
				// A null XmlResolver keeps LoadXml from resolving external DTDs or entities.
				doc.XmlResolver				= null;

				doc.LoadXml(xmlData);

				XmlNode		statisticsNode	= null;
				string		login			= Util.GetXmlNodeData(doc.DocumentElement, Xml.NODE_LOGIN);

				statisticsNode = Util.GetXmlNode(doc.DocumentElement, "statistics");

				if (statisticsNode != null)
				{
					ArrayList sessions = new ArrayList();

					// Children that are not session elements are skipped, just as non-activation
					// children of a session are skipped below.
					foreach (XmlNode sessionNode in statisticsNode)
					{
						if (sessionNode.Name.Equals("session")) 
						{
							ulong		id			= Util.GetXmlNodeData(sessionNode, "id", (ulong)0);
							// Each lookup is given a fallback: a missing login or logout time
							// becomes the current time and a missing id becomes 0.
							DateTime	loginDT		= new DateTime(Util.GetXmlNodeData(sessionNode, "login",  DateTime.Now.Ticks));
							DateTime	logoutDT	= new DateTime(Util.GetXmlNodeData(sessionNode, "logout", DateTime.Now.Ticks));

							Statistics.Session session = new Statistics.Session(id, loginDT, logoutDT);

							foreach (XmlNode activationNode in sessionNode.ChildNodes)
							{
								if (activationNode.Name.Equals("activation"))
								{
									byte	typeB		= Util.GetXmlNodeData(activationNode, "type",	(Byte)0);
									// Missing activation fields fall back to the values passed
									// here: "unknown" for the grabber and 0 for type, mode and
									// bitrate.
									string	grabber		= Util.GetXmlNodeData(activationNode, "grab",	"unknown");
									byte	modeB		= Util.GetXmlNodeData(activationNode, "mode",	(Byte)0);
									int		bitrate		= Util.GetXmlNodeData(activationNode, "bitrate", 0);
									DateTime dateTime	= new DateTime(Util.GetXmlNodeData(activationNode, "datetime", DateTime.Now.Ticks));

									Statistics.Session.Activation activation = new Statistics.Session.Activation((eActivationType)typeB, grabber, (eMode)modeB, bitrate, dateTime);
								
									session.Activations.Add(activation);
								}
							}
						
							sessions.Add(session);
						}
					}

					_statistics = new Statistics(login,sessions);
				}

				// Returns true even when no statistics element was found.
				return true;
			} 
			catch (Exception e) 
			{
				Console.WriteLine("### " + e.Message);
				return false;
			}
		}
	}
}
