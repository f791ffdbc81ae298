using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileMediaFrameAck.
	/// </summary>
	public class MobileMediaFrameAck : NetMessage
	{
		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileMediaFrameAck(eOriginatorType originatorType) : base(NetMessage.ID_MOBILE_MEDIA_FRAME_ACK, originatorType)
		{
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileMediaFrameAck(byte[] msg)
		{
			DeSerialize(msg);
		}

		protected override int DeSerialize(byte [] msg)
		{
			int index = base.DeSerialize(msg);

			// Valid once the header parses; there is no body.
			_isValid = index > 0;
			return index;
		}
		public override byte[] Serialize()
		{
			return base.Serialize();
		}

		public override string ToString()
		{
			return string.Format("MobileMediaFrameAck:{0}", base.ToString());
		}
	}
}
