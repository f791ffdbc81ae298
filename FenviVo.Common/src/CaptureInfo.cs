/*
 * Carries a compact binary description of a capture: name, duration, start time and frame rate.
 * Serialize lays these out as a 1-byte name length, the UTF-8 name, two 8-byte longs and a 1-byte
 * frame rate. DeSerialize reads the same order from an offset and returns the offset just past the
 * record, or -1. ToString treats duration and start time as milliseconds.
 */
using System;
using System.Text;
using FenviVo.Generic;

namespace FenviVo.Common
{
    public class CaptureInfo : IBinSerializable
    {
        private string _name = "";
        private long _duration = 0;
        private long _datetime = 0;
        private byte _framerate = 0;

        public CaptureInfo(string name, long duration, long datetime, byte framerate)
        {
            this._name = name;
            this._duration = duration;
            this._datetime = datetime;
            this._framerate = framerate;
        }
        public CaptureInfo() {}

        #region IBinSerializable Members

        public int MinSerializedLength
        {
            get
            {
                // The fixed part is the length byte, two longs and the frame rate byte, 18 bytes;
                // the name's UTF-8 bytes come on top of this.
                return 1 + 8 + 8 + 1;
            }
        }

        public byte[] Serialize()
        {
            byte[] retval = new byte[MinSerializedLength + Encoding.UTF8.GetByteCount(this._name)];
            int index = 0;

            // The cast keeps only the low 8 bits of the byte count, so names up to 255 UTF-8 bytes
            // read back as written.
            retval[index] = (byte) Encoding.UTF8.GetByteCount(this._name); index ++; // name length
            Util.CopyArray( Encoding.UTF8.GetBytes(this._name), 0, retval, index, Encoding.UTF8.GetByteCount(this._name) ); index += Encoding.UTF8.GetByteCount(this._name); // name
            // BitConverter uses the machine's byte order both here and in DeSerialize, so records
            // round-trip between machines with the same byte order.
            Util.CopyArray( BitConverter.GetBytes( this._duration ), 0, retval, index, 8 ); index += 8; // duration
            Util.CopyArray( BitConverter.GetBytes( this._datetime ), 0, retval, index, 8 ); index += 8; // datetime
            retval[index] = this._framerate; index ++; // framerate

            return retval;
        }

        /// <summary>
        /// Example: the name "cam" gives a 21-byte record (1+3+8+8+1), and DeSerialize(arr, 0)
        /// returns 21, the offset of whatever follows.
        /// </summary>
        public int DeSerialize( byte[] arr, int offset )
        {
            // This checks only the 18 fixed bytes. A name length that reaches past the array makes
            // a read throw; the error is logged and -1 returned, and fields assigned before the
            // throw keep their new values.
            if ( this.MinSerializedLength <= arr.Length - offset)
            {
                int pointer = offset;
                try
                {
                    int nameLength = arr[pointer]; pointer++;
                    this._name = Encoding.UTF8.GetString(arr, pointer, nameLength);
                    pointer += nameLength;
                    this._duration = BitConverter.ToInt64(arr, pointer);
                    pointer += 8;
                    this._datetime = BitConverter.ToInt64(arr, pointer);
                    pointer += 8;
                    this._framerate = arr[pointer]; pointer++;
                    return pointer;
                }
                catch (Exception exc)
                {
                    Logger.WriteLog(exc.Message, Logger.LOG_ERROR);
                    Logger.WriteLog(exc.StackTrace, Logger.LOG_ERROR);
                }
            }
            return -1;
        }

        #endregion

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public long Duration
        {
            get
            {
                return this._duration;
            }
        }

        public long DateTime
        {
            get
            {
                return this._datetime;
            }
        }

        public byte FrameRate
        {
            get
            {
                return this._framerate;
            }
        }

        public override string ToString()
        {
            return string.Format("CaptureInfo - {0}/{1}/{2}", 
                this.Name, TimeSpan.FromMilliseconds(this.Duration), Util.UnixMillisecondsToDateTime(this.DateTime) 
                );
        }
    }
}
