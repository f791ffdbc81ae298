/*
 * A borderless, topmost form that fades a notification in at the bottom-right corner of the
 * primary screen and fades it out after a delay or on request. Popup loads the background and a
 * type icon, sets the label text, computes the display time and calls ShowWindow. ShowWindow
 * starts a background thread that moves the form and steps its opacity through BeginInvoke. A form
 * timer on the UI thread ends the display; the close button, Escape, Enter and a link click also
 * hide the form. Each ShowWindow aborts the previous fade thread before starting its own.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Resources;

using FenviVo.Generic;
namespace FenviVo.Common
{
	/// <summary>
	/// Notify window,
	/// does not show in the taskbar,
	/// it has been designed to be like a MSN notify window without title bar
	/// </summary>
	public class PopupNotifier : Form
	{
		/// <summary>
		/// Brings the form to the front at the start of a fade-in.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Opacity changes by 5 percent per step, so one fade has 21 steps from 0 to 100.
		/// </summary>
		private const int OPACITY_MODIFICATION_STEP = 5;

		private string _bgImage;

		Thread _thrdPopup;
		/// <summary>
		/// Fade speed in milliseconds. The fade-in sleeps velocity/20 per step, which is 25 ms at
		/// 500, so a fade-in takes about half a second. This value is also added to the display
		/// time.
		/// </summary>
		int _popupVelocity;
		int _displayDuration;

		System.Windows.Forms.Timer _displayControlTimer;

		Notification _notification = null;

		private System.Windows.Forms.Button _btnClose;
		private System.Windows.Forms.Label _lblNotification;
		private System.Windows.Forms.PictureBox _imageHolder;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PopupNotifier()
		{
			_bgImage = "";

			_thrdPopup = null;
			_popupVelocity = 500;
			_displayDuration = Notification.DEFAULT_DURATION;

			_displayControlTimer = null;
			_notification = null;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_displayControlTimer = new System.Windows.Forms.Timer();

			_displayControlTimer.Tick += new EventHandler(OnDisplayControlTimer);

			// The form starts just below the primary screen, fully transparent but visible. Being
			// visible gives it the handle that BeginInvoke needs, while it stays unseen until the
			// first fade.
			Location = new System.Drawing.Point(Location.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom + 1);

			Opacity = 0;
			Visible = true;

		}

		public void Popup(Notification notification)
		{
			_notification = notification;

			_bgImage = Util.WorkingDir + "\\res\\notifier.png";

			try
			{
				System.Drawing.Image img = System.Drawing.Image.FromFile(_bgImage);

				this.BackgroundImage = img;
				Size = new System.Drawing.Size(img.Width, img.Height);
			} 
			catch (Exception)
			{
			}

			// A missing icon file is ignored, and the popup still shows its text (and its link).
			try
			{
				// The link handlers of an earlier popup are taken off first, so a click opens only
				// the current link, once, and other popups have none.
				_imageHolder.MouseHover -= new EventHandler(OnUrlMouseHover);
				_imageHolder.MouseLeave -= new EventHandler(OnUrlMouseLeave);
				_imageHolder.Click -= new EventHandler(OnUrlClick);
				_lblNotification.Click -= new EventHandler(OnUrlClick);
				_lblNotification.MouseHover -= new EventHandler(OnUrlMouseHover);
				_lblNotification.MouseLeave -= new EventHandler(OnUrlMouseLeave);
				switch (_notification.Type)
				{
					case Notification.eType.tError:
						this._imageHolder.Image = System.Drawing.Image.FromFile(Util.WorkingDir + "\\res\\error.png");
						break;
					case Notification.eType.tWarning:
						this._imageHolder.Image = System.Drawing.Image.FromFile(Util.WorkingDir + "\\res\\warning.png");
						break;
					case Notification.eType.tInfo:
						this._imageHolder.Image = System.Drawing.Image.FromFile(Util.WorkingDir + "\\res\\info.png");
						break;
					case Notification.eType.tQuestion:
						this._imageHolder.Image = System.Drawing.Image.FromFile(Util.WorkingDir + "\\res\\question.png");
						break;
                    case Notification.eType.tUrlLink:
						// The inner try keeps a missing link icon from skipping the handler wiring
						// that follows.
						try { this._imageHolder.Image = System.Drawing.Image.FromFile(Util.WorkingDir + "\\res\\url_link.png"); } catch (Exception) {}
						_imageHolder.MouseHover += new EventHandler(OnUrlMouseHover);
						_imageHolder.MouseLeave += new EventHandler(OnUrlMouseLeave);
                        _imageHolder.Click += new EventHandler(OnUrlClick);
						
                        _lblNotification.Click += new EventHandler(OnUrlClick);
						_lblNotification.Font = new System.Drawing.Font(_lblNotification.Font.Name, _lblNotification.Font.Size, System.Drawing.FontStyle.Underline);
						_lblNotification.MouseHover += new EventHandler(OnUrlMouseHover);
						_lblNotification.MouseLeave += new EventHandler(OnUrlMouseLeave);
                        _lblNotification.ForeColor = System.Drawing.Color.Blue;
						break;
				}
			}
			catch (Exception)
			{
			}

			// For tUrlLink the payload must be a UrlLink, and its Text is shown. For the other
			// types the payload must be non-null and is shown through ToString.
			switch (_notification.Type)
			{
				case Notification.eType.tInfo:
				case Notification.eType.tWarning:
				case Notification.eType.tQuestion:
				case Notification.eType.tError:
					this._lblNotification.Text = _notification.Data.ToString();
					break;
				case Notification.eType.tUrlLink:
					this._lblNotification.Text = ((UrlLink)_notification.Data).Text;
					break;

			}

			// The display time is the duration plus the velocity: 5000 + 500 gives 5500 ms. A
			// duration of -1 becomes int.MaxValue, so the popup in effect never times out.
			_displayDuration= -1 == _notification.Duration ? int.MaxValue : _notification.Duration + _popupVelocity;

			SetContent(_notification);

			// The old timer is stopped first, so it cannot hide the new popup while it fades in.
			SetDisplayControlTimer(-1);
			ShowWindow(true);
			SetDisplayControlTimer(_displayDuration);
		}

		public void OnUrlMouseHover(object sender, EventArgs e)
		{
			((Control)sender).Cursor = Cursors.Hand;
		}
		public void OnUrlMouseLeave(object sender, EventArgs e)
		{
			((Control)sender).Cursor = Cursors.Default;
		}
		public void OnUrlClick(object sender, EventArgs e)
		{
            try
			{
				// Opens the link's URL through the shell, then fades the popup out. If the start
				// fails, the popup stays and nothing is reported.
				System.Diagnostics.Process.Start(((UrlLink)_notification.Data).Url);
				Hide();
			}
			catch (Exception)
			{
			}
		}
		public new void Hide()
		{
			if (Opacity > 0)
			{
				ShowWindow(false);
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new ResourceManager(typeof(PopupNotifier));
			this._btnClose = new System.Windows.Forms.Button();
			this._lblNotification = new System.Windows.Forms.Label();
			this._imageHolder = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// _btnClose
			// 
			this._btnClose.BackColor = System.Drawing.Color.Transparent;
			this._btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnClose.ForeColor = System.Drawing.Color.Black;
			this._btnClose.Location = new System.Drawing.Point(307, 11);
			this._btnClose.Name = "_btnClose";
			this._btnClose.Size = new System.Drawing.Size(17, 15);
			this._btnClose.TabIndex = 0;
			this._btnClose.TabStop = false;
			this._btnClose.Text = "X";
			this._btnClose.Click += new System.EventHandler(this.OnBtnClose);
			// 
			// _lblNotification
			// 
			this._lblNotification.BackColor = System.Drawing.Color.Transparent;
			this._lblNotification.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblNotification.Location = new System.Drawing.Point(64, 17);
			this._lblNotification.Name = "_lblNotification";
			this._lblNotification.Size = new System.Drawing.Size(231, 109);
			this._lblNotification.TabIndex = 1;
			this._lblNotification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _imageHolder
			// 
			this._imageHolder.BackColor = System.Drawing.Color.Transparent;
			this._imageHolder.Location = new System.Drawing.Point(11, 18);
			this._imageHolder.Name = "_imageHolder";
			this._imageHolder.Size = new System.Drawing.Size(32, 32);
			this._imageHolder.TabIndex = 2;
			this._imageHolder.TabStop = false;
			// 
			// PopupNotifier
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(329, 137);
			this.Controls.Add(this._imageHolder);
			this.Controls.Add(this._lblNotification);
			this.Controls.Add(this._btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "PopupNotifier";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			this.ResumeLayout(false);

		}
		#endregion


		private void OnBtnClose(object sender, EventArgs e)
		{
			ShowWindow(false);
		}

		private void PopupThreadProc()
		{
			try
			{
				// Bottom-right corner of the primary working area, with a 5 px margin. The form is
				// changed on its own (UI) thread only, so this thread posts each change to it.
				BeginInvoke((MethodInvoker)delegate { Location = new System.Drawing.Point(
					System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - Width - 5,
					System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - Height - 5); });

				// The show flag arrives as the thread name, "True" or "False", which ShowWindow
				// sets.
				bool bShow = Boolean.Parse(Thread.CurrentThread.Name);
				// The fade-out has no delay between steps, so it runs as fast as the changes are
				// posted.
				int iVelocity = bShow ? _popupVelocity / 20 : 0;

				if (bShow)
				{
                    BeginInvoke((MethodInvoker)delegate { try { SetForegroundWindow(Handle); } catch (Exception) {} });
                }

				for (int i = 0; i <= 100; i += OPACITY_MODIFICATION_STEP)
				{
					// At i = 25, opacity is 0.25 when showing and 0.75 when hiding. Because the
					// variable is declared inside the loop, each posted delegate gets its own
					// value.
					double opacity = bShow ? i / 100.0 : 1 - i / 100.0;
					BeginInvoke((MethodInvoker)delegate { Opacity = opacity; });
					System.Threading.Thread.Sleep(iVelocity);
				}
			}
			catch (Exception)
			{
			}
		}

		private void SetDisplayControlTimer(int displayDuration)
		{
            // A duration of zero or less stops the timer instead of starting it.
            if (displayDuration > 0)
			{
				_displayControlTimer.Interval = displayDuration;
				_displayControlTimer.Start();
			}
			else
			{
				_displayControlTimer.Stop();
			}
		}

		private void OnDisplayControlTimer(object sender, EventArgs e)
		{
			_displayControlTimer.Stop();
			ShowWindow(false);
		}

		private void ShowWindow(bool show)
		{
			if (!show)
			{
				// Hiding first cancels any pending display timeout.
				SetDisplayControlTimer(-1);
			}
			try
			{
				if (_thrdPopup != null)
				{
					// A fade that is still running is cut off, and the form is moved back below
					// the screen. The new thread then places it at the corner again.
					_thrdPopup.Abort();
					_thrdPopup = null;

					Location = new System.Drawing.Point(Location.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom + 1);
				}

			}
			catch (Exception)
			{
			}

			_thrdPopup = new Thread(new ThreadStart(PopupThreadProc));
			_thrdPopup.Name = show.ToString();
			_thrdPopup.Start();
		}

		/// <summary>
		/// A hook for subclasses, called after the text is set and before the popup shows; it does
		/// nothing here.
		/// </summary>
		protected virtual void SetContent(Notification notification)
		{
		}

		public string BgImage
		{
			get { return _bgImage; }
			set { _bgImage = value; }
		}

		public int PopupVelocity
		{
			get { return _popupVelocity; }
			set { _popupVelocity = value; }
		}

		public Notification Notification { get { return _notification; } }

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{ 
				case Keys.Escape:
					ShowWindow(false);
					break;
				case Keys.Enter:
					ShowWindow(false);
					break;
			}
		}

	}
}
