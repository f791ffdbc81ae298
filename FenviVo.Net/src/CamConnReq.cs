/*
 * Carries a camera connection request as the 3-byte NetMessage header followed by a fixed binary
 * body: a 4-byte packet length, the 16-byte camera GUID, then a one-byte length prefix and the
 * owner's UTF-8 text. Serialize and DeSerialize walk these fields in the same order with a running
 * offset, so a change to one must be mirrored in the other.
 */
using System;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// Mediator -> Cam
    /// This message is a cam connection request.
    /// Permission to connect to the cam  will be filtered out by CamId (GUID) and Mobile UserId.
    /// </summary>
    public class CamConnReq : NetMessage
    {
        /// <summary>
        /// Body size with an empty owner: 4 bytes for the packet length, 16 for the GUID and 1 for
        /// the owner length byte, 21 in all.
        /// </summary>
        private const int MIN_DATA_LENGTH = 4 + 16 + 1;

        private int _packetLength = 0;
        private Guid _guid = Guid.Empty;
        private string _owner = "";

        public CamConnReq(eOriginatorType originatorType, int packetLength, Guid guid, string owner) :
            base(NetMessage.ID_CAM_CONNECTION_REQUEST, originatorType)
        {
            _packetLength = packetLength;
            _guid = guid;
            _owner = owner;
        }

        public CamConnReq(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            int offset = base.DeSerialize(msg);

            try
            {
                if (offset > 0 && msg.Length - offset >= MIN_DATA_LENGTH)
                {
                    // BitConverter reads in the host's byte order, which matches how Serialize
                    // wrote the value with BitConverter.GetBytes.
                    _packetLength = BitConverter.ToInt32(msg, offset);
                    offset += sizeof(Int32);

                    byte[] guid = new byte[16];
                    Util.CopyArray(msg, offset, guid, 0, 16);
                    _guid = new Guid(guid);
                    offset += 16;

                    // A length byte of zero leaves _owner at its empty default.
                    int len = msg[offset]; offset++;
                    if (len > 0)
                    {
                        // If the length byte claims more bytes than remain, GetString throws, and
                        // the catch returns -1 with _isValid still false.
                        _owner = Encoding.UTF8.GetString(msg, offset, len);
                        offset += len;
                    }

                    _isValid = true;
                    // Example: owner "cam1" gives a 28-byte message. The header is at 0-2, the
                    // packet length at 3-6, the GUID at 7-22, the length byte at 23 and the text
                    // at 24-27, so 28 is returned.
                    return offset;
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("### " + ex.Message);
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] baseData = base.Serialize();

            // Sized as header plus 21 plus the owner's UTF-8 byte count, so the writes below fill
            // the buffer exactly.
            byte[] raw = new byte[baseData.Length + MIN_DATA_LENGTH + Encoding.UTF8.GetByteCount(_owner)];

            int count = 0;
            Util.CopyArray(baseData, 0, raw, count, baseData.Length);
            count += baseData.Length;

            Util.CopyArray(BitConverter.GetBytes(_packetLength), 0, raw, count, sizeof(Int32));
            count += sizeof(Int32);

            Util.CopyArray(_guid.ToByteArray(), 0, raw, count, 16);
            count += 16;

            raw[count] = (byte) Encoding.UTF8.GetByteCount(_owner);
            count++;
            if(Encoding.UTF8.GetByteCount(_owner) > 0)
            {
                Util.CopyArray(Encoding.UTF8.GetBytes(_owner), 0, raw, count, Encoding.UTF8.GetByteCount(_owner));
                count += Encoding.UTF8.GetByteCount(_owner);
            }

            return raw;
        }

        public int PacketLength
        {
            get { return _packetLength; }
        }

        public string Owner
        {
            get { return _owner; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public override string ToString()
        {
            return string.Format("CamConnReq: {0}; owner: {1}, packet length: {2}, guid: {3}",
                                  base.ToString(), _owner, _packetLength, _guid.ToString().ToUpper());
        }
    }
}
