using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileRegistrationResp.
	/// </summary>
	public class MobileRegistrationResp : NetMessage
	{
		private eUserAccountStatus	_userAccountStatus = eUserAccountStatus.sDisabled;
        /// <summary>
        /// Stays empty when the sending constructor without a description is used or the received
        /// message has no description.
        /// </summary>
        private string	_errorDescription = "";

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileRegistrationResp(eOriginatorType originatorType, eUserAccountStatus userAccountStatus, string errorDescription) 
			: base(228, originatorType)
		{
			_userAccountStatus = userAccountStatus;
			_errorDescription = errorDescription;
		}
		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileRegistrationResp(eOriginatorType originatorType, eUserAccountStatus userAccountStatus) 
			: base(228, originatorType)
		{
			_userAccountStatus = userAccountStatus;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileRegistrationResp(byte[] msg)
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
                // Only the status byte is required, as Serialize writes no description when it is
                // empty.
                if((index > 0) && ((msg.Length - index) > 0))
                {
                    _userAccountStatus = (eUserAccountStatus) msg[index];
                    index++;
                    // A description is read only if bytes remain after the status byte.
                    if(msg.Length > index)
                    {
                        int len = msg[index];
                        index++;
                        // The description is a 1-byte length and that many UTF-8 bytes; a length
                        // past the end throws and returns -1.
                        _errorDescription = Encoding.UTF8.GetString(msg, index, len);
                        index += len;
                    }
                    _isValid = true;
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
            // The length byte and text are added only when the description is not empty, so with
            // no description the body is the single status byte.
            // The length byte holds at most 255, so longer descriptions are cut to 255 bytes.
            byte[] buff = ShortTextBytes(_errorDescription);
            byte[] res = new byte[src.Length + 1 + ((_errorDescription.Length > 0) ? buff.Length + 1 : 0)];
            int index = 0;
            Util.CopyArray(src, 0, res, index, src.Length);
            index += src.Length;
            res[index] = (byte)_userAccountStatus;
            index++;
            if(_errorDescription.Length > 0)
            {
                res[index] = (byte)buff.Length;
                index++;
                Util.CopyArray(buff, 0, res, index, buff.Length);
                index += buff.Length;
            }
			return res;
		}

        public string ErrorDescription
		{
			get
			{
				return _errorDescription;
			}
		}

		public eUserAccountStatus AccountStatus
		{
			get
			{
				return _userAccountStatus;
			}
		}

		public override string ToString()
		{
            return string.Format("MobileRegistrationResp:{0}; result: {1}; descr: {2}", base.ToString(), _userAccountStatus, _errorDescription);
		}
	}
}
