/*
 * Resolves user-interface text from a string ID. A caller passes one of the ID constants to
 * GetString, which asks the strings-file reader created by Init for the text in the current
 * Language. When there is no reader, or the reader returns an empty string, GetString falls back
 * to a built-in English table. Init must run before lookups for file text to be used; until then
 * every lookup comes from the built-in defaults. AvailableLanguages reads the "languages" section
 * from the same reader, and all state is static and shared by every caller.
 */
using System;
using System.Collections;
using System.IO;

namespace FenviVo.Generic
{
	/// <summary>
	/// Contains user interface language support utilities.
	/// </summary>
	public class StringTable
	{
		/// <summary>
		/// Initialize string table with the specified strings file.
		/// </summary>
		public static void Init(string fullFilePath)
		{
			// Replaces any earlier reader, so later GetString and AvailableLanguages calls read
			// from this file.
			_stringsFileReader = new StringsFileReader(fullFilePath);
		}

		#region string IDs

		/// Main form
		public const string LBL_FIDELIO	= "LBL_FIDELIO";
		/// <summary>
		/// Each ID's value equals its own name, so the same text serves as the key passed to the
		/// strings file and as the case label in GetDefaultString.
		/// </summary>
		public const string LBL_FILE = "LBL_FILE";
		public const string LBL_QUIT = "LBL_QUIT";
		public const string LBL_TOOLS = "LBL_TOOLS";
		public const string LBL_LOG_CONSOLE = "LBL_LOG_CONSOLE";
		public const string LBL_VOLUME = "LBL_VOLUME";
		public const string LBL_MUTE = "LBL_MUTE";
		public const string LBL_SETTINGS = "LBL_SETTINGS";
		public const string LBL_LANGUAGE = "LBL_LANGUAGE";
		public const string LBL_AUDIO = "LBL_AUDIO";
		public const string LBL_RING_DEVICE = "LBL_RING_DEVICE";
		public const string LBL_RING = "LBL_RING";
		public const string LBL_BASE = "LBL_BASE";
		public const string LBL_HANDSET = "LBL_HANDSET";
		public const string LBL_HEADSET = "LBL_HEADSET";
		public const string LBL_HANDSET_PSTN = "LBL_HANDSET_PSTN";
		public const string LBL_HEADSET_PSTN = "LBL_HEADSET_PSTN";

		/// Settings
		public const string LBL_OK = "LBL_OK";
		public const string LBL_CANCEL = "LBL_CANCEL";
		public const string LBL_APPLY = "LBL_APPLY";
		public const string LBL_FIDELIO_SETTINGS = "LBL_FIDELIO_SETTINGS";
		public const string LBL_VOICE_ANNOUNCEMENT = "LBL_VOICE_ANNOUNCEMENT";
		public const string LBL_VOICE = "LBL_VOICE";
		public const string LBL_SPEED = "LBL_SPEED";
		public const string LBL_ENABLE = "LBL_ENABLE";
		public const string LBL_MS = "LBL_MS";
		public const string LBL_SEC = "LBL_SEC";

		/// Whole application
		public const string MSG_SEARCHING_FOR_SERVER = "MSG_SEARCHING_FOR_SERVER";
		public const string MSG_CANNOT_ACCESS_FIDELIO_NETWORK = "MSG_CANNOT_ACCESS_FIDELIO_NETWORK";
		public const string MSG_INITIALIZING_DEVICE = "MSG_INITIALIZING_DEVICE";
		public const string MSG_CANNOT_FIND_DEVICE = "MSG_CANNOT_FIND_DEVICE";

		/// Tooltip Text
		public const string TOOLTIP_TOGGLE_MUTE = "TOOLTIP_TOGGLE_MUTE";
		public const string TOOLTIP_NETWORK_CONNECTION_MONITOR = "TOOLTIP_NETWORK_CONNECTION_MONITOR";
		#endregion

