/*
 * Reports an authentication result byte and an optional error text back to a mobile client. After
 * the header the body is the result byte, followed by the description's one-byte length and UTF-8
 * bytes only when there is a description. DeSerialize mirrors this by reading a description only
 * if bytes remain after the result.
 */
using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	public class MobileAuthenticationResp: NetMessage
		{
		#region Private members

		/// <summary>
		/// Default kept until a constructor or DeSerialize sets a result.
		/// </summary>
		private eAuthenticationResult _authResult = eAuthenticationResult.rInvalidLogin;
		private string _errorDescription = "";
		#endregion

		#region Constructors

		public MobileAuthenticationResp(eOriginatorType originatorType, 
			eAuthenticationResult authResult, string errorDescription): 
			base(NetMessage.ID_MOBILE_AUTHENTICATION_RESP, originatorType)
		{
			_authResult = authResult;
			_errorDescription = errorDescription;
		}

		/// <summary>
		/// Leaves _errorDescription empty, so Serialize writes only the result byte.
		/// </summary>
		public MobileAuthenticationResp(eOriginatorType originatorType, 
			eAuthenticationResult authResult):
			base(NetMessage.ID_MOBILE_AUTHENTICATION_RESP, originatorType)
		{
			_authResult = authResult;
		}

		public MobileAuthenticationResp(byte[] msg)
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
				if (ind > 0 && msg.Length - ind > 0)
				{
					// The byte is cast without a range check, so any value 0..255 becomes an
					// eAuthenticationResult.
					_authResult = (eAuthenticationResult)msg[ind];
					ind++;

					// A body of exactly one byte is a result with no description.
					if (msg.Length > ind)
					{
						int iLen = msg[ind];
						ind++;
						// A length past the end of the buffer makes GetString throw, which the
						// catch turns into -1.
						_errorDescription = Encoding.UTF8.GetString(msg, ind, iLen);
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
			// With an empty description no length byte is written at all, so a reader sees only
			// the result byte.
			// The description length is one byte; longer texts are cut to 255 bytes.
			byte[] str = ShortTextBytes(_errorDescription);
			// With no text the size is header + 1; with the text "bad" it is header + 1 + 1 + 3.
			byte[] msg = new byte[msgBase.Length + 1 + 
				(_errorDescription.Length > 0 ? str.Length + 1 : 0)];

			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			msg[ind] = (byte)_authResult;
			ind++;

			if (_errorDescription.Length > 0)
			{
				msg[ind] = (byte)str.Length;
				ind++;
				Util.CopyArray(str, 0, msg, ind, str.Length);
				ind += str.Length;
			}

			return msg;	
		}
		#endregion
		#region Public properties

		public string ErrorDescription
		{
			get { return _errorDescription; }
		}

		public eAuthenticationResult AuthResult
		{
			get { return _authResult; }
		}
		
		#endregion 
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileAuthenticationResp:{0}; result: {1}; descr: {2}", 
				base.ToString(), _authResult, _errorDescription);
		}

		#endregion 
	}
}
