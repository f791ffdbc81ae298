using System;
using System.Net;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileSetGrabberParamReq.
	/// </summary>
	public class MobileSetGrabberParamReq : NetMessage
	{
		/// <summary>
		/// Body: 4-byte address, 2-byte port, 1-byte mode, 1-byte capture flag, 1-byte public flag
		/// and a 16-byte Guid, 6 + 3 + 16 = 25 bytes.
		/// </summary>
		private const int MIN_DATA_LENGTH = 25;

		private IPEndPoint _originatorIP = null;
		private eMode _mode = eMode.on;
		private bool _capture = false;
		private bool _public = false;
		private Guid _grabber = Guid.Empty;

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileSetGrabberParamReq(eOriginatorType originatorType, IPEndPoint originatorIP, Guid grabber) : base(NetMessage.ID_MOBILE_SET_GRABBER_PARAM_REQ, originatorType)
		{
			_originatorIP = originatorIP;
			_grabber = grabber;
			// This constructor always sets mode off, so the capture and public flags go out as
			// 0.
			_mode = eMode.off;
		}
		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileSetGrabberParamReq(eOriginatorType originatorType, IPEndPoint originatorIP, Guid grabber, bool capture, bool publik) : base(NetMessage.ID_MOBILE_SET_GRABBER_PARAM_REQ, originatorType)
		{
			_originatorIP = originatorIP;
			_grabber = grabber;
			// This constructor always sets mode on together with the given capture and public
			// flags.
			_mode = eMode.on;
			_capture = capture;
			_public = publik;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileSetGrabberParamReq(byte[] msg)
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
            int index = base.DeSerialize(msg);
            try
            {
                if((index > 0) && ((msg.Length - index) >= MIN_DATA_LENGTH))
                {
                    lock(this)
                    {
                        long l = BitConverter.ToUInt32(msg, index);
                        index += 4;
                        // The port is read unsigned, so ports above 32767 written as a signed
                        // short come back unchanged.
                        _originatorIP = new IPEndPoint(new IPAddress(l), BitConverter.ToUInt16(msg, index));
                        index += 2;
                        _mode = (eMode)msg[index];
                        index += 1;
                        _capture = msg[index] != 0;
                        index += 1;
                        _public = msg[index] != 0;
                        index += 1;
                        byte[] guid = new byte[16];
                        Util.CopyArray(msg, index, guid, 0, 16);
                        _grabber = new Guid(guid);
                        index += 16;
                        _isValid = true;
                    }
                    return index;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("### " + ex.Message);
			}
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
                byte[] res = new byte[src.Length + 6 + 1 + 1 + 1 + 16];
                int index = 0;
                Util.CopyArray(src, 0, res, index, src.Length);
                index += src.Length;
                // Only 4 address bytes are written, so the endpoint must be IPv4.
                Util.CopyArray(_originatorIP.Address.GetAddressBytes(), 0, res, index, 4);
                index += 4;
                // The port is written as the low 16 bits of a signed short.
                Util.CopyArray(BitConverter.GetBytes((short)_originatorIP.Port), 0, res, index, 2);
                index += 2;
                res[index] = (byte)_mode;
                index += 1;
                res[index] = (byte)((_capture) ? 1 : 0);
                index += 1;
                res[index] = (byte)((_public) ? 1 : 0);
                index += 1;
                Util.CopyArray(_grabber.ToByteArray(), 0, res, index, 16);
                index += 16;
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
		public bool Capture
		{
			get
			{
				return _capture;
			}
		}
		public bool Public
		{
			get
			{
				return _public;
			}
		}
		public eMode Mode
		{
			get
			{
				return _mode;
			}
		}
		public Guid Grabber
		{
			get
			{
				return _grabber;
			}
		}

		public override string ToString()
		{
			return string.Format("MobileSetGrabberParamReq:{0}; guid: {1}, mode: {2}", base.ToString(), _grabber.ToString().ToUpper(), _mode);
		}
	}
}
