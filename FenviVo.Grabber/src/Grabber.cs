/*
 * Runs one capture device as a frame stream, using either a FrameEncoder or, for the archive
 * device id, a FileFrameEncoder. A dispatcher thread carries out stop and start requests taken
 * from a ThreadQueue, so Init must run before Stop, UnInit or an async Start, because Init creates
 * that thread and queue. When the grabber is idle or in error, DoStart picks the target endpoint,
 * sets a fresh profile Guid and publishing point, and starts the encoder; DoStop clears the Guid
 * and stops it. Encoder state changes pass through NotifyStateEventListeners, which records the
 * state and raises StateEventHandler, and an error flagged for restart queues a new start with the
 * last settings.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using FenviVo.Common;
using FenviVo.Threading;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.Grabber
{
	public class Grabber
	{
	
		/// <summary>
		/// Queue message for the dispatcher thread; for a start, Param carries the arguments as a
		/// KeyValue.
		/// </summary>
		private class DispatcherThreadMessage : ThreadMessage
		{
			public const uint TM_START = 1001;
			public const uint TM_STOP = 1002;

			private object _param = null;

			public DispatcherThreadMessage(uint id) : base(id)
			{
			}

			public DispatcherThreadMessage(uint id, object param) : base(id)
			{
				_param = param;
			}

			public object Param {get { return _param; } }
		}

		/// <summary>
		/// Named HRESULT codes that OnError maps to readable messages; they are compared after the
		/// int code is read as unsigned.
		/// </summary>
		private const long NS_E_BAD_MARKIN                         = 3222084440L;
		private const long NS_E_BAD_MARKOUT                        = 3222084441L;
		private const long NS_E_VIDEODEVICE_BUSY                   = 3222084452L;
		private const long NS_E_VIDEODRIVER_UNSTABLE               = 3222084456L;
		private const long NS_E_VIDCAPSTARTFAILED                  = 3222084457L;
		private const long NS_E_VIDCAPCREATEWINDOW                 = 3222084461L;
		private const long NS_E_INVALIDCALL_WHILE_ARCHIVAL_RUNNING = 3222084468L;
		private const long NS_E_ARCHIVE_FILENAME_NOTSET            = 3222084473L;
		private const long NS_E_INVALIDCALL_WHILE_ENCODER_STOPPED  = 3222084479L;
		private const long NS_E_INVALID_INPUTFPS                   = 3222084481L;
		private const long NS_E_NO_DATAVIEW_SUPPORT                = 3222084482L;
		private const long NS_E_CODEC_UNAVAILABLE                  = 3222084483L;
		private const long NS_E_UNEXPECTED_DISPLAY_SETTINGS        = 3222084488L;

		private int _id = -1;
		private FrameEncoder _frameEncoder = null;
		private GrabberProfile _profile = null;
		/// <summary>
		/// Identity of this grabber object, fixed for its lifetime, unlike the profile Guid that
		/// each start renews.
		/// </summary>
		private Guid _guid = Guid.NewGuid();
		private string _lastErrorDescription = "";
		/// <summary>
		/// Changed only in NotifyStateEventListeners; DoStart accepts a start only in the idle or
		/// error state.
		/// </summary>
		private eGrabberState _state = eGrabberState.idle;
		private Thread _thrdDispatcher = null;
		private ThreadQueue _dispatcherThreadQueue = null;
		private GrabControl _parent = null;
		private bool _direct = true;
		private eTransport _mediaTransport = eTransport.udp;

		private GrabberStateEventHandler _stateEventHandler = null;

		public event GrabberStateEventHandler StateEventHandler
		{
			// Synchronized accessors lock on the instance, so subscriptions made at the same time
			// do not overwrite each other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _stateEventHandler += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _stateEventHandler -= value; }
		}

		private FrameEncoderEventHandler _encoderEventHandler = null;

		public event FrameEncoderEventHandler EncoderEventHandler
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _encoderEventHandler += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _encoderEventHandler -= value; }
		}

		public Grabber(int id, GrabberProfile profile, GrabControl parent)
		{
			_id = id;
			_profile = profile;
			_parent = parent;

			// The archive device id selects a FileFrameEncoder, and only encoders of other types
			// have their encoder events forwarded through OnEncoderEvent.
			_frameEncoder = (id != SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID) ? new FrameEncoder(this) : new FileFrameEncoder(this);
			_frameEncoder.StateEventHandler += new GrabberStateEventHandler(OnFrameEncoderStateChanged);
			if (!_frameEncoder.GetType().Equals(typeof(FileFrameEncoder)))
			{
				_frameEncoder.EncoderEventHandler += new FrameEncoderEventHandler(OnEncoderEvent);
			}
		}

		public void Init()
		{
			_thrdDispatcher = new Thread(new ThreadStart(this.DispatcherThreadProc));
			_dispatcherThreadQueue = new ThreadQueue(_thrdDispatcher);
			_thrdDispatcher.Start();
		}

		public void UnInit()
		{
			Stop();

			// The stop is queued ahead of the quit message, and Join then blocks until the
			// dispatcher thread returns.
			_dispatcherThreadQueue.Enqueue(new ThreadMessage(ThreadMessage.TM_QUIT));
			try
			{
				_thrdDispatcher.Join();
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
			_thrdDispatcher = null;
		}

		public bool SetMedia(string device, ePlayerCommand command, long position)
		{
			// Only a FileFrameEncoder accepts media commands; any other encoder gives false.
			return (_frameEncoder.GetType().Equals(typeof(FileFrameEncoder)) && ((FileFrameEncoder)_frameEncoder).SetMedia(device, command, position));
		}

		private void DispatcherThreadProc()
		{
			ThreadMessage tm = null;

			// Runs on the dispatcher thread until Dequeue returns false; the switch ignores
			// messages with other ids.
			while (_dispatcherThreadQueue.Dequeue(ref tm))
			{
				switch (tm.ID)
				{
					case DispatcherThreadMessage.TM_START:
					{
						// Unpacks the strings built by Start: Key holds the bool text and Value
						// the transport's byte value, so "True" and "1" become direct = true and
						// transport 1.
						DoStart(Boolean.Parse(((KeyValue)((DispatcherThreadMessage)tm).Param).Key), (eTransport)Byte.Parse(((KeyValue)((DispatcherThreadMessage)tm).Param).Value));
					}
					break;

					case DispatcherThreadMessage.TM_STOP:
					{
						DoStop();
					}
					break;
				}
			}
		}
		
		public void Start(bool direct, eTransport mediaTransport, bool async)
		{
			_direct = direct;
			_mediaTransport = mediaTransport;

			if (async)
			{
				// A stop is always queued before the start, so a running encoder is torn down
				// first, in order, on the dispatcher thread; the call returns at once.
				_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_STOP));
				_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_START, new KeyValue(direct.ToString(), ((byte)mediaTransport).ToString())));

				return;
			}
			else
			{
				// The synchronous path runs the same stop and start on the caller's thread and
				// discards DoStart's result.
				DoStop();
				DoStart(direct, mediaTransport);
			}
		}

		public void Stop()
		{
			// Only queues the stop, which takes effect when the dispatcher thread reaches it.
			_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_STOP));
		}

		private IPAddress LocalAddress
		{
			get
			{
				IPAddress[] ips = Dns.GetHostByName(Dns.GetHostName()).AddressList;

				// Takes the last address in the host's address list.
				return ips[ips.Length-1];
			}
		}

		private bool DoStart(bool direct, eTransport mediaTransport)
		{
			bool ok = false;

			_lastErrorDescription = "";

			// From any other state the method returns false and leaves the profile untouched.
			if (eGrabberState.idle == _state || eGrabberState.error == _state)
			{
				// Direct mode targets the parent's external IP at MediaBasePort plus this id, e.g.
				// base 5000 and id 2 give port 5002; otherwise the last broadcaster-side server
				// address is used.
				IPEndPoint endpoint = (direct) ? new IPEndPoint(_parent.ExternalIP.Address, _parent.ClientSettings.MediaBasePort+this._id) : _profile.MobileMediaServerBroadcasterSide.IP[_profile.MobileMediaServerBroadcasterSide.IP.Length-1];


				_profile.Guid = Guid.NewGuid();//新しいPPをセットする
				// The publishing point names the direct endpoint, or the last client-side server
				// address when not direct.
				_profile.PublishingPoint = "fenvivo://" + ((direct) ? endpoint.ToString() : _profile.MobileMediaServerClientSide.IP[_profile.MobileMediaServerClientSide.IP.Length-1].ToString());

				if (_frameEncoder.Start(_profile.Grabber, endpoint, _parent.ClientSettings.MediaBasePort, mediaTransport, direct, _parent.Settings.User.Login))
				{
					ok = true;
				}
				else
				{
					// A failed start clears the Guid and publishing point, so the profile does not
					// advertise a stream.
					_profile.Guid = Guid.Empty;
					_profile.PublishingPoint = "";
				}
			}

			return ok;
		}

		private void DoStop()
		{
			if (_profile != null)
			{
				// The Guid is cleared before stopping, so it is empty even if the encoder's Stop
				// throws.
				_profile.Guid = Guid.Empty;
			}

			// Exceptions from the encoder's Stop are logged and reported as an error state (from
			// which a start is allowed), so a stop request never throws.
			try
			{
				if (_frameEncoder != null)
				{
					_frameEncoder.Stop();
				}
			}
			catch(Exception e)
			{
				_lastErrorDescription = e.Message;
				Logger.WriteLog(String.Format("grabber {0}: stop failed: {1}", _profile.Grabber, e.Message), Logger.LOG_ERROR);
				NotifyStateEventListeners(new GrabberStateEventArgs(_profile.Mode, eGrabberState.error, e.Message));
			}
		}

		public GrabControl Parent { get { return _parent; } }
		public GrabberProfile Profile { get { return _profile; } }

		private void OnError(int hResult)
		{
			string errorMessage = "";
			bool notify = true;

			// The int code is read as unsigned before widening, so a negative value such as -1
			// becomes 4294967295 and can match the positive long constants.
			switch((long)(uint)hResult)
			{
				case NS_E_BAD_MARKIN:
				{
					errorMessage = "The starting time must be greater than zero and less than the ending time.";
					break;
				}

				case NS_E_BAD_MARKOUT:
				{
					errorMessage = "The ending time must be greater than the starting time and less than the file duration.";
					 break;
				}
	
				case NS_E_VIDEODEVICE_BUSY:
				{
					errorMessage = "The video capture device is in use and cannot be opened.";
					break;
				}

				case NS_E_VIDEODRIVER_UNSTABLE:
				{
					errorMessage = "The video capture driver returned an unrecoverable error.";
					break;
				}

				case NS_E_VIDCAPSTARTFAILED:
				{
					errorMessage = "The video capture device did not start.";
					break;
				}

				case NS_E_VIDCAPCREATEWINDOW:
				{
					errorMessage = "The video capture window was not created.";
					break;
				}

				case NS_E_INVALIDCALL_WHILE_ARCHIVAL_RUNNING:
				{
					errorMessage = "The specified operation is not allowed when the file is being archived.";
					break;
				}

				case NS_E_ARCHIVE_FILENAME_NOTSET:
				{
					errorMessage = "The archive file name is not properly specified.";
					break;
				}

				case NS_E_INVALIDCALL_WHILE_ENCODER_STOPPED:
				{
					errorMessage = "The specified operation is not allowed when the encoder engine is not running.";
					break;
				}

				case NS_E_INVALID_INPUTFPS:
				{
					errorMessage = "Inverse telecine cannot be specified when the frame rate does not equal 30 frames per second.";
					break;
				}

				case NS_E_NO_DATAVIEW_SUPPORT:
				{
					errorMessage = "Internal problems are preventing the preview or postview.";
					break;
				}

				case NS_E_CODEC_UNAVAILABLE:
				{
					errorMessage = "One or more required codecs cannot be found.";
					break;
				}

				case NS_E_UNEXPECTED_DISPLAY_SETTINGS:
				{
					errorMessage = "The display size or color setting has changed since the encoding session was defined.";
					break;
				}
				default:
				{
					// Unknown codes are logged but raise no event, so State stays unchanged.
					errorMessage = "no description";
					notify = false;
					break;
				}
			}//switch

			// Any code, known or not, clears the profile Guid and stores the code with its message
			// in LastErrorDescription.
			if (_profile != null) _profile.Guid = Guid.Empty;

			_lastErrorDescription = String.Format("{0} ({1})", hResult, errorMessage);

			Logger.WriteLog(String.Format("error {0} ({1}) in {2}", hResult, errorMessage, _profile.Grabber), Logger.LOG_ERROR);

			if (notify)
				NotifyStateEventListeners(new GrabberStateEventArgs(_profile.Mode, eGrabberState.error, errorMessage));
		}

		private void NotifyStateEventListeners(GrabberStateEventArgs e)
		{
			// The state is stored before the handlers run, so a handler reading State sees the new
			// value; handlers run on the calling thread.
			_state = e.State;

			Logger.WriteLog(String.Format("grabber {0}: {1}", _profile.Grabber, e), Logger.LOG_INTERNAL);

			if(_stateEventHandler != null)
			{
				_stateEventHandler(this, e);
			}
		}

		public static int ExtractProfileBitrate(string profile)
		{
			int ret = -1;

			try
			{
				// Matches "(" followed by digits and " Kbps"; a profile with no match or with
				// several matches keeps the result at -1.
				Regex rex = new Regex(@"\((\d)+ Kbps");

				MatchCollection matches = rex.Matches(profile);

				if (matches.Count == 1)
				{
					foreach (Match match in matches)
					{
						string bitrate = match.Value;
						// "(000 Kbps"

						if (!bitrate.StartsWith("(") || !bitrate.EndsWith(" Kbps")) break;

						// Strips the parenthesis and the unit, e.g. "Video (300 Kbps)" matches
						// "(300 Kbps" and yields 300; a number too large for int throws, is
						// logged, and -1 is returned.
						bitrate = bitrate.Substring(1);
						bitrate = bitrate.Substring(0, bitrate.IndexOf(" Kbps"));
						ret = Int32.Parse(bitrate);

						break;
					}
				}
	
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return ret;
		}

		public static SortedList EnumerateDevices()
		{
			return Capture.EnumerateVideoDevices();
		}

		public string LastErrorDescription { get { return _lastErrorDescription; } }
		public eGrabberState State { get { return _state; } }
		public Guid Guid { get { return _guid; } }
		public int ID { get { return _id; } }

		public FrameStreamQuality FrameStreamQuality
		{
			get
			{
				return _frameEncoder.Quality;
			}
			set
			{
				// A null quality is ignored, and the current one is kept.
				if (null != value) _frameEncoder.Quality = value;
			}
		}

		public Image LastFrame
		{
			get
			{
				// Scales the encoder's last frame to the preview size on each read.
				return Util.Scale(_frameEncoder.LastFrame, _parent.Settings.ClientSettings.PreviewFrameSize.Width, _parent.Settings.ClientSettings.PreviewFrameSize.Height);
			}
		}

		private int GenerateRandomPort()
		{
			// Seeded from the current millisecond; the upper bound of Next is exclusive, so ports
			// range from 30000 to 64999.
			Random random = new Random(DateTime.Now.Millisecond);

			return random.Next(30000, 65000);
		}

		private void OnFrameEncoderStateChanged(object sender, GrabberStateEventArgs e)
		{
			// The archive device reports only errors to listeners, while other devices pass on
			// every state.
			if (ID != SystemDefinitions.FENVIVO_ARCHIVE_DEVICE_ID || e.State == eGrabberState.error)
				NotifyStateEventListeners(e);

			if (eGrabberState.error.Equals(e.State))
			{
				// An error queues a stop; with Restart set, Start then queues another stop and a
				// start with the last direct and transport settings.
				Stop();
				if (e.Restart)
				{
					Logger.WriteLog(String.Format("grabber {0}: restarting {1}", _profile.Grabber, e.Description), Logger.LOG_INTERNAL);
					Start(_direct, _mediaTransport, true);
				}
			}
		}


		private void OnEncoderEvent(object sender, FrameEncoderEventArgs e)
		{
			switch (e.Type)
			{
				case FrameEncoderEventArgs.eType.end_of_stream:
				{
					// End of stream reports the grabber as idle in mobile mode; every other
					// encoder event goes to EncoderEventHandler with this grabber as sender.
					NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.idle));
					NotifyStateEventListeners(new GrabberStateEventArgs(eGrabberMode.mobile, eGrabberState.idle));
					break;
				}

				default:
				{
					if (_encoderEventHandler != null)
					{
						_encoderEventHandler(this, e);
					}

					break;
				}
			}
		}
	}
}
