/*
 * Returns an external IPv4 endpoint after the NetMessage header as four address bytes and a
 * two-byte port. DeSerialize needs all six bytes and returns -1 otherwise; exceptions while
 * reading are caught and also give -1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	public class MobileExternalIPResp : NetMessage
	{
		#region Constants

		/// <summary>
		/// Four address bytes plus two port bytes.
		/// </summary>
		private  const int MIN_DATA_LENGTH = 6;

		#endregion 
		#region Private members

		private IPEndPoint _ip = null;

		#endregion
		#region Constructors

		public MobileExternalIPResp(eOriginatorType originatorType, IPEndPoint ip):
			base(NetMessage.ID_MOBILE_EXTERNAL_IP_RESP, originatorType)
		{
			_ip = ip;
		}

		public MobileExternalIPResp(byte[] msg)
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
					// The address bytes go back through ToUInt32 and IPAddress(long) in the same
					// order GetAddressBytes wrote them.
					long longIp = BitConverter.ToUInt32(msg, ind);
					ind += 4;
					_ip = new IPEndPoint(new IPAddress(longIp), BitConverter.ToUInt16(msg, ind));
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

			// Requires _ip to be an IPv4 endpoint.
			Util.CopyArray(_ip.Address.GetAddressBytes(), 0, msg, ind, 4);
			ind += 4;
			// The port is written as two bytes from a short; the ToUInt16 read restores ports
			// above 32767.
			Util.CopyArray(BitConverter.GetBytes((short)_ip.Port), 0, msg, ind, 2);
			ind += 2;

			return msg;
		}
		#endregion
		#region Public properties

		public IPEndPoint ip
		{
			get { return _ip; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileExternalIPResp:{0}; ip: {1}", base.ToString(), _ip);
		}
		#endregion 
	}
}
