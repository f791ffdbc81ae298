/*
 * Builds and parses the reply to an activation request, carrying the grabber Guid, its resulting
 * state and an error text. Serialize writes the header, then the 16 Guid bytes, the state byte, a
 * length byte and the UTF-8 text. DeSerialize reads the body in the same order and returns the
 * offset just past the text.
 */
using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Activation reply: 16-byte grabber Guid, state byte, length-prefixed error text.
	/// </summary>
	public class MobileGrabberActivationResp: NetMessage
	{
		#region Constants

		/// <summary>
		/// 16 Guid bytes + state byte + description length byte, with an empty description.
		/// </summary>
		private const int MIN_DATA_LENGTH = 18;

		#endregion 
		#region Private members

		private Guid _grabber = Guid.Empty;
		private eGrabberState _state = eGrabberState.error;
		private string _errorDescription = "";

		#endregion

		#region Constructors

		public MobileGrabberActivationResp(eOriginatorType originatorType, Guid grabber, 
			eGrabberState state, string errorDescription): 
			base(NetMessage.ID_MOBILE_GRABBER_ACTIVATION_RESP, originatorType)
		{
			_grabber = grabber;
			_state = state;
			_errorDescription = errorDescription;
		}

		/// <summary>
		/// Leaves the description empty, so Serialize writes a zero length byte and no text, for an
		/// 18-byte body.
		/// </summary>
		public MobileGrabberActivationResp(eOriginatorType originatorType, Guid grabber, 
			eGrabberState state):
			base(NetMessage.ID_MOBILE_GRABBER_ACTIVATION_RESP, originatorType)
		{
			_grabber = grabber;
			_state = state;
		}

		public MobileGrabberActivationResp(byte[] msg)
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
				// The check covers only the Guid, state and length bytes. A length byte larger
				// than the bytes that remain makes GetString throw, so the catch returns -1; for
				// example, exactly 18 body bytes with a length of 5 fails this way.
				if (ind > 0 && (msg.Length - ind) >= MIN_DATA_LENGTH)
				{
					byte[] guid = new byte[16];
					Util.CopyArray(msg, ind, guid, 0, 16);
					_grabber = new Guid(guid);
					ind += 16;

					// The state byte is cast without a range check.
					_state = (eGrabberState)msg[ind];
					ind++;

					int iLen = msg[ind];
					ind++;
					_errorDescription = Encoding.UTF8.GetString(msg, ind, iLen);
					ind += iLen;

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
			// The description's length prefix is one byte, so it is cut to 255 UTF-8 bytes.
			byte[] descr = ShortTextBytes(_errorDescription);
			// The body is 16 + 1 + 1 + the text bytes; for example, "abc" gives 21 bytes.
			byte[] msg = new byte[msgBase.Length + 16 + 1 + 1 + descr.Length];

			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			Util.CopyArray(_grabber.ToByteArray(), 0, msg, ind, 16);

			ind += 16;

			msg[ind] = (byte)_state;
			ind++;

			// ShortTextBytes keeps descr at 255 bytes or fewer, so this byte cast cannot wrap.
			msg[ind] = (byte)descr.Length;
			ind++;

			Util.CopyArray(descr, 0, msg, ind, 
				descr.Length);

			ind += descr.Length;

			return msg;	
		}

		#endregion 
		#region Public properties

		public string ErrorDescription
		{
			get { return _errorDescription; }
		}

		public eGrabberState State
		{
			get { return _state; }
		}

		public Guid Grabber
		{
			get { return _grabber; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			// The state is shown through SystemDefinitions.GrabberStateToString instead of the
			// enum name.
			return string.Format(
				"MobileGrabberActivationResp:{0};grabber={1};state={2};error={3}", 
				base.ToString(), _grabber, 
				SystemDefinitions.GrabberStateToString(_state),
			    _errorDescription
				);
		}

		#endregion 
	}
}
