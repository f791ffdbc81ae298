/*
 * Notifies a change in a grabber's status, with a flag telling whether the grabber was removed.
 * After the header the body is one flag byte followed by the bytes GrabberStatus.Serialize
 * produces. DeSerialize reads the flag, then lets a new GrabberStatus parse the rest from the
 * current index and takes validity from the index it returns.
 */
using System;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	public class MobileGrabberStatusChangedNotif : NetMessage
	{
		#region Private members

		private GrabberStatus _status = null;
		/// <summary>
		/// Stays false unless the three-argument constructor or a nonzero byte on read sets it.
		/// </summary>
		private bool _removed = false;

		#endregion
		#region Constructors

		public MobileGrabberStatusChangedNotif(eOriginatorType originatorType, GrabberStatus status):
			base(NetMessage.ID_MOBILE_GRABBER_STATUS_CHANGED_NOTIF, originatorType)
		{
			_status = status;
		}

		public MobileGrabberStatusChangedNotif(eOriginatorType originatorType, GrabberStatus status, bool removed):
			base(NetMessage.ID_MOBILE_GRABBER_STATUS_CHANGED_NOTIF, originatorType)
		{
			_status = status;
			_removed = removed;
		}

		public MobileGrabberStatusChangedNotif(byte[] msg)
		{
			DeSerialize(msg);
		}
		#endregion 
		#region Public methods

		protected override int DeSerialize(byte[] msg)
		{
			int ind = base.DeSerialize(msg);

			try
			{
				// More than two bytes must follow the header before parsing starts.
				if (ind > 0 && msg.Length - ind > 2)
				{
					// Any nonzero byte reads as removed, while Serialize writes only 0 or 1.
					_removed = msg[ind] != 0 ? true : false;
					ind++;

					_status = new GrabberStatus();
					// A non-positive index from GrabberStatus marks the message invalid and is
					// passed back unchanged.
					ind = _status.DeSerialize(msg, ind);
					_isValid = ind > 0;
					return ind;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("### " + e.Message);
			}
			return -1;
		}

		public override byte[] Serialize()
		{
			byte[] msgBase = base.Serialize();
			// _status must be set; its bytes follow the flag with no length prefix.
			byte[] msgStat = _status.Serialize();

			byte[] msg = new byte[msgBase.Length + 1 + msgStat.Length];

			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			msg[ind] = _removed ? (byte)1 : (byte)0;
			ind++;

			Util.CopyArray(msgStat, 0, msg, ind, msgStat.Length);
			ind += msgStat.Length;

			return msg;
		}
		#endregion
		#region Public properties

		public GrabberStatus GrabberStatus
		{
			get { return _status; }
		}

		public bool Removed
		{
			get { return _removed; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileGrabberStatusChangedNotif:{0}; status: {1}, removed: {2}", 
				base.ToString(), _status, _removed);
		}

		#endregion
	}
}
