/*
 * Carries a login, a password and an optional device identifier from a mobile client. The body
 * after the header is three UTF-8 strings in that order, each preceded by a one-byte byte count.
 * Serialize always writes all three, while DeSerialize reads the third only if bytes remain, so a
 * body holding just login and password still parses.
 */
using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	public class MobileAuthenticationReq: NetMessage
	{
		#region Private members

		private string _login = "";
		private string _password = "";
		private string _imei = "";

		#endregion

		#region Constructors

		public MobileAuthenticationReq(eOriginatorType originatorType, string login, string password, string imei): 
			base(NetMessage.ID_MOBILE_AUTHENTICATION_REQ, originatorType)
		{
			_login = login;
			_password = password;
			_imei = imei;
		}

		public MobileAuthenticationReq(byte[] msg)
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
				// At least three bytes must follow the header. A length byte that points past the
				// end makes GetString throw, and the catch returns -1.
				if (ind > 0 && msg.Length - ind > 2)
				{
					int iLen = msg[ind];
					ind++;
					_login = Encoding.UTF8.GetString(msg, ind, iLen);
					ind += iLen;

					iLen = msg[ind];
					ind++;

					_password = Encoding.UTF8.GetString(msg, ind, iLen);
					ind += iLen;

					// With no bytes after the password, _imei keeps its default empty string.
					if (ind < msg.Length)
					{
						iLen = msg[ind];
						ind++;

						_imei = Encoding.UTF8.GetString(msg, ind, iLen);
						ind += iLen;
					}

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
			// This is 3 length bytes plus the UTF-8 bytes of all three strings; counting the
			// joined text gives the same total as counting each, so "bob", "pw" and "" need 3 + 5
			// = 8 bytes.
			byte[] msg = new byte[msgBase.Length + 3 + Encoding.UTF8.GetByteCount(_login+_password+_imei)];

			byte[] str = null;

			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			msg[ind] = (byte)Encoding.UTF8.GetBytes(_login).Length;
			ind++;
			str = Encoding.UTF8.GetBytes(_login);
			Util.CopyArray(str, 0, msg, ind, str.Length);
			ind += str.Length;

			msg[ind] = (byte)Encoding.UTF8.GetBytes(_password).Length;
			ind++;
			str = Encoding.UTF8.GetBytes(_password);
			Util.CopyArray(str, 0, msg, ind, str.Length);
			ind += str.Length;

			msg[ind] = (byte)Encoding.UTF8.GetBytes(_imei).Length;
			ind++;
			str = Encoding.UTF8.GetBytes(_imei);
			Util.CopyArray(str, 0, msg, ind, str.Length);
			ind += str.Length;

			return msg;	
		}

		#endregion
		#region Public properties

		public string Login
		{
			get { return _login; }
		}

		public string Password
		{
			get { return _password; }
		}

		public string IMEI
		{
			get { return _imei; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			// The password is replaced by asterisks so the text from ToString never shows it.
			return string.Format(
				"MobileAuthenticationReq:{0}; login: {1}; password: {2}; imei: {3}", 
				base.ToString(), _login, "***", _imei);
		}

		#endregion 
	}
}
