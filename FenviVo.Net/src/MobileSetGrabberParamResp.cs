using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileSetGrabberParamResp.
	/// </summary>
	public class MobileSetGrabberParamResp : NetMessage
	{
		/// <summary>
		/// 16-byte Guid, 1-byte state and 1-byte text length, 16 + 1 + 1 = 18 bytes before the
		/// error text.
		/// </summary>
		private const int MIN_DATA_LENGTH = 18;

		private Guid _grabber = Guid.Empty;
		private eGrabberState _state = eGrabberState.error;
		private string _errorDescription = "";

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileSetGrabberParamResp(eOriginatorType originatorType, Guid grabber, eGrabberState state, string errorDescription) : base(NetMessage.ID_MOBILE_SET_GRABBER_PARAM_RESP, originatorType)
		{
			_grabber = grabber;
			_state = state;
			_errorDescription = errorDescription;
		}
		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileSetGrabberParamResp(eOriginatorType originatorType, Guid grabber, eGrabberState state) : base(NetMessage.ID_MOBILE_SET_GRABBER_PARAM_RESP, originatorType)
		{
			_grabber = grabber;
			// The error text stays empty and is sent with a zero length byte.
			_state = state;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileSetGrabberParamResp(byte[] msg)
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
                        byte[] guid = new byte[16];
                        Util.CopyArray(msg, index, guid, 0, 16);
                        _grabber = new Guid(guid);
                        index += 16;
                        _state = (eGrabberState)msg[index];
                        index += 1;
                        int len = msg[index];
                        index += 1;
                        // A length past the end throws and returns -1.
                        _errorDescription = Encoding.UTF8.GetString(msg, index, len);
                        index += len;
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
                // 16-byte Guid, state byte, length byte and the UTF-8 error text, cut to the 255
                // bytes the length byte can give; a null description throws here.
                byte[] descr = ShortTextBytes(_errorDescription);
                byte[] res = new byte[src.Length + 16 + 1 + 1 + descr.Length];
                int index = 0;
                Util.CopyArray(src, 0, res, index, src.Length);
                index += src.Length;
                Util.CopyArray(_grabber.ToByteArray(), 0, res, index, 16);
                index += 16;
                res[index] = (byte)_state;
                index += 1;
                res[index] = (byte)descr.Length;
                index += 1;
                Util.CopyArray(descr, 0, res, index, descr.Length);
                index += descr.Length;
				return res;
			}
		}

		public string ErrorDescription
		{
			get
			{
				return _errorDescription;
			}
		}
		public eGrabberState State
		{
			get
			{
				return _state;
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
            return string.Format("MobileSetGrabberParamResp:{0};grabber={1};state={2};error={3}", 
				base.ToString(), _grabber, SystemDefinitions.GrabberStateToString(_state), _errorDescription);
		}
	}
}
