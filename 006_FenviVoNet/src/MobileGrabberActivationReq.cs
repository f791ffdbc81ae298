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
		private eMode _mode = eMode.WATCHING;
		private bool _capture = false;
		private bool _public = false;
		private Guid _grabber = Guid.Empty;
		#endregion

		#region Constructors

		public MobileGrabberActivationReq(eOriginatorType originatorType, IPEndPoint originatorIP, Guid grabber): 
			base(NetOperations.MobileGrabberActivationReq, originatorType)
		{
			_originatorIP = originatorIP;
			_grabber = grabber;
			// This constructor always selects broadcast mode; the capture and public flags stay
			// false.
			_mode = eMode.BROADCAST;
		}

		public MobileGrabberActivationReq(eOriginatorType originatorType, IPEndPoint originatorIP, Guid grabber, 
			bool capture, bool publik): 
			base(NetOperations.MobileGrabberActivationReq, originatorType)
		{
			_originatorIP = originatorIP;
			_grabber = grabber;
			// The flag-taking constructor always selects watching mode.
			_mode = eMode.WATCHING;
			_capture = capture;
			_public = publik;
		}

		public MobileGrabberActivationReq(byte[] msg)
		{
			DeSerialize(msg);
		}
		#endregion 
		#region Public methods

		public override byte[] Serialize()
		{
			byte[] msgBase = base.Serialize();
			byte[] msg = new byte[msgBase.Length + 6 + 1 + 1 + 1 + 16];

			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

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
			return string.Format("MobileGrabberActivationReq:{0}; guid: {1}, mode: {2}", base.ToString(), _grabber.ToString().ToUpper(),
			_mode); 
		}

		#endregion 
	}
}
