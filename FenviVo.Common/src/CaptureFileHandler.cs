/*
 * Abstract base for the capture reader and writer, holding the open file stream, frame count,
 * frame rate and creation time that both sides map to one fixed file header. The header keeps the
 * protocol word at byte 0, the start time at 4, the frame rate at 12 and the frame count at 16,
 * and frames begin at byte 56. Subclasses own the stream's lifetime through Stop and IsActive and
 * decide what CurrentFrame means.
 */
using System;
using System.IO;

namespace FenviVo.Common
{
    public abstract class CaptureFileHandler
    {
        protected const int OFFSET_PROTOCOL = 0; // 4-bytes
        protected const int OFFSET_START_TIME = 4; // 8-bytes - UnixTimeMilliseconds
        protected const int OFFSET_FRAME_RATE = OFFSET_START_TIME + 8; // 4-bytes - frames per second
        protected const int OFFSET_FRAME_COUNT = OFFSET_FRAME_RATE + 4; // 8-bytes - frames count
        /// <summary>
        /// The named header fields end at byte 24 (4+8+4+8), so bytes 24 to 55 belong to no field
        /// here; the trailing copy of each frame's length lets a reader step backwards.
        /// </summary>
        protected const int OFFSET_DATA = 56; // |Frame::length.2b|Frame::data...|Frame::length.2b|...

        protected FileStream _fileStream = null;
        protected ulong _framesCount = 0; // retrieved from file and updated on stop if it is a writer
        protected int _frameRate = 0; // retrieved from file
        protected DateTime _creationTime = DateTime.Now; // retrieved from file
                
        public abstract void Stop();

        public abstract bool IsActive
        {
            get;
        }
               
        public abstract ulong CurrentFrame
        {
            get;
            set;
        }

        public ulong FramesCount
        {
            get
            {
                return this._framesCount;
            }
        }

        public int FrameRate
        {
            get
            {
                return this._frameRate;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // The multiply by 1.0 forces floating-point division, for example 250 frames at 25
                // fps gives 10 seconds; with a frame rate of 0 the quotient is not finite and
                // TimeSpan.FromSeconds throws.
                return TimeSpan.FromSeconds(this._framesCount*1.0/this._frameRate);
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return this._creationTime;
            }
        }

        protected CaptureFileHandler()
        {
        }
    }
}
