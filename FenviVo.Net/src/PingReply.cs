/*
 * Builds and parses a ping reply message that carries a 64-bit timestamp and a 64-bit status word
 * packing six one-byte fields at bit offsets 0, 8, 16, 24, 32 and 40. The field constructor packs
 * the values into the status word, and the byte-array constructor fills both longs through
 * DeSerialize. Serialize appends the two longs after the base header. The property getters mask
 * and shift the status word to read the fields back.
 */
using System;
using System.Text;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
    public class PingReply : NetMessage
    {
        public PingReply(eOriginatorType originatorType, long timestamp,
            eUserAccountStatus userAccountStatus, bool authenticated,
            UserInfo.eServiceType serviceType, eVersionUpdateStatus versionUpdate,
            eTransport mediaTransport, UserInfo.eLevel acountLevel)
            : base((ushort)NetMessage.ID_PING_REPLY, originatorType)
        {
            // Each value must fit in 0..255, or its bits overlap the next field. For example,
            // account status 2 with authenticated true and all others 0 gives a status of 0x102.
            _timestamp = timestamp;
            _status = (long)userAccountStatus;
            _status |= ((authenticated ? 1 : 0) << 8);
            _status |= (long)serviceType << 16;
            _status |= (long)versionUpdate << 24;
            _status |= (long)mediaTransport << 32;
            _status |= (long)acountLevel << 40;
        }

        private long _timestamp = 0;
        private long _status = 0;
        private const long ACCOUNT_STATUS_MASK = ((long)0xff << 0);
        private const long AUTHENTICATED_MASK = ((long)0xff << 8);
        private const long SERVICE_TYPE_MASK = ((long)0xff << 16);
        private const long VERSION_UPDATE_MASK = ((long)0xff << 24);
        private const long MEDIA_TRANSPORT_MASK = ((long)0xff << 32);
        private const long ACCOUNT_LEVEL_MASK = ((long)0xff << 40);



        /// <summary>
        /// The DeSerialize result is discarded here, so a short or bad buffer is only detectable
        /// through _isValid.
        /// </summary>
        public PingReply(byte[] msg)
        {
            DeSerialize(msg);
        }

        protected override int DeSerialize(byte[] msg)
        {
            // A positive index marks the end of the base header, and the check below treats
            // anything else as failure. This method returns -1 when the header fails or fewer than
            // 16 bytes follow it.
            int index = base.DeSerialize(msg);

            // The 8-byte timestamp and 8-byte status are required.
            if ((index > 0) && ((msg.Length - index) >= 8 + 8))
            {
                // BitConverter uses machine byte order, the same order Serialize writes with
                // GetBytes.
                _timestamp = BitConverter.ToInt64(msg, index);
                index += 8;
                _status = BitConverter.ToInt64(msg, index);
                index += 8;
                _isValid = true;

                return index;
            }
            else
            {
                return -1;
            }
        }
        public override byte[] Serialize()
        {
            byte[] temp = base.Serialize();
            // The packet is the base header plus 8 bytes of timestamp and 8 bytes of status.
            byte[] packet = new byte[(temp.Length + 16)];
            int index = 0;
            byte[] cp = null;

            Util.CopyArray(temp, 0, packet, index, temp.Length);
            index += temp.Length;
            cp = BitConverter.GetBytes(_timestamp);
            Util.CopyArray(cp, 0, packet, index, cp.Length);
            index += cp.Length;
            cp = BitConverter.GetBytes(_status);
            Util.CopyArray(cp, 0, packet, index, cp.Length);
            index += cp.Length;

            return packet;
        }

        public long Timestamp
        {
            get { return _timestamp; }
        }
        public eUserAccountStatus UserAccountStatus
        {
            get { return (eUserAccountStatus)(_status & ACCOUNT_STATUS_MASK); }
        }
        public bool Authenticated
        {
            // Any non-zero byte at bits 8..15 reads as true.
            get { return ((_status & AUTHENTICATED_MASK) >> 8) > 0; }
        }
        public UserInfo.eServiceType ServiceType
        {
            get { return (UserInfo.eServiceType)((_status & SERVICE_TYPE_MASK) >> 16); }
        }
        public eVersionUpdateStatus VersionUpdate
        {
            get { return (eVersionUpdateStatus)((_status & VERSION_UPDATE_MASK) >> 24); }
        }
        public eTransport MediaTransport
        {
            // For example, a status of 0x0300000000 yields transport 3.
            get { return (eTransport)((_status & MEDIA_TRANSPORT_MASK) >> 32); }
        }
        public UserInfo.eLevel AccountLevel
        {
            get { return (UserInfo.eLevel)((_status & ACCOUNT_LEVEL_MASK) >> 40); }
        }


        public override string ToString()
        {
            return String.Format("PingReply: {0}, timestamp: {1}, account_status: {2}, auth: {3}, service: {4}, version_update: {5}, media={6}, level: {7}",
                base.ToString(), _timestamp, UserAccountStatus, Authenticated, ServiceType, VersionUpdate, MediaTransport, AccountLevel);
        }
    }
}
