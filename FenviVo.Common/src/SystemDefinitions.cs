/*
 * Shared constants and static helpers. Two methods map grabber states and originator types to
 * display names. A third registers the media file extension with the viewer in the Windows
 * registry. The conversions are pure switches. CreateMediaFileAssociation writes under
 * HKEY_CLASSES_ROOT and swallows every exception, so callers get no sign of failure.
 */
using System;
using Microsoft.Win32;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for SystemDefinitions.
	/// </summary>
	public class SystemDefinitions
	{
		// Server common
		public const string FENVIVO_MEDIA_FILE_EXT = "lsm";		
		public const string FENVIVO_ARCHIVE_DEVICE_NAME = "archive";
		public const int FENVIVO_ARCHIVE_DEVICE_ID = -1;
		/// <summary>
		/// Subkey path under HKEY_CLASSES_ROOT whose default value holds the open command for the
		/// viewer's program identifier.
		/// </summary>
		const string REG_KEY_FENVIVO_VIEWER = "FenviVoViewer.exe\\shell\\open\\command";

		public SystemDefinitions()
		{
		}

		/// <summary>
		/// States not listed return an empty string, whereas OriginatorTypeToString returns
		/// "Undefined" for unlisted values.
		/// </summary>
		public static string GrabberStateToString(eGrabberState state)
		{
			switch (state)
			{				
				case eGrabberState.stopping:
					return "Stopping";

				case eGrabberState.idle:
					return "Idle";

				case eGrabberState.preprocess:
					return "Preprocessing";
				
				case eGrabberState.starting:
					return "Starting";
				
				case eGrabberState.running:
					return "Running";
				
				case eGrabberState.paused:
					return "Paused";

				case eGrabberState.pausing:
					return "Pausing";

				case eGrabberState.error:
					return "Error";
  
				default:
					return "";					
			}		
		}

		public static string OriginatorTypeToString(eOriginatorType type)
		{
			switch (type)
			{				
				case eOriginatorType.broadcaster:
					return "Broadcaster";
				
				case eOriginatorType.mobile:
					return "Mobile";
				
				case eOriginatorType.remote_access_agent:
					return "Remote Access";
				
				case eOriginatorType.system_administrator:
					return "System Administrator";

				case eOriginatorType.presence_server:
					return "Presence Server";

				case eOriginatorType.web_server:
					return "Web";

				default:
					return "Undefined";
			}
		}
		
		public static void CreateMediaFileAssociation()
		{
			// Create FenviVo media file extension associations
			try
			{
				// CreateSubKey opens the key if it exists and creates it otherwise. Writing under
				// HKEY_CLASSES_ROOT usually needs administrative rights, and a refusal throws into
				// the empty catch.
				RegistryKey key = Registry.ClassesRoot.CreateSubKey(".lsm");
				
				if (key == null) 
					key = Registry.ClassesRoot.CreateSubKey(".lsm");

				// The extension's default value names the program identifier under which the
				// shell\open\command key below holds the launch command.
				key.SetValue("", "FenviVoViewer.exe");

				key = Registry.ClassesRoot.CreateSubKey(REG_KEY_FENVIVO_VIEWER);
				
				if (key == null) 
					key = Registry.ClassesRoot.CreateSubKey(REG_KEY_FENVIVO_VIEWER);
				
                // Both the path and %1 are quoted so paths with spaces reach the viewer as one
                // argument each, e.g. "C:\FenviVo\bin\FenviVoViewer.exe" "D:\clip.lsm".
                key.SetValue("", string.Format("\"{0}\\bin\\FenviVoViewer.exe\" \"%1\"", Util.WorkingDir));
			}
			catch (Exception)
			{
			}
		}
	}
}
