using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for PauseBroadcast.
	/// </summary>
	public class PauseBroadcast : NetMessage
	{
		/// <summary>
		/// Initialize message to send
		/// </summary>
		public PauseBroadcast(eOriginatorType originatorType) : base(NetMessage.ID_PAUSE_BROADCAST, originatorType)
		{
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public PauseBroadcast(byte[] msg)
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
			return string.Format("PauseBroadcast:{0}", base.ToString());
		}
	}
}
