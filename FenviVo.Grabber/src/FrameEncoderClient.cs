/*
 * Holds the state for one receiver of a frame stream and sends frames to it. HandleFrame checks
 * staleness, pause and a rate limit, then SerializeFrame scales the image and encodes it as JPEG
 * at the current quality. The bytes go out through the given CommHandler: over UDP a frame is
 * split into packets of at most PacketLength bytes, and any other handler gets the whole frame in
 * one message. Setting Paused or PacketLength refreshes LastSeen, which keeps a UDP client alive,
 * and a UDP client not seen for 10 seconds is refused. The Paused and PacketLength setters and
 * HandleFrame lock on the instance.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Drawing.Imaging;

using FenviVo.Common;
using FenviVo.Net;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	public class FrameEncoderClient
	{
		public const int DEFAULT_PACKET_LENGTH = 256;

		protected FrameStreamQuality _quality = null;
		protected DateTime _lastSent = DateTime.MinValue;
		protected DateTime _lastSeen = DateTime.MinValue;
		protected byte[] _lastFrameHash = null;
		protected IPEndPoint _endpoint = null;
		protected ulong _hash = 0L;
		protected bool _paused = false;
		protected int _packetLength = DEFAULT_PACKET_LENGTH;
		protected ImageCodecInfo _codec = null;
		protected EncoderParameters _codecParameters = null;
		protected Size _frameSize;

		public FrameEncoderClient(IPEndPoint ep, FrameStreamQuality quality, Size frameSize, int packetLength)
		{
			_endpoint = ep;
			_hash = Util.IP2Hash(ep);
			// The quality object is kept, not copied, so FrameEncoder.Quality updates reach it.
			_quality = quality;
			_frameSize = frameSize;
			_packetLength = packetLength;
			// A new client counts as seen, so UDP frames flow before its first PAUSE/RESUME.
			_lastSeen = DateTime.Now;

			// Picks the first installed encoder whose format is JPEG, which SerializeFrame then
			// uses for every frame.
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
			{
				if (codec.FormatID.Equals(ImageFormat.Jpeg.Guid))
				{
					_codec = codec;
					break;
				}
			}
		}

		/// <summary>
		/// Builds fresh encoder parameters from the shared quality object on each frame, so a
		/// changed ImagePercentage applies from the next frame; SerializeFrame disposes them after
		/// use.
		/// </summary>
		private void AdjustQuality()
		{
			EncoderParameter p = new EncoderParameter(Encoder.Quality, (long)_quality.ImagePercentage);

			_codecParameters = new EncoderParameters(1);
			_codecParameters.Param[0] = p;
		}

		public IPEndPoint RemoteEP { get { return _endpoint; } }
		public ulong Hash { get { return _hash; } }
		public DateTime LastSent { get { return _lastSent; } set { _lastSent = value; } }
		public DateTime LastSeen { get { return _lastSeen; } set { _lastSeen = value; } }
		public byte[] LastFrameHash { get { return _lastFrameHash; } set { _lastFrameHash = value; } }

		public bool Paused
		{
			get
			{
				return _paused;
			}
			set
			{
				lock (this)
				{
					_paused = value;
					_lastSeen = DateTime.Now;

					if (_paused)
					{
						// Pausing restores the default length, and this is the only way
						// PacketLength can grow again, since its setter accepts only equal or
						// smaller values.
						_packetLength = DEFAULT_PACKET_LENGTH;
					}
				}
			}
		}

		public int PacketLength
		{
			get
			{
				return _packetLength;
			}
			set
			{
				// Larger values are ignored: at 256, a value of 512 is dropped, while 128 is
				// applied and logged.
				if (_packetLength < value) return;

				lock (this)
				{
					_packetLength = value;
					_lastSeen = DateTime.Now;

				}
				Logger.WriteLog(String.Format("FrameEncoderClient: updated packet length to {0} B", _packetLength), Logger.LOG_INTERNAL);
			}
		}

		/// <summary>
		/// Returns an empty stream for a null frame; otherwise the frame is scaled to the client's
		/// frame size and written as JPEG, and the scaled copy is disposed.
		/// </summary>
		protected MemoryStream SerializeFrame(Image frame)
		{
			MemoryStream stream = new MemoryStream();

			if(frame != null)
			{
				Image scaledFrame = null;

				scaledFrame = Util.Scale(frame, _frameSize.Width, _frameSize.Height);

				AdjustQuality();
				scaledFrame.Save(stream, _codec, _codecParameters);
				scaledFrame.Dispose();
				_codecParameters.Dispose();
			}

			return stream;
		}

		public bool HandleFrame(Image frame, long timestamp, CommHandler commHandler)
		{
			// Returns false when there is no handler, or when a UDP client has not been seen for
			// more than 10 seconds; a paused client returns true without sending.
			if (commHandler == null || (commHandler.GetType().Equals(typeof(UdpCommHandler)) && (DateTime.Now.Subtract(_lastSeen).TotalMilliseconds > 10000)))
			{
				return false;
			}

			if (_paused) return true;

			lock (this)
			{
				// Non-null frames are throttled to one per 5000 / FrameRate ms since the last
				// success, e.g. 1000 ms at a rate of 5; a null frame skips this check and is
				// always sent.
				if (frame != null && (DateTime.Now.Subtract(_lastSent).TotalMilliseconds < 5000 / _quality.FrameRate))
				{
					return true;
				}

				MemoryStream oms = SerializeFrame(frame);

				bool ok = false;

				lock (this)
				{
					if (commHandler.GetType().Equals(typeof(UdpCommHandler)))
					{
						int h = 0;
						// Ceiling division, e.g. 1000 bytes at 256 per packet gives 3 + 1 = 4
						// packets. The count and index are cast to byte, so more than 255 packets
						// wrap. A null frame's empty stream still goes as one empty packet.
						int packetCount = Math.Max(1, (int)oms.Length / _packetLength + ((oms.Length % _packetLength > 0) ? 1 : 0));
						int offset = 0;

						while (oms.Length > offset || h == 0)
						{
							h++;

							int len = Math.Min(_packetLength, (int)oms.Length - offset);
							// Each packet gets timestamp + index - 1, so the packets of one frame
							// carry consecutive timestamps. GetBuffer exposes the stream's
							// internal array, and offset and len keep reads within Length.
							ok = commHandler.SendTo(new MobileMediaFrame(eOriginatorType.media_server, timestamp + h - 1, (byte)h, (byte)packetCount, eFrameFormat.jpeg, oms.GetBuffer(), offset, len).Serialize(), _endpoint);
							offset += len;

							// The first failed packet ends the frame, so the remaining packets are
							// not sent and LastSent is not updated.
							if (!ok)
							{
								Logger.WriteLog(String.Format("FrameEncoder: {0} frame {1}B to {2} ({3}/{4})", (ok ? "sent" : "failed to send"), len, _endpoint, h, packetCount), Logger.LOG_INTERNAL);
								break;
							}
						}
					}
					else
					{
						// Handlers other than UDP get the whole frame as packet 1 of 1.
						ok = commHandler.SendTo(new MobileMediaFrame(eOriginatorType.media_server, timestamp, 1, 1, eFrameFormat.jpeg, oms.GetBuffer(), 0, (int)oms.Length).Serialize(), _endpoint);

						if (!ok)
						{
							Logger.WriteLog(String.Format("FrameEncoder: {0} frame {1}B to {2} ({3}/{4})", (ok ? "sent" : "failed to send"), oms.Length, _endpoint, 1, 1), Logger.LOG_INTERNAL);
						}
					}
				}

				if (ok)
				{
					// Only a fully successful send resets the throttle timer.
					_lastSent = DateTime.Now;
				}

				return ok;
			}
		}
	}
}
