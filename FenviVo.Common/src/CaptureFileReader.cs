/*
 * Plays a capture file back frame by frame. Start opens the file read-only, loads the header into
 * the base fields and puts the stream on the first frame's leading length. ReadNext and ReadPrev
 * then step forward or back using the length stored on both sides of each frame. Setting
 * CurrentFrame rewinds to the data offset and skips forward one frame at a time. IsActive depends
 * only on the reader being non-null, so after Stop or a failed Start every read returns null or
 * false.
 */
using System;
using System.IO;

namespace FenviVo.Common
{
    public class CaptureFileReader : CaptureFileHandler
    {
        private BinaryReader _reader = null;
        /// <summary>
        /// Index of the frame whose leading 2-byte length the stream position sits on.
        /// </summary>
        private ulong _currentFrame = 0; // from 0 to _framesCount-1

        public CaptureFileReader()
        {
        }

        public byte[] ReadNext()
        {
            if (!this.IsActive)
            {
                return null;
            }

            try
            {
                // The stream sits on the frame's leading length, read as unsigned little-endian;
                // past the last frame this throws, and the catch returns null without stopping the
                // reader.
                int dataLength = this._reader.ReadUInt16();
                byte[] data = new byte[dataLength];
                this._reader.Read(data, 0, data.Length);

                // skip to next "length" presenting 2 bytes
                this._fileStream.Seek(2, SeekOrigin.Current);

                // The stream now sits on the next frame's leading length, e.g. a 100-byte frame at
                // 56 moves the position to 56+2+100+2 = 160.
                this._currentFrame++;
                return data;
            }
            catch (Exception exc)
            {
                Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
                Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
                return null;
            }
        }

        /// <summary>
        /// Returns the frame before the current one and leaves the stream at that frame's start, so
        /// a ReadNext straight after ReadPrev returns the same frame again.
        /// </summary>
        public byte[] ReadPrev()
        {
            if (!this.IsActive)
            {
                return null;
            }

            // Before frame 0 there is only the header: nothing is read and the position stays.
            if (this._currentFrame == 0)
            {
                return null;
            }

            try
            {
                // skip from current "length" presenting 2-bytes
                this._fileStream.Seek(-2, SeekOrigin.Current);                

                // read it
                int dataLength = this._reader.ReadUInt16();

                //go back to current "length" record
                this._fileStream.Seek(-(dataLength + 2), SeekOrigin.Current);

                // Trace with a 100-byte frame at 56 and the position at 160: back 2 to 158, read
                // 100 (now 160), back 102 to 58, read the data (now 158); the next seek lands on
                // 56.
                byte[] data = new byte[dataLength];
                this._reader.Read(data, 0, data.Length);

                // go back AGAIN to current "length" record
                this._fileStream.Seek(-(dataLength + 2), SeekOrigin.Current);

                this._currentFrame--;
                return data;
            }
            catch (Exception exc)
            {
                Generic.Logger.WriteLog(exc.Message, Generic.Logger.LOG_ERROR);
                Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
                Stop();
                return null;
            }
        }

        /// <summary>
        /// Costs one length read per skipped frame. A position past the last frame makes ReadUInt16
        /// hit the end of the file and throw, which stops the reader and returns false.
        /// </summary>
        private bool SetCurrent(ulong framePos)
        {
            if (!this.IsActive)
            {
                return false;
            }

            try
            {
                this._fileStream.Seek(CaptureFileHandler.OFFSET_DATA, SeekOrigin.Begin);
                this._currentFrame = 0;
                // Each pass moves from one leading length to the next by skipping the data and the
                // trailing length.
                while (this._currentFrame != framePos)
                {
                    int dataLength = this._reader.ReadUInt16();

                    // skip to next "length" presenting 2 bytes
                    this._fileStream.Seek(dataLength + 2, SeekOrigin.Current);
                    this._currentFrame++;
                }
                return this._currentFrame == framePos;
            }
            catch (Exception exc)
            {
                Generic.Logger.WriteLog( exc.Message, Generic.Logger.LOG_ERROR );
                Generic.Logger.WriteLog(exc.StackTrace, Generic.Logger.LOG_ERROR);
                Stop();
                return false;
            }
        }

        /// <summary>
        /// An active file is closed first. The header is read in offset order, with the protocol
        /// word discarded and the frame count taken as whatever the writer stored when it stopped.
        /// On any failure the reader is stopped and false returned.
        /// </summary>
        public bool Start(string file)
        {
            if (this.IsActive)
            {
                Stop();
            }

            try
            {
                this._currentFrame = 0;
                this._framesCount = 0;
                this._fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                this._reader = new BinaryReader(this._fileStream);
                this._reader.ReadUInt32(); // protocol.version
                this._creationTime = Generic.Util.UnixMillisecondsToDateTime( this._reader.ReadInt64() );
                this._frameRate = this._reader.ReadInt32();
                this._framesCount = this._reader.ReadUInt64();
                // After the header the position is 24; this jumps over the unused header bytes to
                // the first frame.
                this._fileStream.Seek(OFFSET_DATA, SeekOrigin.Begin); // at very beginning. OFFSET_DATA=56
                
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

        /// <summary>
        /// Each close has its own try so that a failure closing the reader still lets the stream be
        /// closed; nulling both makes IsActive false, and a second call does nothing.
        /// </summary>
        public override void Stop()
        {
            try
            {
                if (null != this._reader)
                {
                    this._reader.Close();
                    this._reader = null;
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

        public override ulong CurrentFrame
        {
            get
            {
                return this._currentFrame;
            }
            set
            {
                // SetCurrent's result is dropped; after a failed seek the reader is stopped and
                // _currentFrame stays where the skip loop ended.
                SetCurrent(value);
            }
        }

        public override bool IsActive
        {
            get
            {
                return null != this._reader;
            }
        }
    }
}
