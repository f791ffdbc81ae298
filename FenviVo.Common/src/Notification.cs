/*
 * Carries one notification: a payload, a display duration in milliseconds, a type and a numeric
 * ID.
 */
using System;


namespace FenviVo.Common
{
	public class Notification
	{
		public const int DEFAULT_DURATION = 5000;

		public enum eType
		{
			tInfo,
			tWarning,
			tQuestion,
			tError,

			tUrlLink
		};

		static long _lastId = DateTime.Now.Ticks;

		/// <summary>
		/// The ID counts on from the clock tick count at the first notification, so no two share
		/// one. Equals compares only this value.
		/// </summary>
		long _id = System.Threading.Interlocked.Increment(ref _lastId);

		object _data = null;

		int _duration = DEFAULT_DURATION;

		eType _type = eType.tInfo;

		public Notification(object data)
		{
			_data = data;
		}
		/// <summary>
		/// The constructors store the duration as given; only the Duration setter raises negatives
		/// to 0. A -1 passed here therefore survives, and PopupNotifier then shows the popup with
		/// no timeout.
		/// </summary>
		public Notification(object data, int duration)
		{
			_data = data;
			_duration = duration;
		}
		public Notification(object data, int duration, eType type)
		{
			_data = data;
			_duration = duration;
			_type = type;
		}
		public Notification(object data, eType type)
		{
			_data = data;
			_type = type;
		}

		public object Data { get { return _data; } set { _data = value; } }

		public int Duration
		{
			get { return _duration; }
			set
			{
				_duration = value;

				if (_duration < 0)
				{
					_duration = 0;
				}
			}
		}

		public eType Type { get { return _type; } set { _type = value; } }

		public long ID { get { return _id; } set { _id = value; } }

		public override string ToString()
		{
			// Produces text such as tInfo, 42,"text",5000, and writes null when there is no
			// payload.
			return _type.ToString() + ", " + _id + ",\"" + (_data != null ? _data.ToString() : "null") + "\"," + _duration;
		}

		/// <summary>
		/// Two notifications are equal when their IDs match; a null argument gives false.
		/// </summary>
		public bool Equals(Notification obj)
		{
			if (null != obj)
			{
				return (obj.ID == _id);

			}
			else
				return base.Equals(obj);
		}
	}
}
