/*
 * Builds and parses the request that switches a camera on or off for one grabber Guid. Serialize
 * writes the base header, then the endpoint, mode, capture flag, public flag and Guid in that
 * fixed order. DeSerialize reads the body back in the same order, starting at the offset returned
 * by base.DeSerialize. The body is always 25 bytes, so a serialized request is the header plus 25.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Camera activation request: IPv4 endpoint, mode, capture and public flags, then a 16-byte
	/// grabber Guid.
	/// </summary>
	public class MobileGrabberActivationReq : NetMessage
	{
		#region Constants

		/// <summary>
		/// 6 endpoint bytes + mode + capture + public + 16 Guid bytes = 25.
		/// </summary>
		private const int MIN_DATA_LENGTH = 25;

		#endregion 
		#region Private members

		private IPEndPoint _originatorIP = null;
		private eMode _mode = eMode.on;
		private bool _capture = false;
		private bool _public = false;
		private Guid _grabber = Guid.Empty;
		#endregion

		#region Constructors

		public MobileGrabberActivationReq(eOriginatorType originatorType, IPEndPoint originatorIP, Guid grabber): 
			base(NetMessage.ID_MOBILE_GRABBER_ACTIVATION_REQ, originatorType)
		{
			_originatorIP = originatorIP;
			_grabber = grabber;
			// This constructor always selects off (deactivate); the capture and public flags stay
			// false.
			_mode = eMode.off;
		}

		public MobileGrabberActivationReq(eOriginatorType originatorType, IPEndPoint originatorIP, Guid grabber, 
			bool capture, bool publik): 
			base(NetMessage.ID_MOBILE_GRABBER_ACTIVATION_REQ, originatorType)
		{
			_originatorIP = originatorIP;
			_grabber = grabber;
			// The flag-taking constructor always selects on (activate).
			_mode = eMode.on;
			_capture = capture;
			_public = publik;
		}

		public MobileGrabberActivationReq(byte[] msg)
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
				if (ind > 0 && (msg.Length - ind) >= MIN_DATA_LENGTH)
				{
					// The four address bytes are read little-endian, which matches
					// IPAddress(long), so the bytes written by Serialize round-trip; the port is
					// read as unsigned.
					long longIp = BitConverter.ToUInt32(msg, ind);
					ind += 4;
					_originatorIP = new IPEndPoint(new IPAddress(longIp), BitConverter.ToUInt16(msg, ind));
					ind += 2;

					// The mode byte is cast without a range check, so an unknown value passes
					// through as an undefined eMode.
					_mode = (eMode)msg[ind];
					ind++;

					// Any nonzero byte reads as true, while Serialize writes only 0 or 1.
					_capture = msg[ind] != 0;
					ind++;

					_public = msg[ind] != 0;
					ind++;

					// new Guid(byte[]) reads the same layout that ToByteArray writes, so the
					// grabber Guid round-trips.
					byte[] guid = new byte[16];
					Util.CopyArray(msg, ind, guid, 0, 16);
					_grabber = new Guid(guid);
					ind += 16;

					_isValid = true;

					return ind;
				}
			}
			catch (Exception e)
			{
				// On an exception the error is logged, this method returns -1, and it does not set
				// _isValid.
				Console.WriteLine("### " + e.Message);
			}
		
			return -1;
		}

		public override byte[] Serialize()
		{
			byte[] msgBase = base.Serialize();
			// The body size is 6 + 1 + 1 + 1 + 16 = 25, equal to MIN_DATA_LENGTH, so the reader's
			// length check passes on this output.
			byte[] msg = new byte[msgBase.Length + 6 + 1 + 1 + 1 + 16];

			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			// Exactly 4 address bytes are copied, so the endpoint must be IPv4. The port is cast
			// to short, which keeps its bits so ToUInt16 restores values above 32767.
			Util.CopyArray(_originatorIP.Address.GetAddressBytes(), 0, msg, ind, 4);
			ind += 4;
			Util.CopyArray(BitConverter.GetBytes((short)_originatorIP.Port), 0, msg, ind, 2);
			ind += 2;

			msg[ind] = (byte)_mode;
			ind++;

			msg[ind] = _capture ? (byte)1 : (byte)0;
			ind++;

			msg[ind] = _public ? (byte)1 : (byte)0;
			ind++;

			// Guid.ToByteArray gives 16 bytes in .NET's own Guid byte order.
			Util.CopyArray(_grabber.ToByteArray(), 0, msg, ind, 16);
			ind += 16;

			return msg;	
		}

		#endregion
		#region Public properties

		public IPEndPoint OriginatorIP
		{
			get { return _originatorIP; }
		}

		public bool Capture
		{
			get { return _capture; }
		}

		public bool Public
		{
			get { return _public; }
		}

		public eMode Mode
		{
			get { return _mode; }
		}

		public Guid Grabber
		{
			get { return _grabber; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			// The text form shows the Guid upper-cased and the mode, but not the capture or public
			// flags.
			return string.Format("MobileGrabberActivationReq:{0}; guid: {1}, mode: {2}", base.ToString(), _grabber.ToString().ToUpper(),
			_mode); 
		}

		#endregion 
	}
}
