/*
 * Returns a list of CaptureInfo records together with one GrabberStatus. The body after the header
 * is a two-byte record count, then each record's serialized bytes back to back, then the
 * GrabberStatus bytes. Neither the records nor the device carry a length prefix here, so each
 * DeSerialize must return exactly the index where the next item starts.
 */
using System;
using System.Collections;
using FenviVo.Generic;
using FenviVo.Common;


namespace FenviVo.Net
{
	public class MobileCapturedFilesInfoResp : NetMessage
	{
		#region Private members

		private GrabberStatus _device = new GrabberStatus();
		private ArrayList _info = new ArrayList();

		#endregion
		#region Constructors

		public MobileCapturedFilesInfoResp(eOriginatorType originatorType, GrabberStatus device, ArrayList info):
			base(NetMessage.ID_MOBILE_CAPTURED_FILES_INFO_RESP, originatorType)
		{
			_device = device;
			// The list is kept by reference, not copied, so changes the caller later makes to it
			// show up in Serialize.
			_info = info;
		}

		public MobileCapturedFilesInfoResp(byte[] msg)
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
				// Needs room for the count plus at least the device's minimum length; the record
				// count itself may be zero.
				if (ind > 0 && (msg.Length - ind) >= _device.MinSerializedLength + 2)
				{
					int count = BitConverter.ToUInt16(msg, ind);
					ind += 2;

					for (int i = 0; i < count; i++)
					{
						CaptureInfo capture_info = new CaptureInfo();
						ind = capture_info.DeSerialize(msg, ind);
						// A negative index from a record stops the loop, and the records read so
						// far stay in _info.
						if (ind < 0)
							break;
						_info.Add(capture_info);
					}
				
					ind = _device.DeSerialize(msg, ind);

					// Validity rests on the device block, read last, returning a positive index.
					_isValid = ind > 0;
					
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
			byte[] msgDevice = _device.Serialize();

			int info_ser_total_length = 0;
			ArrayList info_array = new ArrayList();
			
			// Each record is serialized once and kept, so the total size is known before the
			// buffer is allocated.
			foreach (CaptureInfo info in _info)
			{
				byte[] info_array_item = info.Serialize();
				info_array.Add(info_array_item);
				info_ser_total_length += info_array_item.Length;
			}

			// Two records of 10 and 12 bytes with a 20-byte device block give header + 2 + 22 +
			// 20.
			byte[] msg = new byte[msgBase.Length + msgDevice.Length + 2 + info_ser_total_length];

			int ind = 0;

			Util.CopyArray(msgBase, 0, msg, ind, msgBase.Length);
			ind += msgBase.Length;

			// The count is written in 16 bits to match the ToUInt16 read.
			Util.CopyArray(BitConverter.GetBytes((ushort)info_array.Count), 0, msg, ind, 2);
			ind += 2;

			foreach (byte[] info_ser in info_array)
			{
				Util.CopyArray(info_ser, 0, msg, ind, info_ser.Length);
				ind += info_ser.Length;
			}

			Util.CopyArray(msgDevice, 0, msg, ind, msgDevice.Length);
			ind += msgDevice.Length;

			return msg;
		}
		#endregion
		#region Public properties

		public GrabberStatus Device
		{
			get { return _device; }
		}

		public ArrayList Info
		{
			get { return _info; }
		}

		#endregion 
		#region Overrides

		public override string ToString()
		{
			return string.Format("MobileCapturedFilesInfoResp: {0}, device: {1}, info: {2}", base.ToString(),
				_device, _info.Count);
		}
		#endregion
	}
}
