/*
 * Requests the external IP address using only the NetMessage header, with no body on either the
 * writing or the reading side.
 */
using System.Net.Sockets;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	public class MobileExternalIPReq : NetMessage
	{
		public MobileExternalIPReq(eOriginatorType originatorType):
			base(NetMessage.ID_MOBILE_EXTERNAL_IP_REQ, originatorType)
		{
		}

		public MobileExternalIPReq(byte[] msg)
		{
			DeSerialize(msg);
		}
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
			// Output is exactly the header, and DeSerialize ignores any bytes that follow it in a
			// received buffer.
			return base.Serialize();
		}
		#endregion
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileExternalIPReq:{0}", base.ToString());
		}
		#endregion 
	}
}
