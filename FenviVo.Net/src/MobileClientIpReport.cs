/*
 * Reports a mobile client's IPv4 endpoint. The body after the header is four address bytes
 * followed by a two-byte port. Serialize writes them from _ip, and DeSerialize rebuilds the
 * IPEndPoint from them, returning -1 when fewer than six bytes follow the header.
 */
using System;
using System.Net;
using System.Net.Sockets;
using FenviVo.Generic;
using FenviVo.Common;


namespace FenviVo.Net
{
	public class MobileClientIpReport : NetMessage
	{
		#region Constants

		private  const int MIN_DATA_LENGTH = 6;

		#endregion 
		#region Private members

		private IPEndPoint _ip = null;

		#endregion
		#region Constructors

		public MobileClientIpReport(eOriginatorType originatorType, IPEndPoint ip):
			base(NetMessage.ID_MOBILE_CLIENT_IP_REPORT, originatorType)
		{
			_ip = ip;
		}

		public MobileClientIpReport(byte[] msg)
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

			// _ip must be set and IPv4, because exactly four address bytes are copied.
			Util.CopyArray(_ip.Address.GetAddressBytes(), 0, msg, ind, 4);
			ind += 4;
			// Port 50000 is written as the short -15536, which has the same two bytes, and
			// ToUInt16 reads it back as 50000.
			Util.CopyArray(BitConverter.GetBytes((short)_ip.Port), 0, msg, ind, 2);
			ind += 2;

			return msg;
		}
		#endregion
		#region Public properties

		public IPEndPoint IP
		{
			get { return _ip; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileClientIpReport:{0}; ip: {1}", base.ToString(), _ip);
		}
		#endregion 
	}
}
