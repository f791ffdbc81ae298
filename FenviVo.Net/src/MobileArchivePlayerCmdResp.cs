/*
 * Answers a player command with the item name, the command echoed back and an error text. The body
 * after the header is a one-byte name length, the UTF-8 name, one command byte, a one-byte
 * description length and the description bytes. DeSerialize checks each length against the bytes
 * left before reading, so a short buffer yields -1 rather than an exception.
 */
using System.Net.Sockets;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;


namespace FenviVo.Net
{
	public class MobileArchivePlayerCmdResp : NetMessage
	{
		#region Constants

		/// <summary>
		/// Smallest body: an empty name and description still need the name length, command and
		/// description length bytes.
		/// </summary>
		private const int MIN_DATA_LENGTH = 3;

		#endregion 
		#region Private members

		private string _name = "";
		private ePlayerCommand _command = ePlayerCommand.stop;
		private string _errorDescription = "";

		#endregion
		#region Constructors

		public MobileArchivePlayerCmdResp(eOriginatorType originatorType, string name, 
			ePlayerCommand command, string errorDescription):
			base(NetMessage.ID_MOBILE_ARCHIVE_PLAYER_CMD_RESP, originatorType)
		{
			_name = name;
			_command = command;
			_errorDescription = errorDescription;
		}

		public MobileArchivePlayerCmdResp(byte[] msg)
		{
			DeSerialize(msg);
		}
		#endregion 
		#region Public methods

		protected override int DeSerialize(byte[] msg)
		{
			int ind = base.DeSerialize(msg);

			if (ind > 0 && (msg.Length - ind) >= MIN_DATA_LENGTH)
			{
				byte nameLen = msg[ind];
				ind++;

				// The extra 2 covers the command byte and the description length byte that follow
				// the name. For the body 3,'a','b','c',cmd,0, five bytes are left after the first
				// one, exactly 3 + 2.
				if (msg.Length - ind < nameLen + 2)
					return -1;

				_name = Encoding.UTF8.GetString(msg, ind, nameLen);
				ind += nameLen;

				_command = (ePlayerCommand)msg[ind];
				ind++;

				byte descLen = msg[ind];
				ind++;

				// A description length of 0 passes and leaves _errorDescription empty.
				if (msg.Length - ind < descLen)
					return -1;

				_errorDescription = Encoding.UTF8.GetString(msg, ind, descLen);
				ind += descLen;

				_isValid = true;

				return ind;
			}
		
			return -1;
		}

		public override byte[] Serialize()
		{
			byte[] msgBase = base.Serialize();
			// Both strings carry one-byte length prefixes, so each is limited to 255 UTF-8 bytes;
			// the error text is cut to that.
			byte[] descr = ShortTextBytes(_errorDescription);
			byte[] msg = new byte[msgBase.Length +  1 + Encoding.UTF8.GetByteCount(_name) + 1 + 1 + 
				descr.Length];
			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			// The length byte is the UTF-8 byte count, not the character count, which is what
			// GetString on the reading side expects.
			msg[ind] = (byte)Encoding.UTF8.GetByteCount(_name);
			ind++;
			Util.CopyArray(Encoding.UTF8.GetBytes(_name), 0, msg, ind, Encoding.UTF8.GetByteCount(_name));
			ind += Encoding.UTF8.GetByteCount(_name);

			msg[ind] = (byte)_command;
			ind++;

			msg[ind] = (byte)descr.Length;
			ind++;
			Util.CopyArray(descr, 0, msg, ind, 
				descr.Length);
			ind += descr.Length;

			return msg;
		}
		#endregion
		#region Public properties

		public string Name
		{
			get { return _name; }
		}
		
		public ePlayerCommand Command
		{
			get { return _command; }
		}

		public string ErrorDescription
		{
			get { return _errorDescription; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileArchivePlayerCmdResp: {0}, name: {1}, command: {2}, error: {3}", 
				base.ToString(), _name, _command, _errorDescription);
		}

		#endregion 
	}
}
