using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Request with no XML body: the header alone carries the whole message.
	/// </summary>
	public class ExternalIpReq : NetMessage
	{
		#region Ctor/Dtor

		/// <summary>
		/// consturtor used when composing the message to serialize
		/// </summary>
		/// <param name="originatorType">
		/// Tells the message target type that originated this message
		/// </param>
		public ExternalIpReq( eOriginatorType originatorType ) :
			base( NetMessage.ID_EXTERNAL_IP_REQ, originatorType )
		{

		}

		/// <summary>
		/// consturtor used when deserializing the message
		/// </summary>
		public ExternalIpReq( byte[] msg )
		{			
			DeSerialize( msg );
		}

		#endregion

		protected override int DeSerialize( byte[] msg )
		{
			int ret = base.DeSerialize( msg );
			
			// Valid once the header parses, since there is no body to check.
			_isValid = ret > 0;
			
			return ret;
		}

		public override byte[] Serialize()
		{
			// Unlike the other messages, nothing follows the header.
			return base.Serialize();
		}		

		#region ToString() Override

		/// <summary>
		/// Overridden to print a meaningful description
		/// </summary>
		public override string ToString()
		{
			return string.Format("ExternalIpReq:{0}",
				base.ToString()
				);
		}

		#endregion
	}
}
