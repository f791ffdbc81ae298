/*
 * Asks for captured-file information and carries only the originator's IPv4 endpoint. The body
 * after the header is four address bytes and a two-byte port, which Serialize writes from
 * _originatorIP and DeSerialize reads back in the same order.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;


namespace FenviVo.Net
{
	public class MobileCapturedFilesInfoReq : NetMessage
	{
		#region Constants

		/// <summary>
		/// Four address bytes plus two port bytes.
		/// </summary>
		private  const int MIN_DATA_LENGTH = 6;

		#endregion 
		#region Private members

		private IPEndPoint _originatorIP = null;

		#endregion
		#region Constructors

		public MobileCapturedFilesInfoReq(eOriginatorType originatorType, IPEndPoint originatorIP):
			base(NetMessage.ID_MOBILE_CAPTURED_FILES_INFO_REQ, originatorType)
		{
			_originatorIP = originatorIP;
		}

		public MobileCapturedFilesInfoReq(byte[] msg)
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
				if (ind > 0 && (msg.Length - ind) >= MIN_DATA_LENGTH)
				{
					// The bytes are taken as GetAddressBytes wrote them; on a little-endian host
					// ToUInt32 followed by IPAddress(long) gives back the same address.
					long longIp = BitConverter.ToUInt32(msg, ind);
					ind += 4;
					_originatorIP = new IPEndPoint(new IPAddress(longIp), BitConverter.ToUInt16(msg, ind));
					ind += 2;

					_isValid = true;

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
			byte[] msg = new byte[msgBase.Length + 6];
			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			// Only four address bytes are copied, so the endpoint must be IPv4.
			Util.CopyArray(_originatorIP.Address.GetAddressBytes(), 0, msg, ind, 4);
			ind += 4;
			// The short cast keeps the port's two bytes; ports above 32767 still round-trip
			// because the reader uses ToUInt16.
			Util.CopyArray(BitConverter.GetBytes((short)_originatorIP.Port), 0, msg, ind, 2);
			ind += 2;

			return msg;
		}
		#endregion
		#region Public properties

		public IPEndPoint OriginatorIP
		{
			get { return _originatorIP; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			// The endpoint is left out of this text.
			return string.Format("MobileCapturedFilesInfoReq:{0}", base.ToString());
		}

		#endregion 
	}
}
