/*
 * Keeps grabber profiles in an XML file. Load builds a GrabberProfile from each profile element,
 * filling absent fields with fallbacks and parsing the on and off times separately. Save rebuilds
 * the whole document from the list and overwrites the file. Neither method throws: Load returns
 * whatever it read before an error, and Save returns false.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Xml;
using FenviVo.Events;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Reads and writes grabber profiles as grabber_profile elements under a fenvivo root.
	/// </summary>
	public class GrabberProfileDatabase
	{
		private const string NODE_FENVIVO = "fenvivo";
		private const string NODE_GRABBER_PROFILE = "grabber_profile";
		private const string NODE_ALIAS = "alias";
		private const string NODE_ENCODER_PROFILE = "encoder_profile";
		private const string NODE_ID = "id";
		private const string NODE_GRABBER = "grabber";
		private const string NODE_ON = "on";
		private const string NODE_OFF = "off";
		private const string NODE_ALWAYS_ON = "always_on";
		private const string NODE_SAVE_CAPTURE = "save_capture";
		private const string NODE_CAPTURE_DIR = "capture_dir";
		private const string NODE_MODE = "mode";
		private const string NODE_PUBLIC = "public";
		private const string NODE_MIN_FREE_DRIVE_SPACE_MB = "min_free_drive_space_mb";

		private string _file = "";

		public GrabberProfileDatabase(string file)
		{
			_file = file;		
		}
		
		public ArrayList Load()
		{
			ArrayList res = new ArrayList();
			
			// With no file the list is empty, so each device later gets a new default profile.
			if(File.Exists(_file))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					// A null resolver keeps Load from fetching external resources the file refers
					// to.
					doc.XmlResolver = null;
					doc.Load(_file);
					// Absolute path, so only profile elements that are direct children of the root
					// count.
					XmlNodeList grabbers = doc.SelectNodes("/" + NODE_FENVIVO + "/" + NODE_GRABBER_PROFILE);
					foreach(XmlNode grabberProfileNode in grabbers)
					{
						GetXmlNodeData(grabberProfileNode, NODE_ENCODER_PROFILE);
						// The third arguments are the fallbacks given to Util.GetXmlNodeData: min
						// free space 100, save capture false, ID -1, mode mobile, public false.
						GrabberProfile profile =
							new GrabberProfile(
							Util.GetXmlNodeData(grabberProfileNode, NODE_ALIAS),
							Util.GetXmlNodeData(grabberProfileNode, NODE_MIN_FREE_DRIVE_SPACE_MB, 100),
							Util.GetXmlNodeData(grabberProfileNode, NODE_SAVE_CAPTURE, false),
							Util.GetXmlNodeData(grabberProfileNode, NODE_CAPTURE_DIR),
							Util.GetXmlNodeData(grabberProfileNode, NODE_ID, -1),
							Util.GetXmlNodeData(grabberProfileNode, NODE_GRABBER),
							(eGrabberMode)Util.GetXmlNodeData(grabberProfileNode, NODE_MODE, (byte)eGrabberMode.mobile),
							Util.GetXmlNodeData(grabberProfileNode, NODE_PUBLIC, false));
						// A missing or unreadable time stays 00:00:00.
						DateTime time;
						// Parsed with the invariant culture, matching the ISO text Save writes.
						DateTime.TryParse(GetXmlNodeData(grabberProfileNode, NODE_ON), CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
						profile.On = time;
						DateTime.TryParse(GetXmlNodeData(grabberProfileNode, NODE_OFF), CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
						profile.Off = time;
						profile.AlwaysOn = Util.GetXmlNodeData(grabberProfileNode, NODE_ALWAYS_ON, false);
						res.Add(profile);
					}
				} 
				catch(Exception e)
				{
					Console.WriteLine("### " + e.Message);
				}
			}

			return res;
		}

		/// <summary>
		/// The file is rebuilt from the list each time, so fields not written here (the encoder
		/// profile) are not kept.
		/// </summary>
		public bool Save(ArrayList profiles)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<" + NODE_FENVIVO + "></" + NODE_FENVIVO + ">");

				// save grabber profiles
				foreach(GrabberProfile profile in profiles)
				{
					XmlElement pnode = doc.CreateElement(NODE_GRABBER_PROFILE);
					doc.DocumentElement.AppendChild(pnode);

					XmlElement gpc = doc.CreateElement(NODE_ALIAS);
					gpc.InnerText = profile.Alias;
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_MIN_FREE_DRIVE_SPACE_MB);
					gpc.InnerText = profile.MinFreeDriveSpaceMB.ToString();
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_SAVE_CAPTURE);
					gpc.InnerText = profile.SaveCapture.ToString();
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_CAPTURE_DIR);
					gpc.InnerText = profile.CaptureDir;
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_PUBLIC);
					gpc.InnerText = profile.Public.ToString();
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_MODE);
					// Mode is written as its byte value, matching the byte cast in Load.
					gpc.InnerText = ((byte)profile.Mode).ToString();
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_ID);
					gpc.InnerText = profile.ID.ToString();
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_GRABBER);
					gpc.InnerText = profile.Grabber;
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_ON);
					gpc.InnerText = Util.DateTimeToISO(profile.On);
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_OFF);
					gpc.InnerText = Util.DateTimeToISO(profile.Off);
					pnode.AppendChild(gpc);

					gpc = doc.CreateElement(NODE_ALWAYS_ON);
					gpc.InnerText = profile.AlwaysOn.ToString();
					pnode.AppendChild(gpc);
				}
				
				// The writer overwrites the file in UTF-8; Close in finally releases it even when
				// doc.Save throws.
				XmlTextWriter xmlWriter = new XmlTextWriter(_file, System.Text.Encoding.UTF8);
				try
				{
					doc.Save(xmlWriter);
				}
				finally
				{
					xmlWriter.Close();
				}

				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine("### " + e.Message);
			}

			return false;
		}



		/// <summary>
		/// Returns the child's text only when nodePath matches exactly one node; no match or
		/// several matches give an empty string.
		/// </summary>
		private string GetXmlNodeData(XmlNode doc, string nodePath)
		{
			string res = "";

			XmlNodeList nl = doc.SelectNodes(nodePath);
			if(nl != null && 1 == nl.Count)
			{
				res = nl.Item(0).InnerText;
			}

			return res;
		}
	}
}
