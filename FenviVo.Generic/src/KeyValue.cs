/*
 * Holds one mutable string pair, which StringsFileReader.GetSection builds from each key=value
 * line of a section.
 */
namespace FenviVo.Generic
{
	public class KeyValue
	{
		private string _key = "";
		private string _value = "";

		public KeyValue(string key, string val)
		{
			_key = key;
			_value = val;
		}

		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}
		
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
	}
}
