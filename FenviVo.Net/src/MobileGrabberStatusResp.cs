/*
 * Carries a list of GrabberStatus entries in a network message. The received constructor parses a
 * 2-byte count followed by that many entries, each read by GrabberStatus.DeSerialize from the
 * running index. Serialize writes the count and the entries' own serializations after the header
 * from base.Serialize. Both methods lock the instance while they touch the list.
 */
using System;
using System.Collections;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for MobileGrabberStatusResp.
	/// </summary>
	public class MobileGrabberStatusResp : NetMessage
	{
		/// <summary>
		/// Starts empty, so a received message always has a list. The send constructor replaces it
		/// with the caller's list object itself, so later changes to that list show up in Serialize
		/// and in the GrabberStatus property.
		/// </summary>
		private ArrayList _status = new ArrayList();

		/// <summary>
		/// Initialize message to send
		/// </summary>
		public MobileGrabberStatusResp(eOriginatorType originatorType, ArrayList status) : base(NetMessage.ID_MOBILE_GRABBER_STATUS_RESP, originatorType)
		{
            _status = status;
		}
		/// <summary>
		/// Initialize message received
		/// </summary>
		public MobileGrabberStatusResp(byte[] msg)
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
                if((index > 0) && ((msg.Length - index) >= 2))
                {
                    lock(this)
                    {
                        int l = BitConverter.ToUInt16(msg, index);
                        index += 2;
                        for(int i=0; i<l; i++)
                        {
                            GrabberStatus gs = new GrabberStatus();
                            // Each entry returns the index just past itself, or a negative value.
                            // A negative value ends the loop, leaves the message invalid and is
                            // returned as is, while entries read before it stay in the list.
                            index = gs.DeSerialize(msg, index);
                            if(index < 0)
                            {
                                break;
                            }
                            _status.Add(gs);
                        }
                        _isValid = index > 0;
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
                int srcCount = 0;
                ArrayList streams = new ArrayList();
                byte [] data;
                // Entries are serialized first so their total length is known before the buffer is
                // sized. For example, a 10-byte header and three 20-byte entries give 10 + 2 + 60
                // = 72 bytes.
                foreach(GrabberStatus gs in _status)
                {
                    data = gs.Serialize();
                    streams.Add(data);
                    srcCount += data.Length;
                }
                byte[] res = new byte[src.Length + 2 + srcCount];
                int index = 0;
                Util.CopyArray(src, 0, res, index, src.Length);
                index += src.Length;
                Util.CopyArray(BitConverter.GetBytes((ushort)streams.Count), 0, res, index, 2);
                index += 2;
                foreach(byte[] data1 in streams)
                {
                    Util.CopyArray(data1, 0, res, index, data1.Length);
                    index += data1.Length;
                }
                return res;
            }
        }

		public ArrayList GrabberStatus
		{
			get
			{
				return _status;
			}
		}

		public override string ToString()
		{
			return string.Format("MobileGrabberStatusResp:{0}; status: {1}", base.ToString(), _status.Count);
		}
	}
}
