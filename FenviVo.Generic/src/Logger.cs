/*
 * Asynchronous logger kept as one static instance. OpenLog builds it, closing any previous one,
 * and the static WriteLog overloads stamp each message with the caller's thread and time, then
 * queue it. A below-normal-priority thread dequeues messages and drops those whose type bits miss
 * the current mask. It formats the rest, trims the file when it grows too large, and writes to
 * standard output, the log file and the optional ILogConsole. CloseLog queues a quit message and
 * waits for that thread; before OpenLog every static member does nothing or returns 0 or null.
 */
using System;
using System.Threading;
using System.Text;
using System.IO;

using FenviVo.Threading;

namespace FenviVo.Generic
{
	public class Logger
	{
		#region Log types

		/// <summary>
		/// Log types are single bits so they can be OR-ed into the mask held in Type; a message is
		/// written when its bits overlap the mask.
		/// </summary>
		public const UInt64 LOG_ERROR			= 1;

		public const UInt64 LOG_NET_OUT			= 2;		/* for debug */
		public const UInt64 LOG_NET_IN			= 4;		/* for debug */
		public const UInt64 LOG_INTERNAL		= 8;		/* for debug */

		public const UInt64 LOG_HARDWARE		= 16;		/* for debug */
		public const UInt64 LOG_UI				= 32;		/* for debug */
		public const UInt64 LOG_UI_CALLBACK		= 64;
		public const UInt64 LOG_NET_CONTROL		= 128;		/* for debug */
		public const UInt64 LOG_ALL				= 0xFFFFFFFFFFFFFFFF;
		#endregion
		/// <summary>
		/// Once the file reaches 100,000,000 bytes, ReduceLogFile keeps only its last 10,000 bytes.
		/// </summary>
		private	const	int MAX_FILE_SIZE       = 100000000;
		private	const	int FILE_SIZE_AFTER_SIZE_REDUCING = 10000;
		private UInt64 _logType;
		private string _logFilePath;
		private TextWriter _syncStreamWriter;

		/// <summary>
		/// Runs on the logging thread before each line is written. The writer is closed first so
		/// the file can be opened for reading, then recreated holding just the tail, after which an
		/// appending writer is opened again. No trimming happens while no writer is open.
		/// </summary>
		private void ReduceLogFile()
		{
			try
			{
				FileInfo fi = new FileInfo(_logFilePath);

				if( fi.Length >= MAX_FILE_SIZE )
				{
					if( _syncStreamWriter != null )
					{
						_syncStreamWriter.Close();
						_syncStreamWriter = null;

						BinaryReader reader = new BinaryReader(new FileStream(_logFilePath, FileMode.Open));
						reader.BaseStream.Seek(fi.Length - FILE_SIZE_AFTER_SIZE_REDUCING, SeekOrigin.Begin);

						byte[] buffer = reader.ReadBytes(FILE_SIZE_AFTER_SIZE_REDUCING);
						reader.Close();
            
						BinaryWriter writer = new BinaryWriter(new FileStream(_logFilePath, FileMode.Create));
						writer.Write(buffer);
						writer.Close();

						_syncStreamWriter = 
							TextWriter.Synchronized(
							new StreamWriter(_logFilePath, true, Encoding.UTF8));
					}
				}
			}
			catch (Exception e)
			{
				if (_console != null)
				{
					// lock(this) serializes these console lines with the constructor's error
					// output.
					lock(this)
					{
						string txt = "[" + System.DateTime.Now.ToString() + "]" + "  " + e.Message;
						_console.WriteLine(txt);
					}
				}
				// The writer closed above opens again, else no later line would reach the file.
				if (_syncStreamWriter == null)
				{
					try { _syncStreamWriter = TextWriter.Synchronized(new StreamWriter(_logFilePath, true, Encoding.UTF8)); } catch (Exception) {}
				}
			}
		}

		private Thread _thrdMain = null;
		private ThreadQueue _mainThreadQueue = null;
		private ILogConsole _console = null;

		private Logger(string logFilePath, ILogConsole console)
		{
			_logType = LOG_ALL;
			_logFilePath = logFilePath;
			_console = console;
			try
			{
				// If the file cannot be opened the writer stays null, and messages still reach
				// standard output and the console.
				_syncStreamWriter=TextWriter.Synchronized(File.AppendText(_logFilePath ));
			}
			catch (Exception e)
			{
				try
				{
					if (_console != null)
					{
						lock(this)
						{
							string txt = "[" + System.DateTime.Now.ToString() + "]" + "  " + e.Message;
							_console.WriteLine(txt);
						}
					}
				}
				catch (Exception)
				{
				}
			}

			// The thread starts last, after the queue exists, since MainThreadProc reads from it
			// at once.
			_thrdMain = new Thread(new ThreadStart(MainThreadProc));
			_thrdMain.Priority = ThreadPriority.BelowNormal;
			_mainThreadQueue = new ThreadQueue(_thrdMain);
			_thrdMain.Start();
		}
		private static Logger _this = null;
		public static ILogConsole Console
		{
			get
			{
				if (_this == null) return null;
				return _this._console;
			}
			set
			{
				if (_this != null) _this._console = value;
			}
		}

		#region Main Thread
		private class MainThreadMessage : ThreadMessage
		{
			public const uint TM_WRITE	= 1001;
			
			private string _thread = "";
			private string _message = "";
			private UInt64 _logType = 0;
			/// <summary>
			/// Set when the message is created on the calling thread, so the timestamp shows when
			/// WriteLog was called, not when the line was written.
			/// </summary>
			private DateTime _time = System.DateTime.Now;

