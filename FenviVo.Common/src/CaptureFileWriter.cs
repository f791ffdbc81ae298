/*
 * Records a capture file in the layout that CaptureFileReader reads. Start creates a new file and
 * writes a 56-byte header whose frame count is 0. Each Write appends one frame as length, data,
 * length and raises the in-memory count. Stop seeks back to store the real count in the header and
 * then closes everything, so until Stop runs the file on disk still reports 0 frames.
 */
using System;
using System.Text;
using System.IO;

namespace FenviVo.Common
{
    public class CaptureFileWriter : CaptureFileHandler
    {
        private BinaryWriter _writer = null;

        public CaptureFileWriter()
        {
        }

        /// <summary>
        /// The 2-byte fields keep the low 16 bits of length, which the reader takes as unsigned, so
        /// lengths 0 to 65535 read back as written. Only the first length bytes of data are stored.
        /// </summary>
        public bool Write(byte[] data, int length)
        {
            if (!this.IsActive)
            {
                return false;
            }

            try
            {
                this._writer.Write(BitConverter.GetBytes((short)length), 0, 2);
                this._writer.Write(data, 0, length);
                this._writer.Write(BitConverter.GetBytes((short)length), 0, 2);
                // The count lives only in memory until Stop writes it into the header.
                this._framesCount++;
                return true;
            }
            catch (Exception exc)
            {
                Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
                Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
                return false;
            }
        }

        public bool Start(string file, int framePerSec)
        {
            if (this.IsActive)
            {
                Stop();
            }

            try
            {
                this._frameRate = framePerSec;
                this._framesCount = 0;
                // CreateNew throws if the file already exists; the catch then stops the writer and
                // returns false.
                this._fileStream = new FileStream(file, FileMode.CreateNew);
                this._writer = new BinaryWriter(this._fileStream);
                // The fields go out in header offset order; 4+8+4+8 bytes plus the 32 padding
                // bytes make 56, the offset where frames begin.
                this._writer.Write( (uint) 0x01000000); // protocol.version - not needed
                this._creationTime = DateTime.Now;
                this._writer.Write( Generic.Util.DateTimeToUnixMilliseconds(this._creationTime) );
                this._writer.Write( framePerSec );
                // This placeholder at offset 16 is overwritten in Stop.
                this._writer.Write((ulong)0); // frames count - not known
                this._writer.Write(new byte[32]); // 32 bytes for some more data

                return true;
            }
            catch (Exception exc)
            {
                Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
                Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
                Stop();
                return false;
            }
        }

        public override void Stop()
        {
            if (this.IsActive)
            {
                // Offset 16 is OFFSET_FRAME_COUNT. The count has to be written before the writer
                // is closed; if it cannot be (a full disk, a lost share), the writer and the file
                // are still closed below.
                try
                {
                this._writer.Seek(OFFSET_FRAME_COUNT, SeekOrigin.Begin);
                this._writer.Write( this._framesCount );
                }
                catch (Exception exc)
                {
                    Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
                    Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
                }
            }

            // Closing the BinaryWriter also closes the FileStream it wraps; the next block still
            // closes a stream that has no writer.
            try
            {
                if (null != this._writer)
                {
                    this._writer.Close();
                    this._writer = null;
                }
            }
            catch (Exception exc)
            {
                Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
                Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
            }

            try
            {
                if (null != this._fileStream)
                {
                    this._fileStream.Close();
                    this._fileStream = null;
                }
            }
            catch (Exception exc)
            {
                Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
                Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
            }
        }

        /// <summary>
        /// The writer only appends, so the current frame is the number of frames written and the
        /// setter ignores its value.
        /// </summary>
        public override ulong CurrentFrame
        {
            get
            {
                return this._framesCount;
            }
            set
            { 
                // do nothing
            }
        }

        public override bool IsActive
        {
            get
            {
                return null != this._writer;
            }
        }
    }
}
