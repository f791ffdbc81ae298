/*
 * Carries a camera's answer to a connection request: the 3-byte NetMessage header, one success
 * byte, one length byte and up to 255 bytes of UTF-8 description. The constructor without a
 * description marks success, and the one taking a description marks failure. DeSerialize restores
 * both fields from received bytes and returns the offset past the description.
 */
using System;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
    /// <summary>
    /// Cam -> Mediator
    /// This message is a response to the Cam Connection Request
    /// </summary>
    public class CamConnResp : NetMessage
    {
        /// <summary>
        /// One success byte plus one description length byte. A response with an empty description
        /// is exactly the header plus these 2 bytes.
        /// </summary>
        private const int MIN_DATA_LENGTH = 2;

        private bool _success = false;
        private string _description = "";

        public CamConnResp(eOriginatorType originatorType) :
            base(NetMessage.ID_CAM_CONNECTION_RESPONSE, originatorType)
        {
            _success = true;
        }

        public CamConnResp(eOriginatorType originatorType, string description) :
            base(NetMessage.ID_CAM_CONNECTION_RESPONSE, originatorType)
        {
            _success = false;
            _description = description;
        }

        public CamConnResp(byte[] msg)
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
                    // Any nonzero byte reads as success, while Serialize writes only 1 or 0.
                    _success = (msg[offset] == 0) ? false : true;
                    offset++;

                    int len = msg[offset]; offset++;
                    // A zero length keeps the empty default description.
                    if (len > 0)
                    {
                        // A length byte larger than the bytes left makes GetString throw. The
                        // catch then returns -1, and _isValid stays false.
                        _description = Encoding.UTF8.GetString(msg, offset, len);
                        offset += len;
                    }

                    _isValid = true;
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
            byte[] descr = ShortTextBytes(_description);
            // Example: a failure with description "busy" gives 3 + 1 + 1 + 4 = 9 bytes, with the
            // text starting at index 5.
            byte[] raw = new byte[baseData.Length + 1 + 1 + descr.Length];

            int count = 0;
            Util.CopyArray(baseData, 0, raw, count, baseData.Length);
            count += baseData.Length;

            raw[count] = (byte) (_success ? 1 : 0);
            count++;
            // The length is stored in one byte; descriptions over 255 UTF-8 bytes are cut to 255.
            raw[count] = (byte)descr.Length;
            count++;
            if(Encoding.UTF8.GetByteCount(_description) > 0)
            {
                Util.CopyArray(descr, 0, raw, count, descr.Length);
                count += descr.Length;
            }

            return raw;
        }

        public string Description
        {
            get { return _description; }
        }

        public bool Success
        {
            get { return _success; }
        }

        public override string ToString()
        {
            return string.Format("CamConnResp: {0}; success: {1}, descr: {2}", base.ToString(), _success, _description);
        }
    }
}
