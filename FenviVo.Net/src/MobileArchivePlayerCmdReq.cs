/*
 * Encodes a player command for a named archive item, sent together with the originator's IPv4
 * endpoint and a 64-bit position. After the NetMessage header the body is four address bytes, a
 * two-byte port, a one-byte name length, the UTF-8 name, one command byte and eight position
 * bytes. Serialize writes that layout, and DeSerialize reads it back in the same order, catching
 * any read past the end and returning -1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;


namespace FenviVo.Net
{
	public class MobileArchivePlayerCmdReq : NetMessage
	{
		#region Constants

		/// <summary>
		/// Body size with an empty name: 4 + 2 + 1 + 1 + 8 = 16 bytes.
		/// </summary>
		private const int MIN_DATA_LENGTH = 16;

		#endregion 
		#region Private members

		private IPEndPoint _originatorIP = null;
		private string _name = "";
		private ePlayerCommand _command = ePlayerCommand.stop;
		private long _position = 0;

		#endregion
		#region Constructors

		public MobileArchivePlayerCmdReq(eOriginatorType originatorType, IPEndPoint originatorIP, string name, 
			ePlayerCommand command, long position):
			base(NetMessage.ID_MOBILE_ARCHIVE_PLAYER_CMD_REQ, originatorType)
		{
			_originatorIP = originatorIP;
			_name = name;
			_command = command;
			_position = position;
		}

		public MobileArchivePlayerCmdReq(byte[] msg)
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
					// ToUInt32 reads the four address bytes in the order GetAddressBytes wrote
					// them, and IPAddress(long) takes that value as it lies in memory, so on a
					// little-endian host bytes 127,0,0,1 give back 127.0.0.1.
					long longIp = BitConverter.ToUInt32(msg, ind);
					ind += 4;
					_originatorIP = new IPEndPoint(new IPAddress(longIp), BitConverter.ToUInt16(msg, ind));
					ind += 2;

					byte nameLen = msg[ind];
					ind++;

					// A name length that points past the buffer makes GetString throw; the catch
					// below then turns it into -1.
					_name = Encoding.UTF8.GetString(msg, ind, nameLen);
					ind += nameLen;

					_command = (ePlayerCommand)msg[ind];
					ind++;

					_position = BitConverter.ToInt64(msg, ind);
					ind += 8;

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
			// Size is header + 6 endpoint bytes + 1 length byte + name bytes + 1 command byte + 8
			// position bytes, so the name "cam1" gives header + 20.
			byte[] msg = new byte[msgBase.Length + 6 + 1 + Encoding.UTF8.GetByteCount(_name) + 1 + 8];
			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			// Exactly four address bytes are copied, so _originatorIP must be an IPv4 endpoint.
			Util.CopyArray(_originatorIP.Address.GetAddressBytes(), 0, msg, ind, 4);
			ind += 4;
			// The port is cast to short only for its two bytes: 50000 becomes -15536, stored as
			// 0x50 0xC3 on a little-endian host, and ToUInt16 on read gives 50000 again.
			Util.CopyArray(BitConverter.GetBytes((short)_originatorIP.Port), 0, msg, ind, 2);
			ind += 2;

			msg[ind] = (byte)Encoding.UTF8.GetByteCount(_name);
			ind++;
			Util.CopyArray(Encoding.UTF8.GetBytes(_name), 0, msg, ind, Encoding.UTF8.GetByteCount(_name));
			ind += Encoding.UTF8.GetByteCount(_name);

			msg[ind] = (byte)_command;
			ind++;

			Util.CopyArray(BitConverter.GetBytes(_position), 0, msg, ind, 8);
			ind += 8;

			return msg;
		}
		#endregion
		#region Public properties

		public IPEndPoint OriginatorIP
		{
			get { return _originatorIP; }
		}

		public string Name
		{
			get { return _name; }
		}
		
		public ePlayerCommand Command
		{
			get { return _command; }
		}

		public long Position
		{
			get { return _position; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileArchivePlayerCmdReq: {0}, name: {1}, command: {2}, pos: {3}", 
				base.ToString(), _name, _command, _position);
		}

		#endregion 
	}
}
