using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for Ping.
    /// </summary>
    public class Ping : NetMessage
    {
        /// <summary>
        /// Only the low 16 bits of the status carry the version; higher bits are ignored when it is
        /// read back.
        /// </summary>
        private const long VERSION_MASK = 0xFFFF;

        private long _timestamp = 0;	// time when message was send
        private long _status = 0;		// bit 15..8 - version major, bit 7..0 - version minor
        private string _login = "";

        /// <summary>
        /// Initialize message to send
        /// </summary>
        public Ping(eOriginatorType originatorType, string login, Version version) : base(NetMessage.ID_PING, originatorType)
        {
            _timestamp = DateTime.Now.Ticks;
            _login = login;
            // Major goes in bits 15..8 and minor in bits 7..0, for example 2.1 gives 0x0201 = 513;
            // values above 255 spill into the other field.
            _status = ((version.Major << 8) | version.Minor);
        }
        /// <summary>
        /// Initialize message received
        /// </summary>
        public Ping(byte[] msg)
        {
            DeSerialize(msg);
        }

        /// <summary>
        /// Validate and deserialize incoming message
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>index after just deserialized data or less than 0 if data deserialized is not valid</returns>
        protected override int DeSerialize(byte[] msg)
        {
            int index = base.DeSerialize(msg);
            // The 8-byte timestamp and 8-byte status are required; the login may be empty.
            if ((index > 0) && ((msg.Length - index) >= 8 + 8))
            {
                _timestamp = BitConverter.ToInt64(msg, index);
                index += 8;
                _status = BitConverter.ToInt64(msg, index);
                index += 8;
                // The login has no length prefix and takes every byte left in the message, so it
                // must always be the last field.
                _login = Encoding.UTF8.GetString(msg, index, msg.Length - index);
                index += msg.Length - index;
                _isValid = true;
                return index;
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
            // The login is written without a length prefix, as the reader takes the rest of the
            // message.
            byte[] res = new byte[src.Length + 8 + 8 + Encoding.UTF8.GetByteCount(_login)];
            byte[] buff = null;
            int index = 0;
            Util.CopyArray(src, 0, res, index, src.Length);
            index += src.Length;
            // timestamp
            buff = BitConverter.GetBytes(_timestamp);
            Util.CopyArray(buff, 0, res, index, buff.Length);
            index += buff.Length;
            // status
            buff = BitConverter.GetBytes(_status);
            Util.CopyArray(buff, 0, res, index, buff.Length);
            index += buff.Length;
            // login
            buff = Encoding.UTF8.GetBytes(_login);
            Util.CopyArray(buff, 0, res, index, buff.Length);
            index += buff.Length;

            return res;
        }

        public long Timestamp
        {
            get
            {
                return _timestamp;
            }
        }
        public Version Version
        {
            get
            {
                ushort w = (ushort)(_status & VERSION_MASK);
                // For a status of 0x0201 this gives 2.1.
                return new Version(w >> 8, w & 0xFF);
            }
        }
        public string Login
        {
            get
            {
                return _login;
            }
        }

        public override string ToString()
        {
            return string.Format("Ping:{0};timestamp={1};version={2};login={3}", base.ToString(), _timestamp, Version, _login);
        }
    }
}
