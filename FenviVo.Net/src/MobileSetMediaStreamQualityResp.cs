using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileSetMediaStreamQualityResp.
	/// </summary>
	public class MobileSetMediaStreamQualityResp : NetMessage
	{
		private FrameStreamQuality _quality = null;
		/// <summary>
		/// True for the constructor without error text and false for the one with it.
		/// </summary>
		private bool _success = true;
		private string _errorDescription = "";

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileSetMediaStreamQualityResp(eOriginatorType originatorType, FrameStreamQuality quality) : base(NetMessage.ID_MOBILE_SET_MEDIA_STREAM_QUALITY_RESP, originatorType)
		{
			_quality = quality;
			_success = true;
		}
		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileSetMediaStreamQualityResp(eOriginatorType originatorType, FrameStreamQuality quality, string errorDescription) : base(NetMessage.ID_MOBILE_SET_MEDIA_STREAM_QUALITY_RESP, originatorType)
		{
			_quality = quality;
			_success = false;
			_errorDescription = errorDescription;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileSetMediaStreamQualityResp(byte[] msg)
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
                if((index > 0) && ((msg.Length - index) >= (new FrameStreamQuality()).MinSerializedLength))
                {
                    _quality = new FrameStreamQuality();
                    index = _quality.DeSerialize(msg, index);
                    if(index > 0)
                    {
                        // The success flag and error text are optional on the wire; without them
                        // the message stays successful with empty text.
                        if(index < msg.Length)
                        {
                            // Any nonzero byte counts as success.
                            _success = msg[index] > 0;
                            index++;
                            // Here index points at the length byte; the text starts one byte after
                            // it.
                            _errorDescription = Encoding.UTF8.GetString(msg, index + 1, msg[index]);
                            // This moves past the length byte and the text, for example length 5
                            // moves index ahead by 6.
                            index += 1 + msg[index];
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
            // The length prefix is one byte, so the error text is cut to 255 UTF-8 bytes.
            byte[] descr = ShortTextBytes(_errorDescription);
            // Quality block, success byte, length byte and the UTF-8 error text; this assumes the
            // quality block serializes to exactly MinSerializedLength bytes.
            byte[] res = new byte[src.Length + _quality.MinSerializedLength + 1 + 1 + descr.Length];
            int index = 0;
            Util.CopyArray(src, 0, res, index, src.Length);
            index += src.Length;
            // Only MinSerializedLength bytes of the quality block are copied, so any extra bytes
            // it produces are dropped.
            Util.CopyArray(_quality.Serialize(), 0, res, index, _quality.MinSerializedLength);
            index += _quality.MinSerializedLength;
            res[index] = (byte)((_success) ? 1 : 0);
            index++;
            res[index] = (byte)descr.Length;
            index++;
            Util.CopyArray(descr, 0, res, index, descr.Length);
            index += descr.Length;
            return res;
		}

		public FrameStreamQuality Quality
		{
			get
			{
				return _quality;
			}
		}
		public bool Successful
		{
			get
			{
				return _success;
			}
		}
		public string ErrorDescription
		{
			get
			{
				return _errorDescription;
			}
		}

		public override string ToString()
		{
			return string.Format("MobileSetMediaStreamQualityResp:{0}, success: {1}, error: {2}", base.ToString(), _success, _errorDescription);
		}
	}
}
