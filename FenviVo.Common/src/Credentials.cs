/*
 * Holds a login and password pair and moves it to and from XML. ToXmlNode writes a credentials
 * element with login and psw children under a given parent, and the string constructor reads those
 * same child names back. Errors in either direction are logged, not thrown.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class Credentials
	{
		protected string _login = "";
		protected string _password = "";

		public Credentials()
		{
		}

		public Credentials(string login, string password)
		{
			_login = login;
			_password = password;
		}

		public Credentials(string xml)
		{
			FromXmlNode(xml);
		}

		public string Login
		{
			get {return _login;}
			set {_login = value;}
		}

		public string Password
		{
			get {return _password;}
			set {_password = value;}
		}

		public override string ToString()
		{
			return string.Format("Credentials:login={0};password={1}", _login, _password);
		}


		/// <summary>
		/// Returns false after logging if any step throws, in which case the parent may already
		/// hold a partly filled credentials element.
		/// </summary>
		public bool ToXmlNode(System.Xml.XmlDocument doc, System.Xml.XmlNode parent)
		{
			try
			{
					
				System.Xml.XmlNode credentials = doc.CreateElement("credentials");
				parent.AppendChild(credentials);

				System.Xml.XmlNode creds=null;

				creds = doc.CreateElement("login");
				creds.InnerText = this.Login;
				credentials.AppendChild(creds);

				creds = doc.CreateElement("psw");
				creds.InnerText = this.Password;
				credentials.AppendChild(creds);
				
				return true;
			} 
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
				return false;
			}
		}

		private void FromXmlNode(string xml) 
		{
			try 
			{
				XmlDocument config = new XmlDocument();
				config.XmlResolver = null;
				// On a parse error both fields keep their previous values, which are empty strings
				// for a new object.
				config.LoadXml(xml);

				// The login and psw values are looked up under FirstChild, so the string must
				// begin with the containing element; a leading XML declaration or comment would
				// become FirstChild instead.
				_login = Util.GetXmlNodeData(config.FirstChild, "login");
				_password = Util.GetXmlNodeData(config.FirstChild, "psw");
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
		}
	}
}
