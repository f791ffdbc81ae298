/*
 * Keeps the grabber's settings in an XML file, along with the runtime objects built from them.
 * Load reads the file, or writes defaults through Init and Save if the file is absent, and then
 * rebuilds the client settings and presence server. Save writes only the version, login, encoded
 * password, update flag and the two URLs. The User, ClientSettings and CheckForUpdate setters mark
 * the object modified, and the finalizer saves while that flag is set.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Runtime.CompilerServices;
using FenviVo.Generic;
using FenviVo.Common;
using Microsoft.Win32;

namespace FenviVo.Grabber
{
	public class Settings
	{
		private const string REG_KEY_FENVIVO_GRABBER = @"Software\GLS";
		private const string REG_VALUE_GUID = "guid";
		/// <summary>
		/// Save writes this value to every file. Load decodes the password only when the file's
		/// version is 2 or later, and a file with no version node counts as version 1.
		/// </summary>
		private const int VERSION = 2;
		private string				_fileName;
		private	bool				_isModified;
		private ServerIPResolver	_presenceServer;
		private	ServicePolicy		_servicePolicy;
		private UserInfo			_user;
		private bool				_isAuthenticated;
		private ClientSettings		_clientSettings;
		private bool				_directBroadcast;
		private eTransport			_mediaTransport;
		private string				_clientSettingsUrl;
		private string				_ipSettingsUrl;
		private bool				_checkForUpdateOnStartup;

		public event EventHandler	Modified;
		private	void			NotifyModifiedListeners ()
		{
			_isModified = true;
			if ( Modified != null )
			{
				this.Modified(this, EventArgs.Empty);
			}
		}

		public Settings (string file)
		{
			_fileName = "";
			_isModified = false;
			_presenceServer = null;
			_servicePolicy = null;
			_user = null;
			_isAuthenticated = false;
			_clientSettings = null;
			_directBroadcast = false;
			_mediaTransport = eTransport.tcp;
			_clientSettingsUrl = "";
			_ipSettingsUrl = "";
			_checkForUpdateOnStartup = true;

			SystemDefinitions.CreateMediaFileAssociation();

			// A null or empty path falls back to grabber.xml, relative to the current directory.
			_fileName = (file == null || file.Equals(""))?"grabber.xml":file;

			_clientSettings = new ClientSettings("", "");
			_servicePolicy = new ServicePolicy();
			_user = new UserInfo();
			// TCP signalling gets a PresenceServer and any other transport a DedicatedServer; the
			// ClientSettings setter makes the same choice.
			if ( this._clientSettings.SignalingChannel.Equals(eTransport.tcp) )
			{
				_presenceServer = new PresenceServer("", "");
			}
			else
			{
				_presenceServer = new DedicatedServer("", "");
			}
			Logger.Type = this._clientSettings.LogLevel;
		}

		/// <summary>
		/// Saves unsaved changes when the object is collected. Load assigns ClientSettings through
		/// its setter, so a successful Load leaves the flag set until Save is called.
		/// </summary>
		~Settings ()
		{
			if ( _isModified )
				this.Save();
		}
		
		public bool Load ()
		{
			bool bRes = false;
            XmlDocument doc = new XmlDocument();
			// A missing file is not an error: Init writes the current defaults to it, and the
			// result of that write is returned.
			if (!File.Exists(this._fileName))
			{
				bRes = this.Init();
			}
			else
			{
				try
				{
					XmlTextReader reader = new XmlTextReader(this._fileName);
					// Turns off external resource resolution, so DTDs or entities named in the
					// file are not fetched.
					reader.XmlResolver = null;
					try
					{
						doc.Load(reader);
					}
					finally
					{
						reader.Close();
					}
					
					int iVersion = Util.GetXmlNodeData(doc, "/grab/version", 1);

					// Reading Guid here touches the registry and may create the identifier key; if
					// that fails, Guid.Empty is passed instead.
					this._user = new UserInfo(
						Util.GetXmlNodeData(doc, "/grab/user_inf/login"),
						Util.GetXmlNodeData(doc, "/grab/user_inf/psw"),
						this.Guid);

					this._user.Level = UserInfo.eLevel.lClientAdmin;

					if ( iVersion >= 2 )
					{
						// Reverses Save's encoding, so a stored "YWJj" becomes "abc". Malformed
						// Base64 throws, and Load then logs it and returns false.
						_user.Password = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_user.Password));
					}

					this._checkForUpdateOnStartup = Util.GetXmlNodeData(doc, "/grab/check_for_update", true);
					this._ipSettingsUrl           = Util.GetXmlNodeData(doc, "/grab/ip_settings_url");
					this._clientSettingsUrl       = Util.GetXmlNodeData(doc, "/grab/client_settings_url");

					// Rebuilt from the loaded address and login; setting the property also rebuilds
					// the presence server from the loaded ip_settings_url and login.
					this.ClientSettings           = new ClientSettings(this._clientSettingsUrl, this._user.Login);
					Logger.Type                   = this._clientSettings.LogLevel;

					bRes = true;
				}
				catch (Exception exc)
				{
					// Any failure while reading or parsing keeps the fields assigned so far and
					// makes Load return false.
					Logger.WriteLog(exc.Message, Logger.LOG_ERROR);
					Logger.WriteLog(exc.StackTrace, Logger.LOG_ERROR);
				}
			}

			return bRes;
		}

		public bool Save ()
		{
			bool bRes = false;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<grab></grab>");
				
				// проверна версия настроек
				XmlNode nodeVersion = doc.CreateElement("version");
				// Always writes the current version, so a file loaded at version 1 stores an
				// encoded password from its next save on.
				nodeVersion.InnerText = VERSION.ToString();
				doc.DocumentElement.AppendChild(nodeVersion);
				
				// учетка
				XmlNode	nodeUserInfo = doc.CreateElement("user_inf");
				doc.DocumentElement.AppendChild(nodeUserInfo);

				XmlNode node = null;

				node = doc.CreateElement("login");
				node.InnerText = _user.Login;
				nodeUserInfo.AppendChild(node);

				node = doc.CreateElement("psw");
				node.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(_user.Password));
				nodeUserInfo.AppendChild(node);

				XmlNode nodeCheckForUpdate = doc.CreateElement("check_for_update");
				nodeCheckForUpdate.InnerText = _checkForUpdateOnStartup.ToString();
				doc.DocumentElement.AppendChild(nodeCheckForUpdate);

				XmlNode nodeClientSettingsUrl = doc.CreateElement("client_settings_url");
				nodeClientSettingsUrl.InnerText = this._clientSettingsUrl;
				doc.DocumentElement.AppendChild(nodeClientSettingsUrl);

				XmlNode nodeIPSettingsUrl = doc.CreateElement("ip_settings_url");
				nodeIPSettingsUrl.InnerText = this._ipSettingsUrl;
				doc.DocumentElement.AppendChild(nodeIPSettingsUrl);

				// сохранили настройки
				XmlTextWriter writer = new XmlTextWriter(this._fileName, System.Text.Encoding.UTF8);
				try
				{
					doc.Save(writer);
				}
				finally
				{
					writer.Close();
				}

				// Cleared only after the write succeeds, so after a failed save the finalizer
				// tries again.
				_isModified = false;
				bRes = true;
			}
			catch (Exception exc)
			{
				Logger.WriteLog(exc.Message, Logger.LOG_ERROR);
				Logger.WriteLog(exc.StackTrace, Logger.LOG_ERROR);
			}

			return bRes;
		}

		private bool Init ()
		{
			bool bRes = false;
			try
			{
				// Save catches its own exceptions and returns false, so this catch only sees
				// errors that escape Save.
				bRes = this.Save();
			}
			catch (Exception exc)
			{
				Logger.WriteLog(exc.Message, Logger.LOG_ERROR);
				Logger.WriteLog(exc.StackTrace, Logger.LOG_ERROR);
			}
			return bRes;
		}

		public ServerIPResolver	PresenceServer { get { return this._presenceServer; } set { this._presenceServer = value; } }

		/// <summary>
		/// Информация об учетной записи
		/// </summary>
		public UserInfo User { get { return _user; } set { _user = value; NotifyModifiedListeners(); } }

		/// <summary>
		/// Авторизован ли пользователь
		/// </summary>
		public bool IsAuthenticated { get { return _isAuthenticated; } set { _isAuthenticated = value; } }

		/// <summary>
		/// Параметры сервиса
		/// </summary>
		public ServicePolicy ServicePolicy { get { return this._servicePolicy; } }

		public ClientSettings ClientSettings 
		{ 
			get { return this._clientSettings; } 
			set 
			{
				_clientSettings = value; 
				// _user must be non-null because its login is passed to the new server, and
				// _ipSettingsUrl must already hold the wanted address.
				if ( this._clientSettings.SignalingChannel.Equals(eTransport.tcp) )
				{
					_presenceServer = new PresenceServer(this._ipSettingsUrl, this._user.Login);
				}
				else
				{
					_presenceServer = new DedicatedServer(this._ipSettingsUrl, this._user.Login);
				}

				NotifyModifiedListeners();
			} 
		}

		public bool CheckForUpdate { get{ return _checkForUpdateOnStartup; } set { _checkForUpdateOnStartup = value; NotifyModifiedListeners(); } }

		/// <summary>
		/// True only when both this local flag and the client settings allow it. Neither this nor
		/// MediaTransport marks the settings modified or is saved.
		/// </summary>
		public bool DirectBroadcast {get {return (_directBroadcast && _clientSettings.DirectBroadcast);} set {_directBroadcast = value;}}

		public eTransport MediaTransport { get { return this._mediaTransport; } set { _mediaTransport = value; } }

		public string ClientSettingsUrl { get { return this._clientSettingsUrl; } }

		public string IPSettingsUrl { get { return this._ipSettingsUrl; } }

		public Guid Guid 
		{
			get 
			{
				try
				{
					// The value lives under HKEY_LOCAL_MACHINE, so creating it needs write access
					// there. Any exception, including a stored value that does not parse, yields
					// Guid.Empty.
					RegistryKey regKey = Registry.LocalMachine.OpenSubKey(REG_KEY_FENVIVO_GRABBER);
					if (regKey != null && regKey.GetValue(REG_VALUE_GUID) != null)
						// уже создан
						return new Guid((string)regKey.GetValue(REG_VALUE_GUID));

					// первый запуск грабера в системе
					regKey = Registry.LocalMachine.CreateSubKey(REG_KEY_FENVIVO_GRABBER);
					regKey.SetValue(REG_VALUE_GUID, Guid.NewGuid().ToString().ToUpper());

					return new Guid((string)regKey.GetValue(REG_VALUE_GUID));
				}
				catch (Exception) 
				{
					return Guid.Empty;
				}
			}
		}
	}
}
