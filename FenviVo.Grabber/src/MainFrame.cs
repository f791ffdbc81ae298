/*
 * A Windows Forms main window that sits in the notification area, turns state and notification
 * events from a shared GrabControl into UI changes, and forwards user actions back to that
 * control. Load obtains the control singleton and subscribes to its events, and Shown then calls
 * Init. Events raised off the UI thread are marshalled with BeginInvoke into
 * ProcessUICallbackEvent, which swaps the centre view (device tabs, a message label, a recharge
 * link or a registration panel) and updates the icons, caption and status bar. The window is
 * hidden and shown by fading its Opacity, not by minimizing, and Main allows one running instance
 * through a named mutex.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

using FenviVo.Generic;
using FenviVo.Events;
using FenviVo.Common;
using FenviVo.Net;

namespace FenviVo.Grabber
{
	public class MainFrame : Form
	{
		/// <summary>
		/// Null until OnLoad runs and set back to null in Dispose, so the handlers that touch it
		/// depend on being called between those two points.
		/// </summary>
		private GrabControl _grabControl = null;
		/// <summary>
		/// Window settings loaded in the constructor and saved from Dispose, then exposed through
		/// the Settings property.
		/// </summary>
		private UISettings _settings = null;
		private const int WIDTH = 444;
		/// <summary>
		/// Window height used for the label-only states (disconnected, recharge, disabled, no
		/// device); the registration state uses the taller height below.
		/// </summary>
		private const int UNSPECIFIED_STATE_HEIGHT = 237;
		private const int REGISTRATION_STATE_HEIGHT = 544;
		private const int WM_USER = 0x400;
		/// <summary>
		/// A private window message number placed just above WM_USER; WndProc handles it by
		/// draining _uiCallbackMessages.
		/// </summary>
		private const int WM_UI_CALLBACK = WM_USER + 1;
		private const int WM_SYSCOMMAND = 0x112;
		const int SC_MINIMIZE = 0xF020;
		/// <summary>
		/// Static, so the mutex taken in Main stays reachable for as long as the process runs.
		/// </summary>
		private static System.Threading.Mutex _singleInstanceFlag;
		private NotifyIcon _taskbarIcon = null;
        private RegistrationPanel _registrationPanel;
        private Label _lblMessage;
		private LinkLabel _lblLinkMessage;
		private TabControl _tabControlGrabbers;
		private StatusBar _statusBar;
		private StatusBarPanel _statusBarPanelInfo;
		private StatusBarPanel _statusBarPanelConnectivity;
		private StatusBarPanel _statusBarPanelSchedulerState;
		private StatusBarPanel _statusBarPanelSettings;

		/// <summary>
		/// Indexed by casting GrabControl.eSchedulerState to int, so the order of the two icons
		/// must follow that enum's values.
		/// </summary>
		private Icon[] _iconSchedulerState;
		/// <summary>
		/// Indexed by casting ConnectivityEventArgs.eLevel to int: high, medium, low, none in slots
		/// 0 to 3.
		/// </summary>
		private Icon[] _iconConnectivity;
		private Icon[] _iconApp;
		/// <summary>
		/// Thread-safe queue created in OnLoad; WndProc empties it completely each time it receives
		/// WM_UI_CALLBACK.
		/// </summary>
		private Queue _uiCallbackMessages;
		private PopupNotifier _notifier;
				
		private MainMenu _menu;
		private MenuItem _menuItemFile;
		private MenuItem _menuItemHelp;
		private MenuItem _menuItemAbout;
		private MenuItem _menuItemExit;
		private MenuItem _menuItemScheduler;
		private MenuItem _menuItemShowWindow;
		private MenuItem _menuItemManual;
		private MenuItem _menuItemHomepage;
		private MenuItem menuItem1;
		private MenuItem _menuItemSupport;
		private PictureBox _imageHolderLogo;
		private MenuItem _menuItemPreferences;
		private MenuItem menuItem2;
		private System.Windows.Forms.MenuItem _menuItemSignOut;

		/// <summary>
		/// Each value is also an index into the three-slot _iconApp array.
		/// </summary>
		private enum eStateIcon
		{
			error,
			idle,
			sBroadcast
		}

		[System.Runtime.InteropServices.DllImport("User32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private extern static bool PostMessage(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam);
		[System.Runtime.InteropServices.DllImport("User32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private extern static bool SendMessage(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam);
		
		/// <summary>
		/// Delegate type for BeginInvoke, which lets worker-thread events reach
		/// ProcessUICallbackEvent on the UI thread.
		/// </summary>
		private delegate void ProcessEventArgs(EventArgs e);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Builds the designer controls and status bar, loads optional image and icon files,
		/// creating the tray icon and the two centre labels. Each file load is wrapped in a catch
		/// that ignores failures, so a missing file leaves the default image or a null array slot
		/// rather than stopping startup.
		/// </summary>
		public MainFrame()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitStatusBar();

			try
			{
				_imageHolderLogo.Image = Image.FromFile(Util.WorkingDir + @"\res\logo.png");
			}
			catch(Exception){}

			// The form starts fully transparent, and the designer has already removed it from the
			// taskbar. Only the tray icon is visible until ShowWindow(true) fades the window in.
			this.Opacity = 0;

			_notifier = new PopupNotifier();

			// Settings must be loaded before Dispose can save them back.
			_settings = new UISettings("grabber_ui.xml");
			_settings.Load();

			try
			{
				_iconApp = new Icon[3];
				_iconApp[(int)eStateIcon.error] = new Icon(Util.WorkingDir + @"\res\app_err.ico");
				_iconApp[(int)eStateIcon.idle] = new Icon(Util.WorkingDir + @"\res\app_idle.ico");
				_iconApp[(int)eStateIcon.sBroadcast] = new Icon(Util.WorkingDir + @"\res\app-broadcast.ico");
			}
			catch(Exception){}

			//
			// Init general UI elements
			//

			// create taskbar icon
			components = new System.ComponentModel.Container();
			// The icon belongs to components, so disposing components in Dispose also removes it
			// from the notification area.
			_taskbarIcon = new NotifyIcon(this.components);
			_taskbarIcon.Text = this.Text;
			_taskbarIcon.Visible = true;

			_taskbarIcon.Icon = this.Icon;
			_taskbarIcon.Click += new EventHandler(OnTaskBarIconClick);
			_menuItemExit =		new MenuItem("E&xit", new EventHandler(OnMenuExit));
			_menuItemScheduler =		new MenuItem("S&cheduler", new EventHandler(OnMenuScheduler));
			_menuItemShowWindow =		new MenuItem("&Show Window", new EventHandler(OnMenuShowWindow));
			
			_taskbarIcon.ContextMenu = new ContextMenu();
			_taskbarIcon.ContextMenu.MenuItems.Add(_menuItemShowWindow);
			_taskbarIcon.ContextMenu.MenuItems.Add(_menuItemScheduler);
			_taskbarIcon.ContextMenu.MenuItems.Add(new MenuItem("-"));
			_taskbarIcon.ContextMenu.MenuItems.Add(_menuItemExit);

			// A MenuItem can belong to only one menu at a time, so the File menu receives a clone
			// of the tray's Exit item.
			_menuItemFile.MenuItems.Add(_menuItemExit.CloneMenu());
			
			// init defaut (unspecified) state
			SetIcon(eStateIcon.error);

			// common options
			_lblMessage = new Label();
			_lblMessage.BackColor = BackColor;
			// With the designer's logo height of 81, the label sits at y = 91, just under the
			// logo.
			_lblMessage.Location = new Point(0, _imageHolderLogo.Height + 10);
			_lblMessage.Size = new Size(WIDTH, 60);
			_lblMessage.TextAlign = ContentAlignment.MiddleCenter;
			
			_lblMessage.Font = new Font(_lblMessage.Font.Name, 10, System.Drawing.FontStyle.Bold);

			_lblLinkMessage = new LinkLabel();
			_lblLinkMessage.BackColor = BackColor;
			_lblLinkMessage.Location = new Point(0, _imageHolderLogo.Height + 10);
			_lblLinkMessage.Size = new Size(WIDTH, 60);
			_lblLinkMessage.TextAlign = ContentAlignment.TopLeft; // Mono's LinkLabel draws its text with no other alignment
			_lblLinkMessage.Font = new Font(_lblLinkMessage.Font.Name, 10, System.Drawing.FontStyle.Regular);
			_lblLinkMessage.Click += new EventHandler(this.OnLblLinkMessageClick);
		}

		/// <summary>
		/// Opens the recharge page with the user's login added as a query value; for login "x" the
		/// target is the recharge URL followed by "?login=x". A failure is shown as an error popup,
		/// called directly because a click already runs on the UI thread.
		/// </summary>
		public void OnLblLinkMessageClick(object sender, EventArgs e)
		{
			try
			{
				Process.Start(string.Format("{0}?login={1}", _grabControl.Settings.ClientSettings.RechargeUrl, _grabControl.Settings.User.Login));
			}
			catch (Exception ex)
			{
				this.ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		// ui events dispather
		// UI
		public void HandleUIEvent(object sender, UIEventArgs e)
		{
			// Forwards actions from this form and its child panels to the control. The event is
			// dropped silently when the control does not exist yet or has been released.
			if (null != _grabControl)
			{
				_grabControl.OnUIEvent(sender, e);
			}
		}

		// event handling
		private void OnConnectivityChanged(object sender, ConnectivityEventArgs e)
		{
			// The control may raise this from another thread. BeginInvoke queues the work on the
			// UI thread and does not block the caller.
			if (InvokeRequired)
			{
				this.BeginInvoke(new ProcessEventArgs(this.ProcessUICallbackEvent), new object[] { e });
				return;
			}

			ProcessUICallbackEvent(e);
		}
		/// <summary>
		/// Receives the same kind of callbacks from the control and from each GrabberPanel, and
		/// marshals them to the UI thread in the same way.
		/// </summary>
		private void OnUICallbackEvent(object sender, UICallbackEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new ProcessEventArgs(this.ProcessUICallbackEvent), new object[] { e });
				return;
			}

			ProcessUICallbackEvent(e);
		}

		/// <summary>
		/// Loads the status-bar icons and adds the panels in left-to-right order: info text (which
		/// stretches), preferences, scheduler, connectivity. The scheduler panel starts with the
		/// manual icon, and the connectivity panel starts with the "none" icon.
		/// </summary>
		private void InitStatusBar()
		{
			try
			{
				_iconSchedulerState = new Icon[2];
				_iconSchedulerState[0] = new Icon(Util.WorkingDir + @"\res\scheduler_on.ico");
				_iconSchedulerState[1] = new Icon(Util.WorkingDir + @"\res\scheduler_off.ico");
			}
			catch(Exception){}

			try
			{
				_iconConnectivity = new Icon[4];
				_iconConnectivity[0] = new Icon(Util.WorkingDir + @"\res\conn_high.ico");
				_iconConnectivity[1] = new Icon(Util.WorkingDir + @"\res\conn_med.ico");
				_iconConnectivity[2] = new Icon(Util.WorkingDir + @"\res\conn_low.ico");
				_iconConnectivity[3] = new Icon(Util.WorkingDir + @"\res\conn_none.ico");
			}
			catch(Exception){}

			_statusBarPanelInfo = new StatusBarPanel();
			_statusBarPanelInfo.AutoSize = StatusBarPanelAutoSize.Spring;
			_statusBar.Panels.Add(_statusBarPanelInfo);

			_statusBarPanelSettings = new StatusBarPanel();
			_statusBarPanelSettings.ToolTipText = "Preferences";
			_statusBarPanelSettings.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelSettings);
			try
			{
				// If the preferences icon file cannot be loaded, the catch below falls back to the
				// window's own icon.
				_statusBarPanelSettings.Icon = new Icon(Util.WorkingDir + @"\res\settings.ico");;
			}
			catch(Exception)
			{
				_statusBarPanelSettings.Icon = this.Icon;
			}

			_statusBarPanelSchedulerState = new StatusBarPanel();
			_statusBarPanelSchedulerState.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelSchedulerState);
			// Index 1 is the "off" icon, which is the initial state.
			_statusBarPanelSchedulerState.Icon = _iconSchedulerState[(int)GrabControl.eSchedulerState.sManual];

			_statusBarPanelConnectivity = new StatusBarPanel();
			_statusBarPanelConnectivity.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelConnectivity);
			_statusBarPanelConnectivity.Icon = _iconConnectivity[(int)ConnectivityEventArgs.eLevel.none];
			
			_statusBar.PanelClick += new StatusBarPanelClickEventHandler(OnStatusBarPanelClick);
			_statusBar.ShowPanels = true;
		}

		/// <summary>
		/// A single click on the tray icon brings the window back and gives it focus.
		/// </summary>
		private void OnTaskBarIconClick (Object Sender, EventArgs e)
		{
			this.ShowWindow(true);
			Activate();
		}
		/// <summary>
		/// Unsubscribes from the control, stops its scheduled tasks, and releases the singleton
		/// before saving UI settings and disposing components. Any exception is swallowed, so a
		/// failure part-way through stops the remaining steps without being reported.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if (disposing) 
				{
					// Handlers are removed before the singleton is destroyed, so no further
					// callbacks reach this form while it is being torn down.
					_grabControl.ConnectivityChanged -= new ConnectivityEventHandler(this.OnConnectivityChanged);
					_grabControl.UIReflectionRequired -= new UICallbackEventHandler(OnUICallbackEvent);
					_grabControl.StopScheduledTasks();

					GrabControl.DestroyInstance();
					_grabControl = null;

					_settings.Save();

					if (components != null) 
					{
						components.Dispose();
					}
				}
				
				base.Dispose( disposing );
			}
			catch(Exception){}
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainFrame));
			this._statusBar = new System.Windows.Forms.StatusBar();
			this._menu = new System.Windows.Forms.MainMenu();
			this._menuItemFile = new System.Windows.Forms.MenuItem();
			this._menuItemPreferences = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this._menuItemHelp = new System.Windows.Forms.MenuItem();
			this._menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this._menuItemManual = new System.Windows.Forms.MenuItem();
			this._menuItemHomepage = new System.Windows.Forms.MenuItem();
			this._menuItemSupport = new System.Windows.Forms.MenuItem();
			this._imageHolderLogo = new System.Windows.Forms.PictureBox();
			this._menuItemSignOut = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// _statusBar
			// 
			this._statusBar.Location = new System.Drawing.Point(0, 354);
			this._statusBar.Name = "_statusBar";
			this._statusBar.ShowPanels = true;
			this._statusBar.Size = new System.Drawing.Size(438, 22);
			this._statusBar.SizingGrip = false;
			this._statusBar.TabIndex = 2;
			// 
			// _menu
			// 
			this._menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this._menuItemFile,
                                                                                  this._menuItemHelp});
			// 
			// _menuItemFile
			// 
			this._menuItemFile.Index = 0;
			this._menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                          this._menuItemPreferences,
                                                                                          this._menuItemSignOut,
                                                                                          this.menuItem2});
			this._menuItemFile.Text = "&File";
			// 
			// _menuItemPreferences
			// 
			this._menuItemPreferences.Index = 0;
			this._menuItemPreferences.Text = "&Preferences";
			this._menuItemPreferences.Click += new System.EventHandler(this.OnMenuPreferences);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "-";
			// 
			// _menuItemHelp
			// 
			this._menuItemHelp.Index = 1;
			this._menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                          this._menuItemAbout,
                                                                                          this.menuItem1,
                                                                                          this._menuItemManual,
                                                                                          this._menuItemHomepage,
                                                                                          this._menuItemSupport});
			this._menuItemHelp.Text = "&Help";
			// 
			// _menuItemAbout
			// 
			this._menuItemAbout.Index = 0;
			this._menuItemAbout.Text = "&About";
			this._menuItemAbout.Click += new System.EventHandler(this.OnMenuAbout);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// _menuItemManual
			// 
			this._menuItemManual.Index = 2;
			this._menuItemManual.Text = "User &Manual";
			this._menuItemManual.Click += new System.EventHandler(this.OnMenuManual);
			// 
			// _menuItemHomepage
			// 
			this._menuItemHomepage.Index = 3;
			this._menuItemHomepage.Text = "&Homepage";
			this._menuItemHomepage.Click += new System.EventHandler(this.OnMenuHomepage);
			// 
			// _menuItemSupport
			// 
			this._menuItemSupport.Index = 4;
			this._menuItemSupport.Text = "&Support";
			this._menuItemSupport.Click += new System.EventHandler(this.OnMenuSupport);
			// 
			// _imageHolderLogo
			// 
			this._imageHolderLogo.Cursor = System.Windows.Forms.Cursors.Hand;
			this._imageHolderLogo.Dock = System.Windows.Forms.DockStyle.Top;
			this._imageHolderLogo.Image = ((System.Drawing.Image)(resources.GetObject("_imageHolderLogo.Image")));
			this._imageHolderLogo.Location = new System.Drawing.Point(0, 0);
			this._imageHolderLogo.Name = "_imageHolderLogo";
			this._imageHolderLogo.Size = new System.Drawing.Size(438, 81);
			this._imageHolderLogo.TabIndex = 3;
			this._imageHolderLogo.TabStop = false;
			this._imageHolderLogo.Click += new System.EventHandler(this.OnLogoHolderClick);
			// 
			// _menuItemSignOut
			// 
			this._menuItemSignOut.Index = 1;
			this._menuItemSignOut.Text = "Sign &out";
			this._menuItemSignOut.Click += new System.EventHandler(this.OnMenuItemSignout);
			// 
			// MainFrame
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(438, 376);
			this.Controls.Add(this._imageHolderLogo);
			this.Controls.Add(this._statusBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this._menu;
			this.Name = "MainFrame";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FenviVo";
			this.Load += new System.EventHandler(this.OnLoad);
			this.Shown += new System.EventHandler(this.OnShown);
			this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
			this.ResumeLayout(false);
		}

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
		static void Main() 
		{
			bool new_mutex = false;
			// The calling thread takes ownership of the named mutex. new_mutex is false when
			// another process already created it, and only then is the second instance refused.
			_singleInstanceFlag = new System.Threading.Mutex(true, "fenvivograbber",out new_mutex);
			// The first instance runs the message loop; a later one shows the notice and returns
			// from Main, which ends that process.
			if( new_mutex )
			{
				Application.Run(new MainFrame());
			}
			else
			{
				MessageBox.Show("Only one FenviVo Broadcaster instance is allowed.\nCurrent one will be closed immediately.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		// Clicked on one of the Status Bar Panels.
		private void OnStatusBarPanelClick(
			object sender, 
			System.Windows.Forms.StatusBarPanelClickEventArgs e)
		{
			// The scheduler toggles only when there is at least one device and the control reports
			// the Ready state.
			if (_statusBarPanelSchedulerState.Equals(e.StatusBarPanel) && 
				_grabControl.Grabbers.Count > 0 &&
				_grabControl.State == GrabControl.eState.sReady)
			{
				if (!_grabControl.IsSchedulerActive)
				{
					_grabControl.StartScheduledTasks();
				}
				else
				{
					_grabControl.StopScheduledTasks();
				}
			}
			else if (_statusBarPanelSettings.Equals(e.StatusBarPanel))
			{
                new SettingsDlg(this).ShowDialog();
			}
		}

		// form callbacks
		private void OnVisibleChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Replaces two window behaviours. Every exception raised inside, including one from the
		/// base window procedure, is swallowed.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			try
			{
				switch (m.Msg)
				{
				case WM_SYSCOMMAND:
						// Minimize is turned into a fade-out. Returning before base.WndProc stops
						// the normal minimize from happening.
						if ((int)m.WParam == SC_MINIMIZE)
					{
						ShowWindow(false);
							return;
					}

					break;

				case WM_UI_CALLBACK:
					// Processes every queued event in one pass, so a single posted message can
					// deliver several callbacks.
					while (_uiCallbackMessages.Count > 0)
					{
						ProcessUICallbackEvent((EventArgs)_uiCallbackMessages.Dequeue());
					}
					
					return;
				}
				
				base.WndProc (ref m);
			}
			catch (Exception){}
		}

		/// <summary>
		/// The single place where callbacks change the UI; it must run on the UI thread.
		/// UICallbackEventArgs are dispatched by type, ConnectivityEventArgs update the
		/// connectivity panel, and any other EventArgs type is ignored. Exceptions are written to
		/// the console and the event is dropped.
		/// </summary>
		private void ProcessUICallbackEvent(EventArgs e)
		{
			try
			{
				if (e is UICallbackEventArgs)
				{
					UICallbackEventArgs uiArgs = (UICallbackEventArgs)e;

					switch (uiArgs.Type)
					{
					case UICallbackEventArgs.eType.notification:
						this._notifier.Popup((Notification)uiArgs.Data);
						break;
					case UICallbackEventArgs.eType.notificationHide:
						this._notifier.Hide();
						break;
					case UICallbackEventArgs.eType.authRequire:
                        // The login box is prefilled from BareLogin and the password is cleared.
                        // OK stores both in the control's settings and asks for another sign-in,
                        // while Cancel disposes the form.
                        CredentialsDlg login = new CredentialsDlg();
						login.Login = BareLogin;
						login.Password = "";

						if (DialogResult.OK == login.ShowDialog(this))
						{
							_grabControl.Settings.User.Login = login.Login;
							_grabControl.Settings.User.Password = login.Password;
							
							// try auth again
							HandleUIEvent(this, new UIEventArgs(UIEventArgs.eType.RetrySignIn));
						}
						else
						{
							Dispose();
						}
						break;
					case UICallbackEventArgs.eType.mode:
						// The payload's text must parse as a byte; otherwise byte.Parse throws and
						// the outer catch drops the event. Mode on shows the broadcast icon, and
						// any other mode shows the idle icon.
						eMode mode = (eMode)byte.Parse(uiArgs.Data.ToString());
						SetIcon((mode == eMode.on) ? eStateIcon.sBroadcast : eStateIcon.idle);
						break;
					case UICallbackEventArgs.eType.info:
						_statusBarPanelInfo.Text = uiArgs.Data.ToString();
						break;
					case UICallbackEventArgs.eType.schedulerState:
						// Same byte-parse rule as for mode. The resulting value indexes
						// _iconSchedulerState, and only sAuto counts as "on" for the tooltip and
						// the tray menu check mark.
						GrabControl.eSchedulerState schedState = (GrabControl.eSchedulerState)byte.Parse(uiArgs.Data.ToString());
						if (!_statusBarPanelSchedulerState.Icon.Equals(_iconSchedulerState[(int)schedState]))
							_statusBarPanelSchedulerState.Icon = _iconSchedulerState[(int)schedState];
						_statusBarPanelSchedulerState.ToolTipText = (schedState == GrabControl.eSchedulerState.sAuto) ? "Scheduler On" : "Scheduler Off";
						_menuItemScheduler.Checked = schedState == GrabControl.eSchedulerState.sAuto;
						break;
					case UICallbackEventArgs.eType.waitReg:
						// Reuses the registration panel and re-enables it without calling
						// InitAuthInfo, unlike the sRegistration state below.
						ClearCenter();
						Controls.Add(_registrationPanel);
						_registrationPanel.SetEnabledMode(true);
						SetIcon(eStateIcon.error);
						ShowWindow(true);
						break;
					case UICallbackEventArgs.eType.state:
                        // The caption is updated first; the centre view is then rebuilt for the
                        // new state, and Refresh redraws the form at the end.
                        GrabControl.eState state = (GrabControl.eState)byte.Parse(uiArgs.Data.ToString());
                        SetCaptionText(state);

                        switch (state)
                        {
                            case GrabControl.eState.sReady:
                                this._menuItemSignOut.Enabled = true;
                                // ClearCenter runs before each state adds its own view, so only
                                // one centre view is on the form at a time.
                                this.ClearCenter();
                                if (_grabControl.Grabbers.Count > 0)
                                {
                                    // init tab control
                                    _tabControlGrabbers = new TabControl();
                                    _tabControlGrabbers.Location = new Point(5, _imageHolderLogo.Height + 7 );
                                    // A temporary GrabberPanel with null arguments is built only
                                    // to measure the panel's default size; the tabs get 10 px
                                    // extra width and 15 px extra height around it.
                                    _tabControlGrabbers.Size = new System.Drawing.Size(
                                        new GrabberPanel(null, null, null).Width + 10,
                                        new GrabberPanel(null, null, null).Height + 15);
                                    _tabControlGrabbers.TabIndex = 0;
                                    // The window is sized around the tabs: width is tab width +
                                    // 15, and height is logo height + 7 + tab height + 82.
                                    Size = new Size(
                                        _tabControlGrabbers.Width + 15,
                                        _imageHolderLogo.Height + 7 + _tabControlGrabbers.Height + 82);

                                    // init sources
                                    foreach (Grabber grabber in _grabControl.Grabbers.Values)
                                    {
                                        // Only grabbers with an ID of zero or more get a tab;
                                        // negative IDs are skipped.
                                        if (grabber.ID >= 0)
                                        {
                                            GrabberPanel panel = new GrabberPanel(this, _grabControl, grabber);
                                            // Each panel's callbacks go through OnUICallbackEvent,
                                            // so they reach ProcessUICallbackEvent on the UI
                                            // thread.
                                            panel.UIReflectionRequired += new UICallbackEventHandler(this.OnUICallbackEvent);
                                            panel.Dock = System.Windows.Forms.DockStyle.Fill;

                                            // add new tab
                                            TabPage tab = new TabPage(grabber.Profile.Alias);
                                            tab.BackColor = BackColor;
                                            tab.Controls.Add(panel);
                                            _tabControlGrabbers.TabPages.Add(tab);
                                        }
                                    }

                                    Controls.Add(_tabControlGrabbers);
                                    SetIcon(eStateIcon.idle);
                                }
                                else
                                {
                                    _lblMessage.Text = "No video device detected.";
                                    Controls.Add(_lblMessage);
                                    SetIcon(eStateIcon.error);
                                    Size = new Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
                                    ShowWindow(true);
                                }

                                // The tooltip is refreshed from the scheduler's current state,
                                // because the tab view has just been rebuilt.
                                _statusBarPanelSchedulerState.ToolTipText = (_grabControl.IsSchedulerActive) ? "Scheduler On" : "Scheduler Off";
                                break;
                            case GrabControl.eState.sDisconnected:
                                this._menuItemSignOut.Enabled = false;
                                this.ClearCenter();
                                this.SetIcon(eStateIcon.error);
                                this.Controls.Add(this._lblMessage);
                                this._lblMessage.Text = "Connecting...";
                                this.Size = new Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
                                break;
                            case GrabControl.eState.sRecharge:
                                this._menuItemSignOut.Enabled = true;
                                this.ClearCenter();
                                this.SetIcon(eStateIcon.error);
                                this.Controls.Add(this._lblLinkMessage);
                                this._lblLinkMessage.Text = "Service is expired.\nClick here to recharge.";
                                this.Size = new Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
                                this.ShowWindow(true);
                                break;
                            case GrabControl.eState.sDisabled:
                                this._menuItemSignOut.Enabled = true;
                                this.ClearCenter();
                                this.SetIcon(eStateIcon.error);
                                this.Controls.Add(this._lblMessage);
                                this._lblMessage.Text = "Disabled";
                                this.Size = new Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
                                this.ShowWindow(true);
                                break;
                            case GrabControl.eState.sRegistration:
                                this._menuItemSignOut.Enabled = false;
                                this.ClearCenter();
                                // The registration panel is created on first use and then kept, so
                                // later registration states reuse the same instance.
                                if (null == this._registrationPanel)
                                {
                                    this._registrationPanel = new RegistrationPanel(this);
                                    this._registrationPanel.Location = new Point(0, this._imageHolderLogo.Height + 27);
                                }
                                this.Controls.Add(this._registrationPanel);
                                this._registrationPanel.InitAuthInfo();
                                this._registrationPanel.SetEnabledMode(true);
                                this.SetIcon(eStateIcon.error);
                                this.Size = new Size(WIDTH, REGISTRATION_STATE_HEIGHT);
                                // Centres the window on the primary screen's working area; for a
                                // 1920 px wide area, x = (1920 - 444) / 2 = 738.
                                this.Location = new Point(
                                    (Screen.PrimaryScreen.WorkingArea.Width - this.Width)/2,
                                    (Screen.PrimaryScreen.WorkingArea.Height - this.Height)/2);
                                this.ShowWindow(true);
                                break;
                        }

                        this.Refresh();
						break;
					}
				}
				else if (e is ConnectivityEventArgs)
				{
					ConnectivityEventArgs	ceArgs = (ConnectivityEventArgs)e;
					// The icon is assigned only when it differs from the one already shown.
					if (!_statusBarPanelConnectivity.Icon.Equals(_iconConnectivity[(int)ceArgs.Level]))
						_statusBarPanelConnectivity.Icon = _iconConnectivity[(int)ceArgs.Level];
					// Times under 1000 are shown as they are with "ms"; for example, 450 becomes
					// "450 ms". Otherwise the value is divided by 1000 and labelled "sec".
					_statusBarPanelConnectivity.ToolTipText = System.String.Format(
						"{0} {1}", 
						(ceArgs.HalfRoundtrip < 1000) ? ceArgs.HalfRoundtrip : ceArgs.HalfRoundtrip / 1000,
						(ceArgs.HalfRoundtrip < 1000) ? "ms" : "sec");
				}
			}
			catch(Exception cbErr)
			{
				Console.WriteLine(cbErr.Message);
				Console.WriteLine(cbErr.StackTrace);
			}
		}

		// update window title according to new state
		private void SetCaptionText(GrabControl.eState state)
		{
			string	appTitle	= "FenviVo Broadcaster";
			string	specState	= "";

			// States not listed here leave the suffix empty, and the caption is then the bare app
			// title.
			switch (state)
			{
			case GrabControl.eState.sDisconnected:
				specState = "connecting...";
				break;
			case GrabControl.eState.sReady:
				specState = Util.UndecorateLogin(_grabControl.Settings.User.Login);
				break;
			case GrabControl.eState.sRecharge:
				specState = "service expired";
				break;
			case GrabControl.eState.sDisabled:
				specState = "service disabled";
				break;
			case GrabControl.eState.sRegistration:
				specState = "registration";
				break;
			}

			if (!specState.Equals(""))
			{
				// For example, the recharge state gives the app title followed by " - service
				// expired".
				Text = String.Format("{0} - {1}", appTitle, specState);
			}
			else
			{
				Text = appTitle;
			}

			// The tray icon's tooltip always matches the window caption.
			_taskbarIcon.Text = Text;
		}

		// update icon according to new state
		private void SetIcon(eStateIcon state)
		{
			// The tray icon and the window icon are each assigned only when they differ from the
			// icon for the new state.
			if (!_taskbarIcon.Icon.Equals(_iconApp[(int)state]))
				_taskbarIcon.Icon = _iconApp[(int)state];
			if (!Icon.Equals(_iconApp[(int)state]))
				Icon = _iconApp[(int)state];
		}

		/// <summary>
		/// Removes whichever of the four centre views is on the form. A view that was never created
		/// or is not attached is skipped.
		/// </summary>
		private void ClearCenter()
		{
			if (null != _tabControlGrabbers &&
				Controls.Contains(_tabControlGrabbers))
			{
				Controls.Remove(_tabControlGrabbers);
			}

			if (null != _registrationPanel &&
				Controls.Contains(_registrationPanel))
			{
				Controls.Remove(_registrationPanel);
			}

			if (null != _lblMessage &&
				Controls.Contains(_lblMessage))
			{
				Controls.Remove(_lblMessage);
			}
			if (null != _lblLinkMessage &&
				Controls.Contains(_lblLinkMessage))
			{
				Controls.Remove(_lblLinkMessage);
			}
		}

		private void OnLoad(object sender, EventArgs e)
		{
			if (_grabControl != null) // Mono raises Load again when ShowInTaskbar rebuilds the window
				return;
			// Subscribing here, before Shown calls Init, means callbacks raised from then on reach
			// this form's handlers.
			_uiCallbackMessages = Queue.Synchronized(new Queue());
			_grabControl = GrabControl.GetInstance();
			_grabControl.ConnectivityChanged += new ConnectivityEventHandler(this.OnConnectivityChanged);
			_grabControl.UIReflectionRequired += new UICallbackEventHandler(OnUICallbackEvent);
		}

		/// <summary>
		/// Init runs once the form is shown: the first state's UI may rebuild the window
		/// (ShowInTaskbar), which Mono cannot do while it is still showing it.
		/// </summary>
		private void OnShown(object sender, EventArgs e)
		{
			// Init runs after Load, so the control singleton and the event subscriptions already
			// exist.
			_grabControl.Init();
		}

		// menu event handlers
		private void OnMenuExit (Object Sender, EventArgs e)
		{
			// The singleton is released before the message loop ends.
			GrabControl.DestroyInstance();
			Application.Exit();
		}
		private void OnMenuShowWindow(Object Sender, EventArgs e)
		{
			ShowWindow(true);
			Activate();
		}
		private void OnMenuScheduler(Object Sender, EventArgs e)
		{
			// Toggling the scheduler does nothing when no devices exist or outside the Ready state,
			// as with the status bar's panel.
			if ( _grabControl.Grabbers.Count > 0 && _grabControl.State == GrabControl.eState.sReady )
			{
				if (!_grabControl.IsSchedulerActive)
				{
					_grabControl.StartScheduledTasks();
				}
				else
				{
					_grabControl.StopScheduledTasks();
				}
			}
		}
		private void OnMenuAbout(object sender, EventArgs e)
		{
            new AboutDlg("FenviVo Broadcaster").ShowDialog();
		}

		private void OnMenuManual(object sender, EventArgs e)
		{
			try
			{
				Process.Start(_grabControl.ClientSettings.HelpUrl);
			}
			catch (Exception ex)
			{
				this.ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		private void OnMenuHomepage(object sender, EventArgs e)
		{
			try
			{
				Process.Start("http://www.broadcast-home.example");
			}
			catch (Exception ex)
			{
				this.ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		/// <summary>
		/// Fades by stepping Opacity through six values without pausing, showing 0, 0.2 up to 1.0
		/// or hiding 1.0, 0.8 down to 0. The window joins the taskbar before a fade-in and leaves
		/// it after a fade-out.
		/// </summary>
		public void ShowWindow(bool show)
		{
			if (show)
				ShowInTaskbar = true;

			// The fade is skipped when the window is already in the target state: fully opaque for
			// show, fully transparent for hide.
			if ((show && Opacity < 1) || (!show && Opacity!=0))
			{
				for (int i = 0; i <= 100; i+=20)
				{
					Opacity = show ? i/100.0 : 1.0 - i/100.0;
				}
			}

			if (!show)
				ShowInTaskbar = false;
		}

		private void OnMenuSupport(object sender, EventArgs e)
		{
			try
			{
				// Opens a mail link to the support address from the control's client settings.
				// Errors are shown as a popup.
				Process.Start(string.Format("mailto:{0}", _grabControl.ClientSettings.SupportEmail));
			}
			catch (Exception ex)
			{
				this.ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(ex.Message, Notification.eType.tError)));
			}
		}
		private void OnMenuPreferences(object sender, EventArgs e)
		{
			new SettingsDlg(this).ShowDialog();
		}

		private void OnLogoHolderClick(object sender, EventArgs e)
		{
			try
			{
				Process.Start("http://www.broadcast-home.example");
			}
			catch (Exception ex)
			{
				this.ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.notification, new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		private void OnMenuItemSignout(object sender, EventArgs e)
		{
			this.HandleUIEvent(this, new UIEventArgs(UIEventArgs.eType.SignOut));
		}

		/// <summary>
		/// Returns the control singleton; null before OnLoad and after Dispose.
		/// </summary>
		public GrabControl Control
		{
			get
			{
				return _grabControl;
			}
		}

		/// <summary>
		/// The stored login without the @camhost.example domain that Register and Sign in add to
		/// what is typed; empty for a login without it.
		/// </summary>
		public string BareLogin
		{
			get
			{
				// Cuts the login at the first occurrence of the domain suffix when the login ends
				// with that suffix.
				return _grabControl.Settings.User.Login.EndsWith("@camhost.example") ? _grabControl.Settings.User.Login.Substring(0, _grabControl.Settings.User.Login.IndexOf("@camhost.example")) : "";
			}
		}

		public UISettings Settings
		{
			get
			{
				return _settings;
			}
		}
	}
}