			public MainThreadMessage(UInt32 id)
				: base(id)
			{
			}

			public MainThreadMessage(uint id, string thread, string message, UInt64 logType)
				: base(id)
			{
				_thread = thread;
				_message = message;
				_logType = logType;
			}

			public System.DateTime	Time { get { return _time; } }
			public string Thread { get { return _thread; } }
			public string Message { get { return _message; } }
			public UInt64 LogType { get { return _logType; } }
		}
		private void MainThreadProc()
		{
			ThreadMessage tm = null;
			// Loops while Dequeue returns true; message IDs other than TM_WRITE are ignored.
			while(_mainThreadQueue.Dequeue(ref tm))
			{
				switch(tm.ID)
				{
					case MainThreadMessage.TM_WRITE:
						try
						{
							// Filtering happens here, not in Write, so a change to Type also
							// affects messages already queued. Example: mask LOG_ERROR | LOG_UI =
							// 33 and a LOG_NET_IN (4) message give 33 & 4 = 0, so it is dropped.
							if ((_logType & ((MainThreadMessage)tm).LogType) > 0)
							{
								// Pads milliseconds to width 3, then turns spaces into zeros: 7
								// becomes "  7" and then "007".
								string strMillisecond = string.Format("{0,3:G}", 
										((MainThreadMessage)tm).Time.Millisecond).Replace(" ", "0");
								// Produces "[time.mmm] thread<TAB>message", with "### " before the
								// message when the LOG_ERROR bit is set; the thread text is
								// right-aligned to width 3.
								string s = 
									string.Format("[{0}.{1}] {2,3:G}\t{3}{4}", 
									((MainThreadMessage)tm).Time,
									strMillisecond,
									((MainThreadMessage)tm).Thread,
									((LOG_ERROR & ((MainThreadMessage)tm).LogType)>0? "### ":""),										
									((MainThreadMessage)tm).Message);

								ReduceLogFile();
								System.Console.WriteLine(s);
							
								if (_syncStreamWriter != null)
								{
									_syncStreamWriter.WriteLine(s);
									// Flushing every line keeps the file current even if the
									// process ends without CloseLog.
									_syncStreamWriter.Flush();
								}
								if (_console != null)
								{
									_console.WriteLine(s);
								}
							}
						}
						catch (Exception)
						{
						}
						break;
				}
			}
		}
		#endregion

		/// <summary>
		/// The caller is identified by the hash code of its Thread object.
		/// </summary>
		private void Write(string txt, UInt64 logType)
		{
			_mainThreadQueue.Enqueue(new MainThreadMessage(MainThreadMessage.TM_WRITE, 
								System.Threading.Thread.CurrentThread.GetHashCode().ToString(), txt, logType));
		}
		public static UInt64 Type
		{
			get { return (_this != null)? _this._logType : 0; }
			set { if (_this != null) _this._logType = value; }
		}

		public static String FilePath
		{
			get { return (_this != null)? _this._logFilePath : null; }
		}

		private void Close()
		{
			_mainThreadQueue.Enqueue(new MainThreadMessage(ThreadMessage.TM_QUIT));
			// Join blocks until MainThreadProc returns, so the writer is closed only once that
			// thread no longer uses it.
			_thrdMain.Join();
			if (_syncStreamWriter != null)
				_syncStreamWriter.Close();
			_console = null;
		}
		
		public static void CloseLog()
		{
			if (_this != null)
			{
				_this.Close();
			}
		}

		public static void OpenLog(string logFilePath, ILogConsole console)
		{
			if (_this != null)
			{
				_this.Close();
			}
			// Each call starts a new logging thread and file writer.
			_this = new Logger(logFilePath, console);
		}

		public static void WriteLog(string txt, UInt64 logType)
		{
			if (_this != null)
			{
				_this.Write(txt, logType);
			}
		}

		public static void WriteLog(string txt)
		{
			WriteLog(txt, LOG_ALL);
		}
		
		/// <summary>
		/// Substitutes {0}, {1}, ... by plain text replacement, not string.Format, so stray braces
		/// never throw. A null argument leaves its token, and replacements run in index order, so
		/// text inserted for {0} that contains "{1}" is replaced in turn. Example: "a {0} b {1}"
		/// with 5 and null gives "a 5 b {1}".
		/// </summary>
		public static void WriteLog(string txt, UInt64 logType, params object[] args)
		{
			if (_this != null)
			{
				if (args != null && args.Length > 0)
				{
					for(int idx=0; idx<args.Length; idx++)
					{
						try
						{
							if (args[idx] != null)
							{
								string argKey = '{' + idx.ToString() + '}';
								txt = txt.Replace(argKey, args[idx].ToString());
							}
						}
						catch (Exception)
						{
						}
					}
				}
				_this.Write(txt, logType);
			}
		}
		
		/// <summary>
		/// Same substitution as the overload above, logged as LOG_ALL so it passes any nonzero
		/// mask.
		/// </summary>
		public static void WriteLog(string txt, params object[] args)
		{
			if (_this != null)
			{
				if (args != null && args.Length > 0)
				{
					for(int idx=0; idx<args.Length; idx++)
					{
						try
						{
							if (args[idx] != null)
							{
								string argKey = '{' + idx.ToString() + '}';
								txt = txt.Replace(argKey, args[idx].ToString());
							}
						}
						catch (Exception)
						{
						}
					}
				}
				_this.Write(txt, LOG_ALL);
			}
		}
	}
}
