/*
 * Keeps the viewer's default directory in an XML file, viewer.xml under the working directory
 * unless another path is given. The constructor loads it; a missing file is created by Init, which
 * saves the current values. Setting DefaultDir raises Modified and saves at once, and the
 * finalizer saves again if the flag is still set.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;


using FenviVo.Common;

namespace FenviVo.Viewer
{
	public class Settings
	{
		public event EventHandler Modified;

		private void NotifyModifiedListeners()
		{
			// The flag is set before listeners run and the save; a successful Save clears it, so
			// only a failed save leaves it for the finalizer.
			_isModified = true;

			if(Modified != null) Modified(this, EventArgs.Empty);

			Save();
		}

		private const int VERSION = 1;
		private string _fileName = "";
		private Boolean _isModified = false;

		private string _defaultDir = "";
	
		public Settings(string file)
		{
			// A null or empty path selects viewer.xml in the working directory.
			_fileName = (file == null || file.Equals("")) ? FenviVo.Generic.Util.WorkingDir + @"\viewer.xml" : file;

			Load();
		}
	
		~Settings()
		{
			if(_isModified)
				Save();
		}

		public Boolean Load()
		{
			Boolean bRet = false;
			XmlDocument xmlDoc = new XmlDocument();

			// With no file yet, Init writes one from the current values, with an empty default
			// directory. A successful write makes Load return true.
			if(!File.Exists(_fileName))
			{
				bRet = Init();
			}
			else
			{
				try 
				{
					XmlTextReader xmlReader = new XmlTextReader(_fileName);
					// With no resolver, no external resources are fetched while the document
					// loads.
					xmlReader.XmlResolver = null;
					try { xmlDoc.Load(xmlReader); } finally { xmlReader.Close(); }

					FenviVo.Generic.Util.GetXmlNodeData(xmlDoc, @"/viewer/version", VERSION);
					_defaultDir = FenviVo.Generic.Util.GetXmlNodeData(xmlDoc, @"/viewer/default_dir", @"c:\Program Files\FenviVo\Broadcaster\archive");

					bRet = true;
				}
				catch (Exception e)
				{
					FenviVo.Generic.Logger.WriteLog(e.Message, FenviVo.Generic.Logger.LOG_ERROR);
					FenviVo.Generic.Logger.WriteLog(e.StackTrace, FenviVo.Generic.Logger.LOG_ERROR);
				}
			}

			return bRet;
		}

		/// <summary>
		/// Builds the whole document again with version and default_dir, then overwrites the file.
		/// On failure, it logs the error, returns false and leaves the modified flag unchanged.
		/// </summary>
		public Boolean Save()
		{
			Boolean bRet = false;

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(@"<viewer></viewer>");

				XmlNode FieldNode = xmlDoc.CreateElement(@"version");
				FieldNode.InnerText = VERSION.ToString();
				xmlDoc.DocumentElement.AppendChild(FieldNode);

				FieldNode = xmlDoc.CreateElement(@"default_dir");
				FieldNode.InnerText = _defaultDir;
				xmlDoc.DocumentElement.AppendChild(FieldNode);
								
				XmlTextWriter xmlWriter = new XmlTextWriter(_fileName, Encoding.UTF8); 
				xmlDoc.Save(xmlWriter); 
				xmlWriter.Close(); 

				_isModified = false;
	
				bRet = true;		
			}
			catch (Exception e) 
			{
				FenviVo.Generic.Logger.WriteLog(e.Message, FenviVo.Generic.Logger.LOG_ERROR);
				FenviVo.Generic.Logger.WriteLog(e.StackTrace, FenviVo.Generic.Logger.LOG_ERROR);
			}

			return bRet;
		}

		private Boolean Init()
		{
			Boolean bRet = false;

			try
			{
				bRet = Save();
			}
			catch (Exception e) 
			{
				FenviVo.Generic.Logger.WriteLog(e.Message, FenviVo.Generic.Logger.LOG_ERROR);
				FenviVo.Generic.Logger.WriteLog(e.StackTrace, FenviVo.Generic.Logger.LOG_ERROR);
			}

			return bRet;
		}

		public string DefaultDir
		{
			get
			{
				return _defaultDir;
			}
			set 
			{
				_defaultDir = value;
				NotifyModifiedListeners();
			}
		}
	}
}
