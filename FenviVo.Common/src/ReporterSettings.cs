/*
 * Keeps the reporter's database connection string, SMTP host and credentials, and mail recipients,
 * persisting them as an XML file rooted at reporter. Load parses the file through FromXmlNode or,
 * when it is missing, writes the current values via Init and Save; Save rebuilds the document with
 * ToXmlNode and writes it as UTF-8. Setters raise a modified flag that a successful Save clears
 * and the finalizer checks before saving.
 */
using System;
using System.IO;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
    /// Этот класс хранит настройки для репортера.
	/// </summary>
	public class ReporterSettings
	{
		private string				_fileName				= "";
		/// <summary>
		/// Set by the setters, cleared by a successful Save; edits made through SmtpCredentials do
		/// not set it.
		/// </summary>
		private bool				_isModified				= false;
		private string				_dbConnString			= "";
		// SMTP
		private string				_smtpHost			= "";
		private Credentials			_smtpCredentials		= new Credentials();
		private string				_recipients				= "";

		public ReporterSettings(string file)
		{
            // Null or empty falls back to reporter.xml.
            _fileName = (file == null || file.Equals("")) ? "reporter.xml" : file;
        }

		/// <summary>
		/// Saves pending changes when the object is collected; Save logs its own errors and returns
		/// false.
		/// </summary>
		~ReporterSettings()
		{
			if(_isModified)
			{
				Save();
			}
		} 

		public bool LoadFromXml(string xml)
		{
			return FromXmlNode(xml);
		} 

		public bool Load()
		{
			bool succeed = false;

			XmlDocument doc = new XmlDocument();

			// A missing file is created from the current values.
			if(!File.Exists(_fileName))
			{
				succeed = Init();
			}
			else
			{
				try
				{
					XmlTextReader reader = new XmlTextReader(_fileName);
					try { doc.Load(reader); } finally { reader.Close(); }

					succeed = FromXmlNode(doc.InnerXml);
				}
				catch(Exception e)
				{
					Logger.WriteLog(e.Message, Logger.LOG_ERROR);
					Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				}
			}

			return succeed;
		} 

		public bool Save()
		{
			bool succeed = false;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<reporter></reporter>");
				succeed = ToXmlNode(doc, doc.DocumentElement);

				if(succeed)
				{
					XmlTextWriter writer = new XmlTextWriter(_fileName, System.Text.Encoding.UTF8);
					doc.Save(writer);
					writer.Close();
					_isModified = false;
				}
				else
				{
					succeed = false;
				}
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return succeed;
		} 

		private bool FromXmlNode(string xml)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(xml);
				
				// Fields are set in order, so a failure partway leaves the earlier ones updated;
				// the paths are absolute under reporter.
				_dbConnString               = Util.GetXmlNodeData(xmlDoc, "/reporter/db_conn_string", "");
				_smtpHost					= Util.GetXmlNodeData(xmlDoc, "/reporter/smtp/host", "");

				// The credentials element is passed whole as XML text for Credentials to parse.
				_smtpCredentials = new Credentials(Util.GetXmlNode(xmlDoc, "/reporter/smtp/credentials").OuterXml);

				_recipients					= Util.GetXmlNodeData(xmlDoc, "/reporter/mail_recipients");

				return true;
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
			return false;
		}

		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			bool succeed = false;

			try
			{
				XmlNode node;

				node = doc.CreateElement("db_conn_string");
				node.InnerText = _dbConnString;
				parent.AppendChild(node);

				XmlNode nodeSmtp;

				nodeSmtp = doc.CreateElement("smtp");
				parent.AppendChild(nodeSmtp);

				node = doc.CreateElement("host");
				node.InnerText = _smtpHost;
				nodeSmtp.AppendChild(node);

				// Writes the credentials inside smtp, where FromXmlNode reads smtp/credentials.
				_smtpCredentials.ToXmlNode(doc, nodeSmtp);

				node = doc.CreateElement("mail_recipients");
				node.InnerText = _recipients;
				parent.AppendChild(node);

				succeed = true;
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return succeed;
		}

		private bool Init()
		{
			bool succeed = false;

			try
			{
				succeed = Save();
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return succeed;
		}

		public string DBConnString
		{
			get
			{
				return _dbConnString;
			}

			set
			{
				// All three string setters store null as an empty string.
				_dbConnString = (value == null)? "" : value;
				_isModified = true;
			}
		}

		public string SmtpHost
		{
			get
			{
				return _smtpHost;
			}

			set
			{
				_smtpHost = (value == null)? "" : value;
				_isModified = true;
			}
		}

		public string Recipients
		{
			get
			{
				return _recipients;
			}

			set
			{
				_recipients = (value == null)? "" : value;
				_isModified = true;
			}
		}

		public Credentials SmtpCredentials
		{
			get
			{
				return _smtpCredentials;
			}
		} 
	}
}
