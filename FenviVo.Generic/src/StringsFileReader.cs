/*
 * Reads an INI-like text file in two ways. GetSection collects the key=value lines between
 * [section] and [/section]. GetString finds the [lang] header and returns the value of one key in
 * the lines that follow. Each call reopens the file from the top and uses the first matching
 * header; read errors are logged and give an empty list or empty string.
 */
using System;
using System.Collections;
using System.IO;

namespace FenviVo.Generic
{
	public class StringsFileReader
	{
		private string _fullFilePath;

		public StringsFileReader(string fullFilePath)
		{
			_fullFilePath = fullFilePath;
		}
		public ArrayList GetSection(string section)
		{
			ArrayList list = new ArrayList();

			string	target	= "[" + section + "]";
			string	target2 = "[/" + section + "]";

			try
			{
				bool found = false;
				
				using(StreamReader sr = new StreamReader(_fullFilePath))
				{
					string line;

					while( (line=sr.ReadLine()) != null )
					{
						line = line.Trim();

						// Lines are trimmed before matching, so indented headers still count; a
						// closing tag seen before the opening one stops the scan with an empty
						// list.
						if( line.Equals(target) )
						{
							found = true;
						}
						else if( line.Equals( target2 ) )
						{
							break;
						}
						else
						{
							if(found)
							{
								// Lines without exactly one '=' yield null and are skipped, so
								// "a=b=c" is dropped.
								KeyValue keyValue = GetKeyValue( line );
								if( keyValue != null )
								{
									list.Add( keyValue );
								}
							}
						}
					}
				}
			}			
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
			}

			return list;
		}

		public string GetString(string stringID, string lang)
		{
			string retVal = "";
			string	target = "[" + lang + "]";

			try
			{
				
				using(StreamReader sr = new StreamReader(_fullFilePath))
				{
					string line;

					while( (line=sr.ReadLine()) != null )
					{
						line = line.Trim();

						if( line.StartsWith("[") &&  line.Equals(target) )
						{
							retVal = GetValue( stringID, sr );
							break;
						}
					}
				}
			}			
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
			}

			return retVal;
		}

		public string GetString(uint stringID, string lang)
		{
			string retVal = "";
			string	target = "[" + lang + "]";

			try
			{
				
				using(StreamReader sr = new StreamReader(_fullFilePath))
				{
					string line;

					while( (line=sr.ReadLine()) != null )
					{
						line = line.Trim();

						if( line.StartsWith("[") &&  line.Equals(target) )
						{
							// The numeric ID is matched as its decimal text, so 12 looks for a
							// line starting with "12".
							retVal = GetValue( stringID.ToString(), sr );
							break;
						}
					}
				}
			}			
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return retVal;
		}


		/// <summary>
		/// key 에 해당하는 값의 스트링을 리턴한다.
		/// 파일의 해당 섹션이 선택되고 sr 스트림의 포인터가 
		/// 해당 섹션의 아무곳에서 key, value pair 를 찾는다.
		/// </summary>
		private string GetValue(string key, StreamReader sr)
		{
			string retVal = "";
			string line;
			while( (line=sr.ReadLine()) != null )
			{
				line = line.Trim();

				// The next section's header ends the selected one.
				if( line.StartsWith("[") )
					break;

				if( line.StartsWith( key ) )
				{
					// A space or '=' must follow the key, so key "name" does not match "name2=x";
					// the value is everything after the first '=', trimmed.
					if( line.Substring( key.Length ).StartsWith(" ")
						|| line.Substring( key.Length ).StartsWith("="))
					{
						int delimIndex = line.IndexOf( "=" );
						retVal = line.Remove( 0, delimIndex + 1 );
						retVal = retVal.Trim();
						break;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// line 문자열로부터 KeyValue 를 추출하여 리턴한다.
		/// = 기호로 분리한다. 
		/// </summary>
		private KeyValue GetKeyValue(string line)
		{
			KeyValue keyValue = null;
			
			// A line starting with '=' gives index 0 and is rejected; since GetSection passes
			// trimmed lines, every key it gets is non-empty.
			if( line.IndexOf( "=" ) > 0 )
			{
				line = line.Trim();
				
				char[] delimeter = {'='};
				string[] tempString = line.Split( delimeter );

				if(2 == tempString.Length)
				{
					tempString[0] = tempString[0].Trim();
					tempString[1] = tempString[1].Trim();

					keyValue = new KeyValue( tempString[0], tempString[1]);
				}
			}

			return keyValue;
		}
	}
}
