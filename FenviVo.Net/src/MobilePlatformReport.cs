/*
 * Reports a platform name, an IMEI and a transport type as a network message. Serialize writes
 * each string as a one-byte length followed by its UTF-8 bytes, then a transport byte, all after
 * the header from base.Serialize. The received constructor reads the same layout and also accepts
 * a body that ends right after the platform name. Both methods lock the instance while they touch
 * the fields.
 */
using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobilePlatformReport.
	/// </summary>
	public class MobilePlatformReport : NetMessage
	{
		/// <summary>
		/// Only the platform length byte is required, so a zero-length name with nothing after it
		/// is still a valid body.
		/// </summary>
		private const int MIN_DATA_LENGTH = 1;

		private string _platform = "";
		private string _imei = "";
		private eTransport _transport = eTransport.tcp;

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobilePlatformReport(eOriginatorType originatorType, string platform, string imei, eTransport transport) : base(NetMessage.ID_MOBILE_PLATFORM_REPORT, originatorType)
		{
			_platform = platform;
			_imei = imei;
			_transport = transport;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobilePlatformReport(byte[] msg)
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
                        int len = msg[index];
                        index++;
                        if(len > 0)
                        {
                            _platform = Encoding.UTF8.GetString(msg, index, len);
                            index += len;
                        }

                        // When the body ends after the platform, the IMEI and transport keep their
                        // defaults, an empty string and tcp. Once an IMEI length byte is present,
                        // the transport byte must follow it, because reading msg[index] past the
                        // end throws and the method then returns -1.
                        if(index < msg.Length)
                        {
                            len = msg[index];
                            index++;
                            if(len > 0)
                            {
                                _imei = Encoding.UTF8.GetString(msg, index, len);
                                index += len;
                            }
                            _transport = (eTransport) msg[index];
                            index++;
                        }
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
                // A null IMEI goes out as an empty string with a zero length byte.
                byte[] imei = Encoding.UTF8.GetBytes(_imei ?? "");
                // The buffer holds the header, the platform length byte and text, the IMEI length
                // byte and text, and the transport byte. For platform "Android" (7 bytes) and a
                // 15-digit IMEI, the body is 1 + 7 + 1 + 15 + 1 = 25 bytes.
                byte[] res = new byte[src.Length + MIN_DATA_LENGTH + Encoding.UTF8.GetByteCount(_platform) + 1 + imei.Length + 1];
                int index = 0;
                Util.CopyArray(src, 0, res, index, src.Length);
                index += src.Length;
                res[index] = (byte)Encoding.UTF8.GetByteCount(_platform);
                index++;
                if(Encoding.UTF8.GetByteCount(_platform) > 0)
                {
                    Util.CopyArray(Encoding.UTF8.GetBytes(_platform), 0, res, index, Encoding.UTF8.GetByteCount(_platform));
                    index += Encoding.UTF8.GetByteCount(_platform);
                }
                res[index] = (byte)imei.Length;
                index++;
                if(imei.Length > 0)
                {
                    Util.CopyArray(imei, 0, res, index, imei.Length);
                    index += imei.Length;
                }
                res[index] = (byte)_transport;
                index++;
				return res;
			}
		}

		public string Platform
		{
			get
			{
				return _platform;
			}
		}
		public string IMEI
		{
			get
			{
				return _imei;
			}
		}
		public eTransport Transport
		{
			get
			{
				return _transport;
			}
		}

		public override string ToString()
		{
			return string.Format("MobilePlatformReport: {0}; platform: {1}; imei: {2}; transport: {3}", base.ToString(), _platform, _imei, _transport);
		}
	}
}