		/// <summary>
		/// Returns the text for stringID in the current Language, preferring the strings file over
		/// the defaults. For example, with no Init call, GetString(LBL_QUIT) skips the reader and
		/// returns "&amp;Quit".
		/// </summary>
		public static string GetString(string stringID)
		{
			string str = "";

			string language = _language;

			if(_stringsFileReader != null)
			{
				str = _stringsFileReader.GetString(stringID, language);
			}
			
			// An empty result triggers the default table, whether it came from a missing reader or
			// from the reader's own lookup, so a translation in the file cannot be deliberately
			// blank.
			if(str.Equals(""))
			{
				// Use default strings
				str = GetDefaultString(stringID);
			}

			return str;
		}


		/// <summary>
		/// Holds the fallback English text for every ID constant declared above.
		/// </summary>
		private static string GetDefaultString(string stringID)
		{
			switch (stringID)
			{
				// Main form
				case LBL_FIDELIO:
					return "RemoteAcsessControl";
				case LBL_FILE:
					return "&File";
				case LBL_QUIT:
					return "&Quit";
				case LBL_TOOLS:
					return "&Tools";
				case LBL_LOG_CONSOLE:
					return "&Log Console";
				case LBL_VOLUME:
					return "Volume";
				case LBL_MUTE:
					return "Mute";
				case LBL_SETTINGS:
					return "&Settings";
				case LBL_LANGUAGE:
					return "&Language";
				case LBL_AUDIO:
					return "Audio";
				case LBL_RING_DEVICE:
					return "Ring Device";
				case LBL_RING:
					return "Ring";
				case LBL_BASE:
					return "Base";
				case LBL_HANDSET:
					return "Handset";
				case LBL_HEADSET:
					return "Headset";
				case LBL_HANDSET_PSTN:
					return "Handset (Phone line)";
				case LBL_HEADSET_PSTN:
					return "Headset (Phone line)";
				
					// Settings form
				case LBL_OK:
					return "&Ok";
				case LBL_CANCEL:
					return "&Cancel";
				case LBL_APPLY:
					return "&Apply";
				case LBL_FIDELIO_SETTINGS:
					return "RemoteAcsessControl Settings";
				case LBL_VOICE_ANNOUNCEMENT:
					return "Voice Announcement";
				case LBL_VOICE:
					return "Voice:";
				case LBL_SPEED:
					return "Speed:";
				case LBL_ENABLE:
					return "Enable";
				case LBL_MS:
					return "ms";
				case LBL_SEC:
					return "sec";

					// Whole application
				case MSG_SEARCHING_FOR_SERVER:
					return "Searching for server...";
				case MSG_CANNOT_ACCESS_FIDELIO_NETWORK:
					return "Cannot access RemoteAcsessControl network.";
				case MSG_INITIALIZING_DEVICE:
					return "Initializing device...";
				case MSG_CANNOT_FIND_DEVICE:
					return "Please verify that the RemoteAcsessControl USB cable is connected properly.";
				
					// Tooltip text
				case TOOLTIP_TOGGLE_MUTE:
					return "Toggle Mute";
				case TOOLTIP_NETWORK_CONNECTION_MONITOR:
					return "Network connection monitor";

				// Unknown IDs yield "", so GetString returns "" for an ID found neither in the
				// file nor in this table.
				default:
					return "";
			}
		}


		/// <summary>
		/// Get/Set language to be used
		/// </summary>
		public static string Language
		{
			get
			{
				return _language;
			}
			set
			{
				// Any value is stored unchecked, including one not listed in AvailableLanguages,
				// and it is handed to the reader on the next GetString.
				_language = value;
			}
		}

		/// <summary>
		/// Get list of available languages based on Strings file
		/// </summary>
		public static ArrayList AvailableLanguages
		{
			get
			{
				// Without Init this empty list is returned rather than null.
				ArrayList availableLanguages = new ArrayList();

				if(_stringsFileReader != null)
				{
					// Retrieve available languages
					availableLanguages = _stringsFileReader.GetSection("languages");
				}

				return availableLanguages;
			}
		}

		/// <summary>
		/// "en" is the language passed to the reader until Language is set.
		/// </summary>
		static string _language = "en";

		// Reader to strings file for parsing language strings
		static StringsFileReader _stringsFileReader = null;
	}
}
