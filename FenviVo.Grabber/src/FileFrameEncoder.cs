using System;
using System.Timers;
using FenviVo.Common;
using FenviVo.Net;
using FenviVo.Generic;
using FenviVo.Events;
using FenviVo.Grabber;

namespace FenviVo.Grabber
{
	internal class FileFrameEncoder : FrameEncoder
	{
		/// <summary>
		/// Capture file reader.
		/// </summary>
		protected CaptureFileReader _reader = new CaptureFileReader();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner"></param>
		public FileFrameEncoder(Grabber owner) : base (owner)
		{}

		/// <summary>
		/// Stop playback and transmission.
		/// </summary>
		public override void Stop()
		{
			// The reader stops before the base teardown, so no tick can read from the file while
			// the timers are released; it stops under the lock a tick reads it in.
			lock (_lock) _reader.Stop(); 
			base.Stop();
			// Ready is reported on every Stop, even when no device was open, because playback
			// never creates _grabber.
			NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.idle));
		}

		#region Event handlers

		
		/// <summary>
		/// Playback capture timer handler.
		/// </summary>
		/// <param name="source">Event source.</param>
		/// <param name="eea">Event arguments.</param>
		protected override void OnCaptureTimer(object source, ElapsedEventArgs eea)
		{
			if (_captureTimer == null) return;

			lock (_lock)
			{
				//client side - re-register with proxy each 5 seconds
				if (IsClientMode())
				{
					if (DateTime.Now.Subtract(_lastPingTime).TotalSeconds > 5)
					{
						if (_commHandler == null) return;
						else if (!PingProxy())
						{
							NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.error, "Media server inaccessible.", true));
							return;
						}
						
						_lastPingTime = DateTime.Now;
					}
				}
				
				try
				{
					// Pause and stop leave the capture timer running, but ticks do nothing while
					// the reader is inactive.
					if (!_reader.IsActive) return;

					//read from file
					byte[] imageBytes = _reader.ReadNext();
                    
					if (imageBytes == null)
					{
						// End of file or an undecodable frame sends a null frame carrying the
						// current frame number as a checkpoint, then stops the reader.
						DistributeFrame(null, (long)_reader.CurrentFrame);//checkpoint
						_reader.Stop();
						return;
					}
                   
					//convert to image
					System.Drawing.Image img = Util.ByteArray2Image(imageBytes);

					if (img == null)
					{
						DistributeFrame(null, (long)_reader.CurrentFrame);//checkpoint
						_reader.Stop();
						return;
					}
	
					//send through net
					DistributeFrame(img, (long)_reader.CurrentFrame);
				}
				catch (Exception e)
				{
					Logger.WriteLog(String.Format("FileFrameEncoder: {0}", e.Message), Logger.LOG_HARDWARE | Logger.LOG_ERROR);
					Logger.WriteLog(e.StackTrace, Logger.LOG_HARDWARE | Logger.LOG_ERROR);
					NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.error, e.Message));
				}
			}
		}
		
		/// <summary>
		/// Initialize capture buffer source (file), start playback.
		/// </summary>
		/// <param name="device">File path.</param>
		/// <param name="command">Player command.</param>
		/// <param name="position">Start playback at frame.</param>
		/// <returns>True on success, False otherwise.</returns>
		public bool SetMedia(String device, ePlayerCommand command, long position)
		{
			Logger.WriteLog(String.Format("FILE READER received: {0}/{1}", command, position), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);

			lock (_lock)
			{
				switch (command)
				{
					case ePlayerCommand.play:
						if (_reader.Start(device))
						{
							// A requested position is kept only if more than 10 seconds of frames
							// remain after it; otherwise playback restarts at frame 1. For
							// example, 1000 frames at 5 fps with position 970 leaves 6 s, so it
							// starts at 1. A position past the end goes negative, and the ulong
							// cast then makes it huge, so it passes the test.
							_reader.CurrentFrame = ((ulong)((long)_reader.FramesCount - position) / (ulong)_reader.FrameRate > 10) ? (ulong)position : 1;
                            Logger.WriteLog(String.Format("FILE READER started"), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
							return true;
						}
						return false;
                    case ePlayerCommand.stop:
						_reader.Stop();
						Logger.WriteLog(String.Format("FILE READER stopped"), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
						return true;
					case ePlayerCommand.pause:
						// Pause stops the reader just as stop does, so the next play or seek
						// reopens the file.
						_reader.Stop();
						return true;
					case ePlayerCommand.set_position:
						if (_reader.IsActive) 
						{
							_reader.CurrentFrame = ((ulong)((long)_reader.FramesCount - position) / (ulong)_reader.FrameRate > 10) ? (ulong)position : 1;
							Logger.WriteLog(String.Format("FILE READER set pos: {0}", _reader.CurrentFrame), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
							return true;
						}
						else
						{
							// Seeking while stopped reopens the file and starts from frame 1,
							// ignoring the requested position.
							if (_reader.Start(device))
							{
								_reader.CurrentFrame = 1;
								Logger.WriteLog(String.Format("FILE READER started and set pos: {0}", _reader.CurrentFrame), Logger.LOG_HARDWARE | Logger.LOG_INTERNAL);
								return true;
							}
							return false;
						}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Receives RTCP message from network handle TCP.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event argument.</param>
		protected override void OnNetEvent(object sender, NetEventArgs e)
		{
			switch (NetMessage.ExtractID(e.Data))
			{
				case NetMessage.ID_MOBILE_END_OF_VIDEO_SESSION:
					// The reader stops before the base class removes the client, so playback ends
					// along with the session.
					lock (_lock) _reader.Stop();
					base.OnNetEvent(sender, e);
					return;
				default:
					base.OnNetEvent(sender, e);
					return;
			}
		}

		#endregion // Event handlers

	}
}
