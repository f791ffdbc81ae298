/*
 * Defines the 3-byte header that every protocol message here starts with (a 2-byte message ID,
 * then a 1-byte originator type) and the table of ID constants. Subclasses build outgoing messages
 * through the constructor taking an ID, which sets IsValid at once, and call base.Serialize before
 * appending their body. Incoming messages use the parameterless constructor, which leaves IsValid
 * false, and a DeSerialize override that calls the base version first and treats its returned
 * offset, 3, as the body start. ExtractID and ExtractClientType read the header of raw bytes
 * without building an object.
 */
using System;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// Base class of all protocol messages.
    /// Header: 2 bytes message ID, 1 byte originator type.
    /// </summary>
    public abstract class NetMessage
    {
        /// <summary>
        /// Header field sizes. Their sum, 3, is both the minimum accepted message length and the
        /// offset at which every subclass body starts.
        /// </summary>
        protected const int LENGTH_ID = 2;
        protected const int LENGTH_CLIENT_TYPE = 1;

        /// <summary>
        /// IDs go out as ushort, so values above 255, such as the camera messages at 300-304, need
        /// both ID bytes.
        /// </summary>
        public const ushort ID_PING = 1;
        public const ushort ID_PING_REPLY = 2;
        public const ushort ID_TUNNEL_TRANSPORTER = 3;
        public const ushort ID_GRABBER_STATUS_REQ = 4;
        public const ushort ID_GRABBER_STATUS_RESP = 5;
        public const ushort ID_CLIENT_LIST_REQ = 6;
        public const ushort ID_CLIENT_LIST_RESP = 7;
        public const ushort ID_GRABBER_ACTIVATION_REQ = 8;
        public const ushort ID_GRABBER_ACTIVATION_RESP = 9;
        public const ushort ID_REGISTRATION_REQ = 10;
        public const ushort ID_REGISTRATION_RESP = 11;
        public const ushort ID_AUTHENTICATION_REQ = 12;
        public const ushort ID_AUTHENTICATION_RESP = 13;
        public const ushort ID_USER_GRABBER_LIST_REQ = 14;
        public const ushort ID_USER_GRABBER_LIST_RESP = 15;
        public const ushort ID_EXTERNAL_IP_REQ = 16;
        public const ushort ID_EXTERNAL_IP_RESP = 17;
        public const ushort ID_ERROR_RESP = 18;
        public const ushort ID_GRABBER_ACTIVATION_REPORT = 19;
        public const ushort ID_USER_LIST_REQ = 20;
        public const ushort ID_USER_LIST_RESP = 21;
        public const ushort ID_REGISTER_DIAGNOSTICS_LISTENER_REQ = 22;
        public const ushort ID_UNREGISTER_DIAGNOSTICS_LISTENER_REQ = 23;
        public const ushort ID_DIAGNOSTICS_REPORT = 24;
        public const ushort ID_UPLOAD_DOWNLOAD_RATE_REPORT = 25;
        public const ushort ID_IN_QUEUE_SIZE_REPORT = 26;
        public const ushort ID_OUT_QUEUE_SIZE_REPORT = 27;
        public const ushort ID_CLIENT_HANDLER_COUNT_REPORT = 28;
        public const ushort ID_CLIENT_PROPERTY_CHANGED = 29;
        public const ushort ID_CLIENT_ADDED = 30;
        public const ushort ID_CLIENT_REMOVED = 31;
        public const ushort ID_CLIENT_LIST_CLEARED = 32;
        public const ushort ID_USER_PROPERTY_CHANGED = 33;
        public const ushort ID_USER_ADDED = 34;
        public const ushort ID_USER_REMOVED = 35;
        public const ushort ID_USER_LIST_CLEARED = 36;
        public const ushort ID_DELETE_USERS_REQ = 37;
        public const ushort ID_UPDATE_USERS_REQ = 38;
        public const ushort ID_USER_STATISTICS_REQ = 39;
        public const ushort ID_USER_STATISTICS_RESP = 40;
        public const ushort ID_GET_PRESENCE_SERVER_SETTINGS_REQ = 41;
        public const ushort ID_GET_PRESENCE_SERVER_SETTINGS_RESP = 42;
        public const ushort ID_SET_PRESENCE_SERVER_SETTINGS_REQ = 43;
        public const ushort ID_LOCAL_STATION_PARAMETERS_REPORT = 44;
        public const ushort ID_LOCAL_STATION_PARAMETERS_REPORT_ACK = 45;
        public const ushort ID_LOCAL_STATION_PARAMETERS_REQ = 46;
        public const ushort ID_LOCAL_STATION_PARAMETERS_RESP = 47;
        public const ushort ID_USER_COUNT_REPORT = 48;
        public const ushort ID_USER_INFO_REQ = 49;
        public const ushort ID_USER_INFO_RESP = 50;
        public const ushort ID_USER_GUEST_LIST_REQ = 51;
        public const ushort ID_USER_GUEST_LIST_RESP = 52;
        public const ushort ID_SEND_NOTIFICATION_REQ = 53;
        public const ushort ID_SEND_NOTIFICATION_RESP = 54;
        public const ushort ID_PURGE_CLIENTS_REQ = 55;
        public const ushort ID_PURGE_USERS_REQ = 56;
        public const ushort ID_START_TRANSACTION_REQ = 57;
        public const ushort ID_START_TRANSACTION_RESP = 58;
        public const ushort ID_COMMIT_TRANSACTION_REQ = 59;
        public const ushort ID_COMMIT_TRANSACTION_RESP = 60;
        public const ushort ID_UPDATE_USERS_RESP = 61;
        public const ushort ID_DELETE_USERS_RESP = 62;
        public const ushort ID_GRABBER_ACTIVATION_ALLOWED_REQ = 63;
        public const ushort ID_GRABBER_ACTIVATION_ALLOWED_RESP = 64;
        public const ushort ID_SYSTEM_INFO_REQ = 65;
        public const ushort ID_SYSTEM_INFO_RESP = 66;
        public const ushort ID_LOCAL_STATION_PARAMETERS_REQ_2 = 67;
        public const ushort ID_LOCAL_STATION_PARAMETERS_RESP_2 = 68;
        public const ushort ID_UPDATE_USER_INFO_REQ = 69;
        public const ushort ID_UPDATE_USER_INFO_RESP = 70;
        public const ushort ID_PUBLIC_ACTIVE_CAM_LIST_REQ = 71;
        public const ushort ID_PUBLIC_ACTIVE_CAM_LIST_RESP = 72;
        public const ushort ID_PUBLISH_CAM_REQ = 73;
        public const ushort ID_PUBLISH_CAM_RESP = 74;
        public const ushort ID_CLIENT_IP_REPORT = 75;
        public const ushort ID_END_OF_SESSION_REPORT = 76;
        public const ushort ID_SET_GRABBER_PARAM_REQ = 77;
        /// <summary>
        /// This group starts at 212 and the camera group at 300, leaving gaps in the numbering. No
        /// constant is 0, the value ExtractID returns for a short buffer.
        /// </summary>
        public const ushort ID_MOBILE_AUTHENTICATION_REQ = 212;
        public const ushort ID_MOBILE_AUTHENTICATION_RESP = 213;
        public const ushort ID_MOBILE_GRABBER_STATUS_CHANGED_NOTIF = 214;
        public const ushort ID_MOBILE_GRABBER_ACTIVATION_REQ = 215;
        public const ushort ID_MOBILE_GRABBER_ACTIVATION_RESP = 216;
        public const ushort ID_MOBILE_EXTERNAL_IP_REQ = 217;
        public const ushort ID_MOBILE_EXTERNAL_IP_RESP = 218;
        public const ushort ID_MOBILE_MEDIA_FRAME = 219;
        public const ushort ID_MOBILE_SET_MEDIA_STREAM_QUALITY_REQ = 220;
        public const ushort ID_MOBILE_SET_MEDIA_STREAM_QUALITY_RESP = 221;
        public const ushort ID_MOBILE_GRABBER_STATUS_REQ = 222;
        public const ushort ID_MOBILE_GRABBER_STATUS_RESP = 223;
        public const ushort ID_MOBILE_MEDIA_FRAME_ACK = 224;
        public const ushort ID_MOBILE_END_OF_VIDEO_SESSION = 225;
        public const ushort ID_MOBILE_PLATFORM_REPORT = 226;
        public const ushort ID_MOBILE_REGISTRATION_REQ = 227;
        public const ushort ID_MOBILE_REGISTRATION_RESP = 228;
        public const ushort ID_MOBILE_CLIENT_IP_REPORT = 229;
        public const ushort ID_MOBILE_SET_GRABBER_PARAM_REQ = 230;
        public const ushort ID_MOBILE_SET_GRABBER_PARAM_RESP = 231;
        public const ushort ID_MOBILE_CAPTURED_FILES_INFO_REQ = 232;
        public const ushort ID_MOBILE_CAPTURED_FILES_INFO_RESP = 233;
        public const ushort ID_MOBILE_ARCHIVE_PLAYER_CMD_REQ = 234;
        public const ushort ID_MOBILE_ARCHIVE_PLAYER_CMD_RESP = 235;
        public const ushort ID_CAM_ID_REPORT = 300;
        public const ushort ID_CAM_CONNECTION_REQUEST = 301;
        public const ushort ID_CAM_CONNECTION_RESPONSE = 302;
        public const ushort ID_PAUSE_BROADCAST = 303;
        public const ushort ID_RESUME_BROADCAST = 304;

        /// <summary>
        /// Set true by the ID-taking constructor. For messages parsed from bytes, only a subclass
        /// DeSerialize sets it, once its body parses.
        /// </summary>
        protected bool _isValid = false;
        protected ushort _id = 0;
        protected eOriginatorType _originatorType = eOriginatorType.undefined;

        /// <summary>
        /// Outgoing messages are valid from construction, since their fields come from the caller
        /// rather than from parsing.
        /// </summary>
        public NetMessage(ushort id, eOriginatorType originatorType)
        {
            _originatorType = originatorType;
            _id = id;
            _isValid = true;
        }

        /// <summary>
        /// Used by the subclasses' byte[] constructors; fields keep their defaults until
        /// DeSerialize fills them.
        /// </summary>
        public NetMessage()
        {
        }

        public eOriginatorType OriginatorType
        {
            get { return _originatorType; }
        }

        public ushort ID
        {
            get { return _id; }
        }

        public bool IsValid
        {
            get { return _isValid; }
        }

        /// <summary>
        /// Returns the offset just past the header (3), or -1 for a null or shorter buffer. In the
        /// -1 case, _id and _originatorType keep their previous values.
        /// </summary>
        protected virtual int DeSerialize(byte[] msg)
        {
            if (msg != null && msg.Length >= LENGTH_ID + LENGTH_CLIENT_TYPE)
            {
                int offset = 0;
                // BitConverter reads in the host's byte order, the same order Serialize writes
                // with GetBytes. On a little-endian host, ID 300 (0x012C) is stored as 0x2C then
                // 0x01.
                _id = BitConverter.ToUInt16(msg, offset);
                offset += LENGTH_ID;

                // The cast keeps any byte value, including values with no named eOriginatorType
                // member.
                _originatorType = (eOriginatorType) msg[offset];
                offset += LENGTH_CLIENT_TYPE;

                return offset;
            }

            return -1;
        }

        public virtual byte[] Serialize()
        {
            // Always exactly 3 bytes; subclasses copy this array to the front of their own larger
            // buffer.
            byte[] raw = new byte[LENGTH_ID + LENGTH_CLIENT_TYPE];
            int count = 0;

            byte[] idData = BitConverter.GetBytes(_id);
            Util.CopyArray(idData, 0, raw, count, LENGTH_ID);
            count += LENGTH_ID;

            raw[count] = (byte) _originatorType;
            count += LENGTH_CLIENT_TYPE;

            return raw;
        }

        /// <summary>
        /// UTF-8 bytes of a text whose length goes out in one byte, cut to the 255 bytes that byte
        /// can give.
        /// </summary>
        protected static byte[] ShortTextBytes(string text)
        {
            // Example: "busy" stays 4 bytes, while a 300-byte text is cut to its first 255 bytes
            // by Array.Resize.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            Array.Resize(ref bytes, Math.Min(bytes.Length, 255));
            return bytes;
        }

        public override string ToString()
        {
            return String.Format("id={0}:client_type={1}", _id, _originatorType);
        }

        /// <summary>
        /// Reads only the first two bytes as the ID, without building a message. Returns 0, which
        /// no ID constant uses, for null or fewer than 3 bytes; the check asks for the full header
        /// even though the ID needs only 2.
        /// </summary>
        public static ushort ExtractID(byte[] msg)
        {
            if (msg != null && msg.Length >= LENGTH_ID + LENGTH_CLIENT_TYPE)
            {
                return BitConverter.ToUInt16(msg, 0);
            }

            return 0;
        }

        /// <summary>
        /// Returns undefined rather than throwing when the header is incomplete.
        /// </summary>
        public static eOriginatorType ExtractClientType(byte[] msg)
        {
            if (msg != null && msg.Length >= LENGTH_ID + LENGTH_CLIENT_TYPE)
            {
                // Index LENGTH_ID (2) is the byte right after the ID, the same byte DeSerialize
                // casts to _originatorType.
                return (eOriginatorType) msg[LENGTH_ID];
            }

            return eOriginatorType.undefined;
        }
    }
}
