/*
 * Plays a capture file frame by frame in a form that has a picture area, five transport buttons, a
 * position slider and a status bar. Play opens the file through the reader and starts
 * ReaderThreadProc on its own thread. That thread reads one frame per loop, hands it to the UI
 * thread through SetImage and ShowImage, then sleeps for a time that depends on the state. The
 * shared _state field is written through SetState, which interrupts the thread's sleep and posts
 * ShowState to refresh the buttons and status bar. The thread ends when a frame cannot be read or
 * decoded, then clears the picture and sets the stopped state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;

using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Viewer
{
    public class MainFrame : Form
	{	
		private MainMenu mainMenu1;
		private MenuItem _menuItemFile;
		private MenuItem _menuItemOpen;
		private MenuItem menuItem1;
		private MenuItem _menuItemAbout;
		private MenuItem menuItem2;
		private MenuItem _menuItemExit;

		/// <summary>
		/// Path of the capture file to play; while it is empty, Play does nothing.
		/// </summary>
		private string _file = "";

		private CaptureFileReader _reader = null;

		private Renderer _renderer = null;

		private GradientButton	_btnPlay = null;
		private GradientButton	_btnStop = null;
		private GradientButton	_btnPause = null;
		private GradientButton	_btnForward = null;
		private GradientButton	_btnRewind = null;

		/// <summary>
		/// Shared by the UI thread and the playback thread; SetState is the only place that assigns
		/// it, and the playback loop reads it again on each pass.
		/// </summary>
		private eState _state = eState.stopped;

		/// <summary>
		/// The current playback thread, kept after it ends so that Play can join it before starting
		/// the next one.
		/// </summary>
		private Thread		_runner = null;

		private StatusBar			_statusBar = null;
		private StatusBarPanel		_statusBarPanelMsg = null;
		private StatusBarPanel		_statusBarPanelCurrent = null;
		private StatusBarPanel		_statusBarPanelDuration = null;
		private StatusBarPanel		_statusBarPanelDate = null;
		private StatusBarPanel		_statusBarPanelForwardRewindCoef = null;

		/// <summary>
		/// Forward and Rewind toggle between these two values; together with the frame rate, they
		/// set how far each step jumps and how long it sleeps.
		/// </summary>
		private const int			NORMAL_FORWARD_REWIND_COEF = 128;
		private const int			HIGH_FORWARD_REWIND_COEF = 256;
		private int					_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;

		private TrackBar			_slider = null;

		private PopupNotifier		_notifier = null;

		private System.ComponentModel.Container components = null;

		public MainFrame(string file)
		{		
			InitializeComponent();
			
			_notifier = new PopupNotifier();

			_renderer = new Renderer();
			_renderer.Location = new Point(8, 8);
			_renderer.KeyDown += new KeyEventHandler(OnKeyDown);
			_renderer.KeyUp += new KeyEventHandler(OnKeyUp);
			_renderer.KeyPress += new KeyPressEventHandler(OnKeyPressed);
			Controls.Add(_renderer);

			int left = _renderer.Location.X;
			int top = _renderer.Location.Y + _renderer.Height + 8;

			int x, y;
			int size = 48;
			int padding = 8;
			
			x = left;
			y = top;

			// The buttons form one row under the renderer, in the order rewind, pause, play, stop,
			// forward. Each is 64 wide with a gap of 8, so x moves 72 per button and twice the
			// button's default height.
			_btnRewind = new GradientButton("", Color.Empty);
			_btnRewind.Size = new Size(64, _btnRewind.Height * 2);
			_btnRewind.Click += new EventHandler(OnBtnRewind);
			_btnRewind.Location = new Point(x, y);
			Controls.Add(_btnRewind);

			x += _btnRewind.Width + padding;

			_btnPause = new GradientButton("", Color.Empty);
			_btnPause.Size = new Size(64, _btnPause.Height * 2);
			_btnPause.Click += new EventHandler(OnBtnPause);
			_btnPause.Location = new Point(x, y);
			Controls.Add(_btnPause);

			x += _btnPause.Width + padding;
			
			_btnPlay = new GradientButton("", Color.Empty);
			_btnPlay.Size = new Size(64, _btnPlay.Height * 2);
			_btnPlay.Click += new EventHandler(OnBtnPlay);
			_btnPlay.Location = new Point(x, y);
			Controls.Add(_btnPlay);

			x += _btnPlay.Width + padding;

			_btnStop = new GradientButton("", Color.Empty);
			_btnStop.Size = new Size(64, _btnStop.Height * 2);
			_btnStop.Click += new EventHandler(OnBtnStop);
			_btnStop.Location = new Point(x, y);
			Controls.Add(_btnStop);
			
			x += _btnStop.Width + padding;

			_btnForward = new GradientButton("", Color.Empty);
			_btnForward.Size = new Size(64, _btnForward.Height * 2);
			_btnForward.Click += new EventHandler(OnBtnForward);
			_btnForward.Location = new Point(x, y);
			Controls.Add(_btnForward);
					
			x += _btnForward.Width + padding;

			// Each image is loaded from res under the working directory and scaled to 48. A
			// missing or unreadable file leaves that button without the image.
			try { _btnPlay.Image = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\play.png"), size); } catch(Exception ex) {}
			try { _btnPlay.DisabledImage = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\play_dis.png"), size); } catch(Exception ex) {}
			
			try { _btnStop.Image = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\stop.png"), size); } catch(Exception ex) {}
			try { _btnStop.DisabledImage = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\stop_dis.png"), size); } catch(Exception ex) {}
			
			try { _btnPause.Image = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\pause.png"), size); } catch(Exception ex) {}
			try { _btnPause.DisabledImage = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\pause_dis.png"), size); } catch(Exception ex) {}
			
			try { _btnForward.Image = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\fw.png"), size); } catch(Exception ex) {}
			try { _btnForward.DisabledImage = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\fw_dis.png"), size); } catch(Exception ex) {}
			
			try { _btnRewind.Image = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\rev.png"), size); } catch(Exception ex) {}
			try { _btnRewind.DisabledImage = ImageScaler.ScaleImage(System.Drawing.Image.FromFile(Util.WorkingDir + @"\res\rev_dis.png"), size); } catch(Exception ex) {}

			_slider = new TrackBar();
			// The slider sits 5 below the buttons and spans from the left edge of rewind to the
			// right edge of forward.
			_slider.Location = new Point(_btnRewind.Location.X, _btnRewind.Location.Y + _btnRewind.Height + 5);
			_slider.Size = new Size(_btnForward.Location.X + _btnForward.Width - _btnRewind.Location.X, _slider.Size.Height);
			_slider.TickStyle = TickStyle.None;
			_slider.Scroll += new EventHandler(OnSliderScroll);
			Controls.Add(_slider);

			_statusBarPanelMsg = new StatusBarPanel();
			// The message panel stretches to fill the bar; the current time, duration, date and
			// speed panels after it size to their text.
			_statusBarPanelMsg.AutoSize = StatusBarPanelAutoSize.Spring;
			_statusBar.Panels.Add(_statusBarPanelMsg);

			_statusBarPanelCurrent = new StatusBarPanel();
			_statusBarPanelCurrent.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelCurrent);

			_statusBarPanelDuration = new StatusBarPanel();
			_statusBarPanelDuration.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelDuration);

			_statusBarPanelDate = new StatusBarPanel();
			_statusBarPanelDate.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelDate);
			
			_statusBarPanelForwardRewindCoef = new StatusBarPanel();
			_statusBarPanelForwardRewindCoef.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelForwardRewindCoef);		

			_file = file;

			// Runs before _reader exists. This is possible because the stopped status only clears
			// text and never reads the reader. It also makes Play below take the branch that opens
			// the file.
			SetState(eState.stopped);

			_reader = new CaptureFileReader();

			// Play may start the playback thread before Application.Run shows the window; with the
			// handle made here, that thread already posts its display to this thread.
			CreateHandle();

			Play();
		}

		private void OnBtnPlay(object sender, EventArgs e)
		{
			Play();
		}

		private void OnBtnStop(object sender, EventArgs e)
		{
			Stop();
		}

		private void OnBtnPause(object sender, EventArgs e)
		{
			// While stopped there is no running loop to pause, so the click is ignored.
			if(_state != eState.stopped)
				SetState(eState.paused);
		}

		private void OnBtnForward(object sender, EventArgs e)
		{
			Forward();
		}

		/// <summary>
		/// From stopped, nothing happens. If already forwarding, the speed toggles between 128 and
		/// 256. From any other state, the state switches to forwarding; coming from rewinding keeps
		/// the current speed, because ShowState resets it only for playing, stopped and paused.
		/// </summary>
		private void Forward()
		{
			switch(_state)
			{
			case eState.stopped:
				break;
			case eState.forwarding:
				switch(_forwardRewindCoef)
				{
				case NORMAL_FORWARD_REWIND_COEF:
					_forwardRewindCoef = HIGH_FORWARD_REWIND_COEF;
					break;

				case HIGH_FORWARD_REWIND_COEF:
					_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
					break;
				}
				break;
			default:
				SetState(eState.forwarding);
				break;
			}
		}

		private void OnBtnRewind(object sender, EventArgs e)
		{
			Rewind();
		}
		
		/// <summary>
		/// Mirrors Forward for rewinding: a second press toggles the speed, and coming from
		/// forwarding keeps it.
		/// </summary>
		private void Rewind()
		{
			switch(_state)
			{
			case eState.stopped:
				break;
			case eState.rewinding:
				switch(_forwardRewindCoef)
				{
				case NORMAL_FORWARD_REWIND_COEF:
					_forwardRewindCoef = HIGH_FORWARD_REWIND_COEF;
					break;

				case HIGH_FORWARD_REWIND_COEF:
					_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
					break;
				}
				break;
			default:
				SetState(eState.rewinding);
				break;
			}
		}

		/// <summary>
		/// When stopped, opens _file and starts a new playback thread. In any other state, it only
		/// sets playing, which wakes a paused or fast-moving thread.
		/// </summary>
		private void Play()
		{
			string title;

			if(_state == eState.stopped)
			{	
				if(_file.Length > 0)
				{
					// The last playback thread ends first: it would read the reopened file, and its
					// final clear and stop would reset the new playback.
					if(_runner != null)
						_runner.Join();

					if(_reader.Start(_file))
					{
						// Building a Settings object loads viewer.xml, and setting DefaultDir
						// writes it back at once.
						new Settings("").DefaultDir = ExtractDir(_file);

						// Keeps the text after the last backslash and drops a ".lsm" ending, so
						// "C:\rec\cam1.lsm" gives the title "cam1".
						title = (_file.LastIndexOf("\\") >= 0) ? _file.Substring(_file.LastIndexOf("\\") + 1, _file.Length - _file.LastIndexOf("\\") - 1) : _file;
						
						if(title.EndsWith(".lsm"))
							title = title.Substring(0, title.Length - ".lsm".Length);

						Text = string.Format("FenviVo Viewer - {0}", title);

						_slider.Minimum = 0;
						// The slider range is the file's frame count, cast to int.
						_slider.Maximum = (int)(_reader.FramesCount);

						_runner = new Thread(new ThreadStart(ReaderThreadProc));
						_runner.Start();
					}
					else
					{
						_notifier.Popup(new Notification(string.Format("Invalid file.\n({0})", (_file.LastIndexOf("\\") >= 0) ? _file.Substring(_file.LastIndexOf("\\") + 1, _file.Length - _file.LastIndexOf("\\") - 1) : _file), Notification.DEFAULT_DURATION, Notification.eType.tError));
					}
				}
			}
			else
			{
				SetState(eState.playing);
			}
		}

		private void ResumeRunner()
		{
			if(_runner != null)
			{
				// A thread not asleep yet takes the interrupt at its next sleep or wait.
				if(_runner != Thread.CurrentThread)
					_runner.Interrupt();
			}
		}

		/// <summary>
		/// Stops the reader, then sets stopped, which interrupts the thread's sleep. The thread's
		/// loop has no stopped case, so it reads again at once; it ends only when SetImage returns
		/// false.
		/// </summary>
		private void Stop()
		{
			if(_reader != null)
				_reader.Stop();

			SetState(eState.stopped);			
		}

		/// <summary>
		/// Each pass picks a direction and, when moving fast, jumps CurrentFrame ahead or back,
		/// shows one frame, then waits. For example, when playing at 25 frames per second, it
		/// sleeps 1000 / 25 = 40 ms.
		/// </summary>
		private void ReaderThreadProc()
		{
			eDirection direction = eDirection.next;

			SetState(eState.playing);

			try
			{
				while(true)
				{
					direction = eDirection.next;

					switch(_state)
					{
					case eState.playing:
						direction = eDirection.next;
						break;
					
					case eState.forwarding:
						// Jumps only when FrameRate × coefficient passes 1000, more than one frame
						// per millisecond. At 25 fps and 128, 3200 > 1000, so it skips 128 / 25 =
						// 5 frames and sleeps 1000 / 3200 = 0 ms; at 256 it skips 10. At 5 fps,
						// 640 stays under 1000, so there is no jump and the sleep is 1 ms.
						if(_reader.FrameRate * _forwardRewindCoef > 1000)
							_reader.CurrentFrame += (ulong)_forwardRewindCoef / (ulong)_reader.FrameRate;

						direction = eDirection.next;
						
						break;
					
					case eState.rewinding:
						// CurrentFrame is a ulong, and the jump is subtracted before the previous
						// frame is read.
						if(_reader.FrameRate * _forwardRewindCoef > 1000)
							_reader.CurrentFrame -= (ulong)_forwardRewindCoef / (ulong)_reader.FrameRate;

						direction = eDirection.prev;
						
						break;
					}

					// A missing or undecodable frame is the only way out of the loop, apart from
					// an exception.
					if(!SetImage(direction))
						break;

					try
					{
						switch(_state)
						{
						case eState.playing:
							Thread.Sleep(1000 / _reader.FrameRate);
							break;
						
						case eState.paused:
							// A pause sleeps until ResumeRunner interrupts it; the
							// ThreadInterruptedException is swallowed here and the loop continues
							// in the new state.
							// The state is also checked every 100 ms.
							while(_state == eState.paused)
								Thread.Sleep(100);
							break;
						
						case eState.forwarding:
						case eState.rewinding:
							Thread.Sleep(1000 / (_reader.FrameRate * _forwardRewindCoef));
							break;
						}
					}
					catch(Exception) 
					{ 
					}
				}
			}
			catch(Exception)
			{
			}

			// Once the loop ends, the cleared picture is posted to the UI thread, then the stopped
			// state resets the buttons and hides the slider.
			OnUIThread(delegate { _renderer.SetImage(null); });

			SetState(eState.stopped);
		}

		private enum eDirection
		{
			prev = 0,
			next,
		}
		
		/// <summary>
		/// Reads the previous or next frame from the reader and decodes it into an image. It
		/// returns false when there is no data or no image. It is called both from the playback
		/// thread and from Scroll on the UI thread, which takes the direct ShowImage path.
		/// </summary>
		private bool SetImage(eDirection dir)
		{
			byte[] data = null;		
			System.Drawing.Image image;

			switch(dir)
			{
			case eDirection.prev:
				data = _reader.ReadPrev();
				break;
			case eDirection.next:
				data = _reader.ReadNext();
				break;
			}

			if(data == null)
				return false;
			
			image = Util.ByteArray2Image(data);

			if(image == null) 
				return false;

			// The playback thread waits until the UI thread has shown the frame: frames posted
			// faster than it shows them filled its queue, and clicks and repaints waited behind
			// them. A state change that interrupts the wait leaves playback running.
			if(InvokeRequired)
			{
				try { Invoke(new MethodInvoker(delegate { ShowImage(image); })); } catch(ThreadInterruptedException) {}
			}
			else
			{
				ShowImage(image);
			}

			return true;
		}

		/// <summary>
		/// Mono's controls may only be touched from the UI thread, so the playback thread posts
		/// the cleared picture, status bar and buttons to it; on the UI thread show runs at once.
		/// </summary>
		private void OnUIThread(MethodInvoker show)
		{
			if(InvokeRequired)
			{
				try { BeginInvoke(show); } catch(Exception) {}
			}
			else
			{
				show();
			}
		}

		private void ShowImage(System.Drawing.Image image)
		{
			// The frame is scaled to the renderer's size before display.
			_renderer.SetImage(Util.Scale(image, _renderer.Width, _renderer.Height));

			// A file whose frame count was never written has a range of 0, so the slider stays put.
			try { _slider.Value = (int)_reader.CurrentFrame; } catch(Exception) {}

			SetStatusMessage();
		}

		/// <summary>
		/// Fills the status panels from the reader; if any step throws, the remaining panels keep
		/// their earlier text. Stopped clears only the message and current time, so duration and
		/// date stay.
		/// </summary>
		private void SetStatusMessage()
		{
			if(_state == eState.stopped)
			{
				_statusBarPanelCurrent.Text = "";
				_statusBarPanelMsg.Text = "";
			}
			else
			{
				DateTime date;

				try
				{
					// Capitalises the state name, so forwarding shows as "Forwarding".
					_statusBarPanelMsg.Text = _state.ToString().Substring(0, 1).ToUpper() + _state.ToString().Substring(1, _state.ToString().Length - 1);	
					// The position is CurrentFrame / FrameRate seconds; frame 750 at 25 fps shows
					// 30 s. The date panel adds the same offset to the file's creation time.
					_statusBarPanelCurrent.Text = string.Format("{0}", Util.FormatTimeSpan(TimeSpan.FromSeconds(_reader.CurrentFrame * 1.0 / _reader.FrameRate)));
					_statusBarPanelDuration.Text = string.Format("{0}", Util.FormatTimeSpan(_reader.Duration));
					
					date = _reader.CreationTime;
					_statusBarPanelDate.Text = date.Add(TimeSpan.FromSeconds(_reader.CurrentFrame * 1.0 / _reader.FrameRate)).ToString();
				}
				catch(Exception e)
				{
				}
			}

			switch(_state)
			{
			case eState.forwarding:
			case eState.rewinding:
				switch(_forwardRewindCoef)
				{
				case NORMAL_FORWARD_REWIND_COEF:
					_statusBarPanelForwardRewindCoef.Text = "";
					break;

				// "High" appears only while forwarding or rewinding at 256.
				case HIGH_FORWARD_REWIND_COEF:
					_statusBarPanelForwardRewindCoef.Text = "High";
					break;
				}
				break;
			default:
				_statusBarPanelForwardRewindCoef.Text = "";
				break;
			}
		}

		/// <summary>
		/// The state is stored before the interrupt, so the woken thread already sees the new
		/// value. From the playback thread, ShowState is posted and shows whatever state is current
		/// when it runs.
		/// </summary>
		private void SetState(eState state)
		{
			_state = state;

			ResumeRunner();

			// From the playback thread the UI thread shows the state current then.
			OnUIThread(new MethodInvoker(ShowState));
		}

		/// <summary>
		/// Enables the buttons that make sense in each state; the button for the current action is
		/// disabled. Playing, stopped and paused reset the speed to normal; forwarding and
		/// rewinding keep it. Stopped also zeroes and hides the slider.
		/// </summary>
		private void ShowState()
		{
			switch(_state)
			{
			case eState.playing:
				_btnPlay.Enabled = false;
				_btnStop.Enabled = true;
				_btnPause.Enabled = true;
				_btnForward.Enabled = true;
				_btnRewind.Enabled = true;
				_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
				_slider.Visible = true;
				break;
			
			case eState.stopped:
				_btnPlay.Enabled = true;
				_btnStop.Enabled = false;
				_btnPause.Enabled = false;
				_btnForward.Enabled = false;
				_btnRewind.Enabled = false;
				_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
				_slider.Value = 0;
				_slider.Visible = false;
				break;
			
			case eState.paused:
				_btnPlay.Enabled = true;
				_btnStop.Enabled = true;
				_btnPause.Enabled = false;
				_btnForward.Enabled = true;
				_btnRewind.Enabled = true;
				_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
				_slider.Visible = true;
				break;
			
			case eState.forwarding:
				_btnPlay.Enabled = true;
				_btnStop.Enabled = true;
				_btnPause.Enabled = true;
				_btnForward.Enabled = true;
				_btnRewind.Enabled = true;
				_slider.Visible = true;
				break;
			
			case eState.rewinding:
				_btnPlay.Enabled = true;
				_btnStop.Enabled = true;
				_btnPause.Enabled = true;
				_btnForward.Enabled = true;
				_btnRewind.Enabled = true;
				_slider.Visible = true;
				break;
			}

			SetStatusMessage();
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Playback is stopped before the components are released.
				Stop();

				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainFrame));
			this._statusBar = new System.Windows.Forms.StatusBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this._menuItemFile = new System.Windows.Forms.MenuItem();
			this._menuItemOpen = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this._menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this._menuItemExit = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// _statusBar
			// 
			this._statusBar.Location = new System.Drawing.Point(0, 392);
			this._statusBar.Name = "_statusBar";
			this._statusBar.ShowPanels = true;
			this._statusBar.Size = new System.Drawing.Size(368, 22);
			this._statusBar.SizingGrip = false;
			this._statusBar.TabIndex = 0;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this._menuItemFile,
																					  this.menuItem1});
			// 
			// _menuItemFile
			// 
			this._menuItemFile.Index = 0;
			this._menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this._menuItemOpen,
																						  this.menuItem2,
																						  this._menuItemExit});
			this._menuItemFile.Text = "&File";
			// 
			// _menuItemOpen
			// 
			this._menuItemOpen.Index = 0;
			this._menuItemOpen.Text = "&Open";
			this._menuItemOpen.Click += new System.EventHandler(this.OnMenuOpen);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this._menuItemAbout});
			this.menuItem1.Text = "&Help";
			// 
			// _menuItemAbout
			// 
			this._menuItemAbout.Index = 0;
			this._menuItemAbout.Text = "&About";
			this._menuItemAbout.Click += new System.EventHandler(this.OnMenuAbout);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// _menuItemExit
			// 
			this._menuItemExit.Index = 2;
			this._menuItemExit.Text = "&Exit";
			this._menuItemExit.Click += new System.EventHandler(this.OnMenuExit);
			// 
			// MainFrame
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(368, 414);
			this.Controls.Add(this._statusBar);
			this.ForeColor = System.Drawing.SystemColors.WindowText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "MainFrame";
			this.Text = "FenviVo Viewer";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Playing is 0, so _state is set to stopped explicitly when declared.
		/// </summary>
		private enum eState
		{
			playing = 0,
			stopped,
			paused,
			forwarding,
			rewinding,
		}
		
		/// <summary>
		/// Registers the media file association, then runs the form; the first argument, if
		/// present, is the file played on start.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			FenviVo.Common.SystemDefinitions.CreateMediaFileAssociation();
			
			if(args.Length > 0)
				Application.Run(new MainFrame(args[0]));
			else
				Application.Run(new MainFrame(""));
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
		}
		
		private void OnKeyPressed(object sender, KeyPressEventArgs e)
		{
		}

		private void OnSliderScroll(object sender, EventArgs e)
		{
			Scroll((ulong)_slider.Value);
		}

		/// <summary>
		/// Pauses the playback thread, moves the reader to the chosen frame and shows a frame from
		/// there on the UI thread. It then restores the previous state, which wakes the thread
		/// again. If the state was already paused, it stays paused.
		/// </summary>
		private void Scroll(ulong frame)
		{
			eState		oldState = _state;

			if(oldState != eState.paused)
				SetState(eState.paused);

			_reader.CurrentFrame = frame;
			SetImage(eDirection.next);

			if(oldState != eState.paused)
				SetState(oldState);

			SetStatusMessage();
		}

		private void OnMenuOpen(object sender, EventArgs e)
		{
			OpenFileDialog openFileDlg = new OpenFileDialog();

			openFileDlg.Multiselect = false;
			openFileDlg.InitialDirectory = (new Settings("")).DefaultDir;
			openFileDlg.Filter = string.Format("FenviVo Media files (*.{0})|*.{0}", SystemDefinitions.FENVIVO_MEDIA_FILE_EXT);
			openFileDlg.RestoreDirectory = true;

			if(openFileDlg.ShowDialog() == DialogResult.OK)
			{
				if(openFileDlg.FileName.Length > 0)
				{
					// Stop comes first so that Play sees the stopped state and opens the new file;
					// Play then joins the old thread.
					Stop();

					_file = openFileDlg.FileName;

					Play();

				}
			}
		}

		/// <summary>
		/// Returns the part before the last backslash, so "C:\rec\cam1.lsm" gives "C:\rec". A path
		/// with no backslash, or one only at the start, gives "".
		/// </summary>
		private string ExtractDir(string path)
		{
			if(path.LastIndexOf("\\") > 0)
				return path.Substring(0, path.LastIndexOf("\\"));
			else
				return "";
		}

		private void OnMenuAbout(object sender, EventArgs e)
		{
			AboutDlg dlg = new AboutDlg("FenviVo Media Viewer");
			dlg.ShowDialog(this);
		}

		private void OnMenuExit(object sender, EventArgs e)
		{
			Application.Exit();
		}
    }
}
