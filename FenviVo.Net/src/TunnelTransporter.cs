/*
 * Wraps another already-serialized message so it can be forwarded to a given IP endpoint. After
 * the base header the layout is 4 address bytes, 2 port bytes, then the wrapped message bytes to
 * the end of the array. Serialize writes this layout and DeSerialize reads it back. ToString
 * reports the wrapped message's ID through NetMessage.ExtractID rather than printing its bytes.
 */
using System;
using System.Net;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    public class TunnelTransporter : NetMessage
    {

        private IPEndPoint _destinationIP = null;
        /// <summary>
        /// Always the whole remainder of the message after the 6 address and port bytes; the layout
        /// stores no length for it.
        /// </summary>
        private byte[] _transportedMessage = null;

        public TunnelTransporter(eOriginatorType originatorType, IPEndPoint destinationIP, byte[] transportedMessage)
            : base(NetMessage.ID_TUNNEL_TRANSPORTER, originatorType)
        {
            _destinationIP = destinationIP;
            // The message keeps its own array instead of the caller's, so later changes to the
            // caller's array do not alter it.
            _transportedMessage = new byte[transportedMessage.Length];

            Util.CopyArray(transportedMessage, 0, _transportedMessage, 0, _transportedMessage.Length);
        }

        public TunnelTransporter(byte[] msg)
        {
            DeSerialize(msg);
        }

        #region ISerializable Members

        protected override int DeSerialize(byte[] msg)
        {
            int finger = base.DeSerialize(msg);
            // Needs more than 6 bytes after the header, so at least one byte of wrapped message
            // follows the address and port.
            if (finger > 0 && ((msg.Length - finger) > 6))
            {
                uint ip = Util.ByteArray2Uinteger(msg, finger);
                finger += 4;
                // BitConverter reads the port in the machine's byte order, matching how Serialize
                // writes it.
                ushort port = System.BitConverter.ToUInt16(msg, finger);
                finger += 2;

                _destinationIP = new IPEndPoint(ip, port);

                // Example: a 10-byte header in a 20-byte message puts the address at 10..13 and
                // the port at 14..15, leaving 4 bytes (16..19) of wrapped message.
                _transportedMessage = new byte[msg.Length - finger];
                Util.CopyArray(msg, finger, _transportedMessage, 0, _transportedMessage.Length);
                finger += _transportedMessage.Length;

                _isValid = true;
                return finger;
            }
            return -1;
        }

        public override byte[] Serialize()
        {
            byte[] baseBytes = base.Serialize();
            // The size is the header plus 4 address bytes, 2 port bytes and the wrapped message.
            byte[] result = new byte[baseBytes.Length + 4 + 2 + _transportedMessage.Length];

            int finger = 0;
            byte[] temp = null;

            Util.CopyArray(baseBytes, 0, result, finger, baseBytes.Length);
            finger += baseBytes.Length;

            // GetAddressBytes gives the address in network byte order, 4 bytes for IPv4, filling
            // the 4-byte slot.
            temp = _destinationIP.Address.GetAddressBytes();
            Util.CopyArray(temp, 0, result, finger, temp.Length);
            finger += temp.Length;

            // The port is cast to ushort and written as 2 bytes in the machine's byte order.
            temp = System.BitConverter.GetBytes((ushort)_destinationIP.Port);
            Util.CopyArray(temp, 0, result, finger, temp.Length);
            finger += temp.Length;

            temp = _transportedMessage;
            Util.CopyArray(temp, 0, result, finger, temp.Length);
            finger += temp.Length;

            return result;
        }

        #endregion

        #region Property

        public byte[] TransportedMessage { get { return _transportedMessage; } }
        public IPEndPoint DestinationIP { get { return _destinationIP; } }

        #endregion

        public override string ToString()
        {
            return string.Format("TunnelTransporter:{0}:destination={1}:transported_msg={2}"
                , base.ToString()
                , this._destinationIP
                , NetMessage.ExtractID(_transportedMessage));
        }
    }
}
