/*
 * Event data telling listeners whether capture was activated or deactivated; the type defaults to
 * activated, and ToString prints only the type name.
 */
using System;

namespace FenviVo.Grabber
{
	public class GrabberProfileEventArgs : EventArgs
	{
		public enum eType
		{
			capture_activated,
			capture_deactivated
		};

		private eType _type = GrabberProfileEventArgs.eType.capture_activated;

		public GrabberProfileEventArgs(eType type)
		{
			_type = type;
		}

		public eType Type { get { return _type; } }

		public override string ToString()
		{
			return string.Format("{0}", _type);
		}
	}
}
