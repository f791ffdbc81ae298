using System.Net.Sockets;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Header-only message; it has no body of its own.
	/// </summary>
	public class MobileEndOfVideoSession : NetMessage
	{
		#region Constructors

		public MobileEndOfVideoSession(eOriginatorType originatorType):
			base(NetMessage.ID_MOBILE_END_OF_VIDEO_SESSION, originatorType)
		{
		}

		public MobileEndOfVideoSession(byte[] msg)
		{
			DeSerialize(msg);
		}
		#endregion 
		#region Public methods

		protected override int DeSerialize(byte[] msg)
		{
			int ind = base.DeSerialize(msg);

			// Marked valid even when the header failed and ind is negative.
			_isValid = true;

			return ind;
		}

		public override byte[] Serialize()
		{
			byte[] msgBase = base.Serialize();

			return msgBase;
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileEndOfVideoSession:{0}", base.ToString());
		}

		#endregion 
	}
}
