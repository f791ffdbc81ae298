/*
 * Carries a login, a password and an IMEI as three length-prefixed UTF-8 strings after the header
 * from base.Serialize. The received constructor reads the login and the password, and takes the
 * IMEI only when bytes remain after them.
 */
using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileRegistrationReq.
	/// </summary>
	public class MobileRegistrationReq : NetMessage
	{
		/// <summary>
		/// These default to empty strings, so the properties return non-null values even when a
		/// received message fails to parse.
		/// </summary>
		private string	_login = "";
		private string	_password = "";
		private string	_imei = "";

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileRegistrationReq(eOriginatorType originatorType, string login, string password, string imei) 
			: base(NetMessage.ID_MOBILE_REGISTRATION_REQ, originatorType)
		{
			_login = login;
			_password = password;
			_imei = imei;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileRegistrationReq(byte[] msg)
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
                // The body must hold more than three bytes. The string lengths are not checked
                // against the array, so a length that runs past the end makes GetString throw and
                // the method return -1.
                if((index > 0) && ((msg.Length - index) > 3))
                {
                    int len = msg[index];
                    index++;
                    _login = Encoding.UTF8.GetString(msg, index, len);
                    index += len;

                    len = msg[index];
                    index++;
                    _password = Encoding.UTF8.GetString(msg, index, len);
                    index += len;

                    // A body that ends after the password leaves the IMEI as an empty string.
                    if(index < msg.Length)
                    {
                        len = msg[index];
                        index++;
                        _imei = Encoding.UTF8.GetString(msg, index, len);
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
            // The buffer is three length bytes plus the UTF-8 bytes of the strings. For login
            // "bob", password "secret" and an empty IMEI, the body is 3 + 9 = 12 bytes, laid out
            // as 3, bob, 6, secret, 0.
            byte[] res = new byte[src.Length + 3 + Encoding.UTF8.GetByteCount(_login + _password + _imei)];
            byte[] buff = null;
            int index = 0;
            Util.CopyArray(src, 0, res, index, src.Length);
            index += src.Length;
            res[index] = (byte)Encoding.UTF8.GetBytes(_login).Length;
            index++;
            buff = Encoding.UTF8.GetBytes(_login);
            Util.CopyArray(buff, 0, res, index, buff.Length);
            index += buff.Length;

            res[index] = (byte)Encoding.UTF8.GetBytes(_password).Length;
            index++;
            buff = Encoding.UTF8.GetBytes(_password);
            Util.CopyArray(buff, 0, res, index, buff.Length);
            index += buff.Length;

            res[index] = (byte)Encoding.UTF8.GetBytes(_imei).Length;
            index++;
            buff = Encoding.UTF8.GetBytes(_imei);
            Util.CopyArray(buff, 0, res, index, buff.Length);
            index += buff.Length;
			return res;
		}

		public string Login
		{
			get
			{
				return _login;
			}
		}
		public string Password
		{
			get
			{
				return _password;
			}
		}
		public string IMEI
		{
			get
			{
				return _imei;
			}
		}

		public override string ToString()
		{
			// The password is shown as asterisks, so ToString output never holds it, but the
			// Password property still returns it in plain text.
			return string.Format("MobileRegistrationReq:{0}; login: {1}; password: {2}; imei: {3}", base.ToString(), _login, "***", _imei);
		}
	}
}
