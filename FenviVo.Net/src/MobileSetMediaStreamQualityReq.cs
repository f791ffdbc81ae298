/*
 * Carries a FrameStreamQuality together with the IPv4 endpoint of the sender. Serialize writes the
 * quality's fixed-length serialization, then four address bytes and a two-byte port, after the
 * header from base.Serialize. The received constructor lets FrameStreamQuality.DeSerialize read
 * its part from the running index and then reads the endpoint.
 */
using System;
using System.Net;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileSetMediaStreamQualityReq.
	/// </summary>
	public class MobileSetMediaStreamQualityReq : NetMessage
	{
		private FrameStreamQuality _quality = null;
		private IPEndPoint _originatorIP = null;

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileSetMediaStreamQualityReq(eOriginatorType originatorType, FrameStreamQuality quality, IPEndPoint originatorIP) : base(NetMessage.ID_MOBILE_SET_MEDIA_STREAM_QUALITY_REQ, originatorType)
		{
			_quality = quality;
            _originatorIP = originatorIP;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileSetMediaStreamQualityReq(byte[] msg)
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
                // Requires room for the quality's minimum length plus 6 endpoint bytes. The
                // minimum is measured on a fresh FrameStreamQuality because no instance exists yet
                // at this point.
                if((index > 0) && ((msg.Length - index) >= (new FrameStreamQuality()).MinSerializedLength + 6))
                {
                    _quality = new FrameStreamQuality();
                    index = _quality.DeSerialize(msg, index);
                    // A negative index from the quality parse skips the endpoint, leaves the
                    // message invalid and is returned as is.
                    if(index > 0)
                    {
                        long l = BitConverter.ToUInt32(msg, index);
                        index += 4;
                        _originatorIP = new IPEndPoint(new IPAddress(l), BitConverter.ToUInt16(msg, index));
                        index += 2;
                    }
                    if(index > 0)
                    {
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
            byte[] res = new byte[src.Length + _quality.MinSerializedLength + 6];
            int index = 0;
            Util.CopyArray(src, 0, res, index, src.Length);
            index += src.Length;
            // Only MinSerializedLength bytes of the quality's output are copied, so the quality
            // fills a fixed-size slot that matches the room DeSerialize checks for.
            Util.CopyArray(_quality.Serialize(), 0, res, index, _quality.MinSerializedLength);
            index += _quality.MinSerializedLength;
            Util.CopyArray(_originatorIP.Address.GetAddressBytes(), 0, res, index, 4);
            index += 4;
            // The port is written as a short and read back as UInt16 from the same two bytes. For
            // example, 50000 goes out as -15536 and comes back as 50000.
            Util.CopyArray(BitConverter.GetBytes((short)_originatorIP.Port), 0, res, index, 2);
            index += 2;
            return res;
		}

		public FrameStreamQuality Quality
		{
			get
			{
				return _quality;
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
			return string.Format("MobileSetMediaStreamQualityReq:{0}, from: {1}", base.ToString(), _originatorIP);
		}
	}
}
