/*
 * Signals the end of a video session with the NetMessage header alone; Serialize returns the
 * header bytes and DeSerialize reads nothing after them.
 */
using System.Net.Sockets;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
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

			// Valid once the header parses; there is no body.
			_isValid = ind > 0;

			return ind;
		}

		public override byte[] Serialize()
		{
			// No body bytes are appended, so the message length equals the header length.
			return base.Serialize();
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
