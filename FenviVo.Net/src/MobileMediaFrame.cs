/*
 * Carries one fragment of a media frame: a timestamp, a fragment number and count, a format byte
 * and a payload whose size is given by a 2-byte length. Serialize appends these fields after the
 * header from base.Serialize, and the received constructor reads them back in the same order. The
 * payload size is taken from the length field in the message, not from how many bytes remain. Both
 * methods lock the instance while they touch the fields.
 */
using System;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileMediaFrame.
	/// </summary>
	public class MobileMediaFrame : NetMessage
	{
		/// <summary>
		/// Fixed part of the body: the 8-byte timestamp, the serial, total and format bytes, and
		/// the 2-byte payload length, 8 + 1 + 1 + 1 + 2 = 13.
		/// </summary>
		private const int MIN_DATA_LENGTH = 13;

		private long	_timestamp = 0;			// media timestamp
		private byte	_serial = 0;			// fragment number (0...total)
		private byte	_total = 0;				// total number of fragments
		private eFrameFormat	_format = eFrameFormat.bmp;		// frame format
		private byte[] _data = new byte[0];		// media data

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileMediaFrame(eOriginatorType originatorType, long timestamp, byte serial, byte total, eFrameFormat format, byte[] data, int offset, int length) 
			: base(NetMessage.ID_MOBILE_MEDIA_FRAME, originatorType)
		{
			_timestamp = timestamp;
			_serial = serial;
			_total = total;
			_format = format;
			// The frame keeps its own array of exactly length bytes, taken from data starting at
			// offset.
			_data = new byte[length];
			Util.CopyArray(data, offset, _data, 0, _data.Length);
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileMediaFrame(byte[] msg)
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
                // Only the 13 fixed bytes are checked here. The payload length read below decides
                // how many more bytes are copied, and the returned index tells the caller where
                // the payload ends.
                if((index > 0) && ((msg.Length - index) >= MIN_DATA_LENGTH))
                {
                    lock(this)
                    {
                        _timestamp = BitConverter.ToInt64(msg, index);
                        index += 8;
                        _serial = msg[index];
                        index += 1;
                        _total = msg[index];
                        index += 1;
                        _format =(eFrameFormat) msg[index];
                        index += 1;
                        // The length is read unsigned, as Serialize writes it.
                        int dataLen = BitConverter.ToUInt16(msg, index);
                        index += 2;
                        _data = new byte[dataLen];
                        Util.CopyArray(msg, index, _data, 0, dataLen);
                        index += dataLen;
                        _isValid = true;
                    }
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
            lock(this)
            {
                // For a 1000-byte payload after a 10-byte header, this allocates 10 + 13 + 1000 =
                // 1023 bytes.
                byte[] res = new byte[src.Length + MIN_DATA_LENGTH + _data.Length];
                int index = 0;
                Util.CopyArray(src, 0, res, index, src.Length);
                index += src.Length;
                Util.CopyArray(BitConverter.GetBytes(_timestamp), 0, res, index, 8);
                index += 8;
                res[index] =  _serial;
                index += 1;
                res[index] =  _total;
                index += 1;
                res[index] =  (byte)_format;
                index += 1;
                Util.CopyArray(BitConverter.GetBytes((ushort)_data.Length), 0, res, index, 2);
                index += 2;
                Util.CopyArray(_data, 0, res, index, _data.Length);
                index += _data.Length;
				return res;
			}
		}

		public long Timestamp
		{
			get
			{
				return _timestamp;
			}
		}
		public byte Serial
		{
			get
			{
				return _serial;
			}
		}
		public byte Total
		{
			get
			{
				return _total;
			}
		}
		public eFrameFormat Format
		{
			get
			{
				return _format;
			}
		}
        /// <summary>
        /// Returns the frame's own array, not a copy, so changes made through it alter what
        /// Serialize sends.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return _data;
            }
        }

		public override string ToString()
		{
			return string.Format("MobileMediaFrame:{0}; format: {1}, data: {2} B ({3}/{4})", base.ToString(), _format, _data.Length, _serial, _total);
		}
	}
}
