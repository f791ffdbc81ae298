using System;
using System.Net;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileGrabberStatusReq.
	/// </summary>
	public class MobileGrabberStatusReq : NetMessage
	{
		/// <summary>
		/// The body is a 4-byte IPv4 address followed by a 2-byte port, so 4 + 2 = 6 bytes after
		/// the base header.
		/// </summary>
		private const int MIN_DATA_LENGTH = 6;

		private IPEndPoint _originatorIP = null;

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileGrabberStatusReq(eOriginatorType originatorType, IPEndPoint originatorIP) : base(NetMessage.ID_MOBILE_GRABBER_STATUS_REQ, originatorType)
		{
            _originatorIP = originatorIP;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileGrabberStatusReq(byte[] msg)
		{
			DeSerialize(msg);
		}

		/// <summary>
		/// Validate and deserialize incoming message
		/// </summary>
		/// <param name="msg"></param>
		/// <returns>index after just deserialized data or less than 0 if data deserialized is not valid</returns>
        protected override int DeSerialize(byte [] msg)
        {
            // The base header is parsed first; a result of zero or less means the header was
            // rejected and the body is not read.
            int index = base.DeSerialize(msg);
            try
            {
                if((index > 0) && ((msg.Length - index) >= MIN_DATA_LENGTH))
                {
                    lock(this)
                    {
                        // The four address bytes are read as one integer in machine byte order,
                        // and IPAddress(long) takes the same layout, so the bytes written by
                        // Serialize come back as the same address.
                        long l = BitConverter.ToUInt32(msg, index);
                        index += 4;
                        // The port is read unsigned, so ports above 32767 written as a signed
                        // short come back unchanged.
                        _originatorIP = new IPEndPoint(new IPAddress(l), BitConverter.ToUInt16(msg, index));
                        index += 2;
                        _isValid = true;
                    }
                    return index;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("### " + ex.Message);
			}
			// Reached when the header failed, fewer than 6 body bytes remain, or a read threw;
			// _isValid stays false.
			return -1;
		}
		/// <summary>
		/// Serialize message to send
		/// </summary>
		/// <returns>null if can't serialize</returns>
        public override byte[] Serialize()
        {
            byte[] src = base.Serialize();
            lock(this)
            {
                byte[] res = new byte[src.Length + MIN_DATA_LENGTH];
                int index = 0;
                Util.CopyArray(src, 0, res, index, src.Length);
                index += src.Length;
                // Only the first 4 address bytes are copied, so the endpoint must hold an IPv4
                // address; an IPv6 address is cut short.
                Util.CopyArray(_originatorIP.Address.GetAddressBytes(), 0, res, index, 4);
                index += 4;
                // The cast to short keeps the low 16 bits, for example port 50000 goes out as the
                // bytes 0x50 0xC3.
                Util.CopyArray(BitConverter.GetBytes((short)_originatorIP.Port), 0, res, index, 2);
                index += 2;
				return res;
			}
		}

		public IPEndPoint OriginatorIP
		{
			get
			{
				return _originatorIP;
			}
		}

		public override string ToString()
		{
			return string.Format("MobileGrabberStatusReq:{0}", base.ToString());
		}
	}
}
