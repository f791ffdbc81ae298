/*
 * Builds a panel for one grabber, laid out by hand in the constructor: a preview renderer, a
 * column of five buttons beside it, and a state log list below. Encoder frames arrive in
 * OnEncoderEvent. Each is re-encoded, scaled to the renderer and, while capture saving is on,
 * stamped with a blinking indicator, then posted to the UI thread. Grabber state events enable or
 * disable Start and Stop and append a row to the log. Start and Stop go through the grab control,
 * Profile opens a dialog, and Web and Archive launch external processes; failures come back as
 * notifications raised through UIReflectionRequired.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using FenviVo.Generic;
using FenviVo.Common;
using FenviVo.Events;

namespace FenviVo.Grabber{
	public class GrabberPanel: System.Windows.Forms.UserControl{

		/// <summary>
		/// Raised by SetUI to pass notifications to whoever hosts the panel; the profile dialog's
		/// own requests are forwarded here too.
		/// </summary>
		public event FenviVo.Events.UICallbackEventHandler UIReflectionRequired;

		private MainFrame _mainFrame;
		private GrabControl _grabControl;
		private Grabber _grabber;
		/// <summary>
		/// Starts a day in the past, so the first recorded frame already finds more than 500 ms
		/// elapsed and toggles the indicator at once.
		/// </summary>
		private DateTime _lastRecIndication=DateTime.Now.Subtract(TimeSpan.FromDays(1));
		/// <summary>
		/// Blink phase of the recording indicator. Because the first recorded frame flips it, it is
		/// hidden for the first half-second and then alternates.
		/// </summary>
		private bool _showRecIndication=true;

		#region UI components
		private GradientButton _btnStart; 
		private GradientButton _btnStop;
		private GradientButton _btnProfile;
		private GradientButton _btnShowBroadcasted; 		
		private GradientButton _btnArchive; 
		private System.Windows.Forms.Label _lblStatusLog;
		private System.Windows.Forms.ListView _listViewStateLog;
		private System.Windows.Forms.ToolTip _logViewToolTip;
		private Renderer _renderer;
		#endregion

		private System.ComponentModel.Container components = null;

		public GrabberPanel(MainFrame mainFrame, GrabControl grabControl, Grabber grabber){

			InitializeComponent();

			// Must run before the layout below, which sizes and places _listViewStateLog.
			InitStateLogListView(); 
			_logViewToolTip=new ToolTip();


			_mainFrame=mainFrame;
			_grabControl=grabControl;
			_grabber=grabber;

			
			int buttonMarginX=10,buttonMarginY=10 ;
			int x=buttonMarginX,y=buttonMarginY;
			int h=32;


			_renderer=new Renderer();
			_renderer.Size=new Size(264,216);
			_renderer.Location=new Point(x, y);
			_renderer.SetImage(null);
			this.Controls.Add(_renderer);

			Size buttonSize=new Size(130,h+10);

			// Splits the renderer height left over after five buttons into four gaps, using
			// integer division: (216 - 5*42)/4 = 6/4 = 1 pixel.
			int buttonMarginY_inner=(_renderer.Height -(buttonSize.Height *5))/4;

			// Buttons sit 10 px right of the renderer. Starting at y = 11 and stepping 42 + 1,
			// they land at 11, 54, 97, 140 and 183, so the last one ends at 225, just above the
			// renderer's bottom edge at 226.
			x = _renderer.Location.X + _renderer.Width + 10;
			y = _renderer.Location.Y+1;

			_btnStart = new GradientButton("Start");
			_btnStart.Size=buttonSize;
			_btnStart.Click += new EventHandler(OnBtnStart);
			_btnStart.Location = new Point(x, y );
			Controls.Add(_btnStart);

			y=_btnStart.Height+buttonMarginY_inner+y;

			_btnStop = new GradientButton("Stop");
			_btnStop.Size=buttonSize;
			_btnStop.Click += new EventHandler(OnBtnStop);
			_btnStop.Location = new Point(x, y );
			Controls.Add(_btnStop);

			y=_btnStop.Height+buttonMarginY_inner+y;

			_btnProfile = new GradientButton("Profile");
			_btnProfile.Size=buttonSize;
			_btnProfile.Click += new EventHandler(OnBtnProfile);
			_btnProfile.Location = new Point(x,y);
			Controls.Add(_btnProfile);

			y=_btnProfile.Height+buttonMarginY_inner+y;

			_btnArchive = new GradientButton("Archive");
			_btnArchive.Size=buttonSize;
			_btnArchive.Click += new EventHandler(OnBtnArchive);
			_btnArchive.Location = new Point(x, y);
			Controls.Add(_btnArchive);

			// All buttons share buttonSize, so stepping by _btnProfile.Height gives the same
			// offset as the other steps.
			y=_btnProfile.Height+buttonMarginY_inner+y;

			_btnShowBroadcasted  = new GradientButton("Web");
			_btnShowBroadcasted.Size=buttonSize;
			_btnShowBroadcasted.Click += new EventHandler(OnBtnShowBroadcasted);
			_btnShowBroadcasted.Location = new Point(x, y);
			Controls.Add(_btnShowBroadcasted);

			y=_btnShowBroadcasted.Height+buttonMarginY_inner+y;


			// Spans from the renderer's left edge to the button column's right edge: 284 + 130 -
			// 10 = 404 px wide, placed at y = 236, 10 px below the renderer.
			_listViewStateLog.Size=new Size(_btnStart.Location.X+_btnStart.Width-_renderer.Location.X,185);
			_listViewStateLog.Location=new Point(_renderer.Location.X,_renderer.Location.Y + _renderer.Height+10);
			try{
				// Each image load is wrapped separately, so a missing or unreadable file only
				// leaves that one button without its picture.
				_btnStart.Image= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\start.png"),h);
			}
			catch(Exception){};

			try{
				_btnStart.DisabledImage= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\start_dis.png"),h);
			}
			catch(Exception){};


			try{
				_btnStop.Image= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\stop.png"),h);
			}
			catch(Exception){};

			try{
				_btnStop.DisabledImage= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\stop_dis.png"),h);
			}
			catch(Exception){};


			try{
				_btnProfile.Image= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\profile.png"),h);
			}
			catch(Exception){};

			try{
				_btnProfile.DisabledImage= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\profile_dis.png"),h);
			}
			catch(Exception){};


			try{
				_btnShowBroadcasted.Image= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\web.png"),h);
			}
			catch(Exception){};

			try{
				_btnShowBroadcasted.DisabledImage= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\web_dis.png"),h);
			}
			catch(Exception){};




			// With no grabber, no handlers are attached and the buttons keep their default enabled
			// state.
			if(_grabber!=null){

				_grabber.StateEventHandler +=new GrabberStateEventHandler(OnGrabberStateEvent);
				// Subscribes first, then pushes the current state once, so the buttons and the log
				// reflect the grabber from the start.
				OnGrabberStateEvent(this,new GrabberStateEventArgs(_grabber.Profile.Mode,_grabber.State));
				_grabber.EncoderEventHandler+=new FrameEncoderEventHandler(OnEncoderEvent);
			}

			try{
				_btnArchive.Image= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\archive.png"),h);
			}
			catch(Exception){};

			try{
				_btnArchive.DisabledImage= ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir+"\\res\\archive_dis.png"),h);
			}
			catch(Exception){};
		}

		private void OnEncoderEvent(object sender, FrameEncoderEventArgs e){

			try{

				// Skips all preview work while the main frame is not fully opaque.
				if(this._mainFrame.Opacity!=1)
					return;

				// A null frame clears the preview instead of drawing one.
				if(e.Data==null){
					OnUIThread(delegate { _renderer.SetImage(null); });
					return;
				}

				// The frame is saved as BMP into memory and decoded back before it is scaled to
				// the renderer's size.
				System.IO.MemoryStream mems=new System.IO.MemoryStream();

				((Image)e.Data).Save(mems,System.Drawing.Imaging.ImageFormat.Bmp);
				Image imDecoded=System.Drawing.Image.FromStream(mems);
				Image imCapturedFrame= Util.Scale(imDecoded,_renderer.Width,_renderer.Height);
				imDecoded.Dispose();
				mems.Close();


				if(_grabber.Profile.SaveCapture){
					// The indicator toggles only when a frame arrives at least 500 ms after the
					// last toggle, so the blink rate depends on the frame rate.
					if(DateTime.Now.Subtract(_lastRecIndication).TotalMilliseconds>500){
						_showRecIndication=!_showRecIndication;
						_lastRecIndication=DateTime.Now;
					}

					if(_showRecIndication){
						// A missing or unreadable indicator image only drops the overlay; the
						// frame is still shown.
						try{
							using(Graphics g=Graphics.FromImage(imCapturedFrame))
							using(Image imRecIndication=Image.FromFile(Util.WorkingDir+"\\res\\rec.png"))
							g.DrawImage(imRecIndication,5,5);
						}
						catch(Exception){}
					}
				}
				// BeginInvoke does not wait, so this method returns before the renderer has the
				// image.
				OnUIThread(delegate { _renderer.SetImage(imCapturedFrame); });

			}catch(Exception exc){
				Logger.WriteLog(this.ToString() + exc.Message,Logger.LOG_ERROR);				
				Logger.WriteLog(this.ToString() + exc.StackTrace,Logger.LOG_ERROR);				
			}
		}


		/// <summary>
		/// Mono's controls may only be touched from the UI thread, so the encoder's threads post
		/// the preview and the state log to it; on the UI thread show runs at once.
		/// </summary>
		private void OnUIThread(MethodInvoker show){
			if(InvokeRequired){
				// Failures to post, such as when the control has no window handle yet, are
				// swallowed and the update is lost.
				try{ BeginInvoke(show); } catch(Exception){}
			}
			else{
				show();
			}
		}

		private void OnSettingsModified(object sender, EventArgs e){
		}

		public void SetUI(object sender, UICallbackEventArgs e)
		{
			// Does nothing when there are no subscribers; handlers run on the caller's thread.
			if(null!=UIReflectionRequired)
				UIReflectionRequired(sender,e);
		}

		private void InitStateLogListView(){
			_listViewStateLog = new System.Windows.Forms.ListView();
			_listViewStateLog.View = System.Windows.Forms.View.Details;
			_listViewStateLog.AllowColumnReorder = true;
			_listViewStateLog.Scrollable=true;
			_listViewStateLog.LabelEdit = false;
			_listViewStateLog.Activation=System.Windows.Forms.ItemActivation.Standard;
			_listViewStateLog.GridLines=true;
			_listViewStateLog.MultiSelect=false;
			_listViewStateLog.AllowColumnReorder=true;
			_listViewStateLog.FullRowSelect=true;
			_listViewStateLog.Sorting=SortOrder.None;
			_listViewStateLog.Dock=System.Windows.Forms.DockStyle.None;
			_listViewStateLog.Scrollable=true;
			_listViewStateLog.SelectedIndexChanged +=new EventHandler(OnListViewStateLogSelectedIndexChanged);
			_listViewStateLog.MouseMove+=new MouseEventHandler(OnListViewStateLogMouseMove);
			// The three column widths add up to 400 px, which fits inside the 404 px list width
			// set in the constructor.
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("Time",130,HorizontalAlignment.Left));
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("State",100,HorizontalAlignment.Left));
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("Description",170,HorizontalAlignment.Left));
			Controls.Add(_listViewStateLog);
		}

		private void OnListViewStateLogMouseMove(object sender, MouseEventArgs e){
			// The tooltip belongs to the whole list and is rebuilt on every mouse move from the
			// row under the cursor; it is cleared when the cursor is over no row.
			ListViewItem item=_listViewStateLog.GetItemAt(e.X,e.Y);
			if(null!=item){
				string toolTipText="";
				foreach(ListViewItem.ListViewSubItem lvi in item.SubItems){
					// Empty subitems are skipped. For subitems "a", "", "b" the text becomes "[a]
					// [b]   ", and Trim then removes the trailing spaces.
					if(!lvi.Text.Equals(""))toolTipText+=string.Format("[{0}]   ",lvi.Text);
				}
				_logViewToolTip.SetToolTip(_listViewStateLog, toolTipText.Trim());
			}
			else
				_logViewToolTip.RemoveAll();
		}

		private void OnListViewStateLogSelectedIndexChanged(object sender, EventArgs e){
		}

		protected override void  Dispose( bool disposing ){

			// Exceptions from disposal are swallowed.
			try{
				if( disposing ){
					if(components != null)
						components.Dispose();
				}
				base.Dispose( disposing );
			}
			catch(Exception){}
		}
		#region Component Designer generated code
		//Required by the Windows Form Designer
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent(){
			this._lblStatusLog = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _lblStatusLog
			// 
			this._lblStatusLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblStatusLog.ForeColor = System.Drawing.SystemColors.HotTrack;
			this._lblStatusLog.Location = new System.Drawing.Point(21, 20);
			this._lblStatusLog.Name = "_lblStatusLog";
			this._lblStatusLog.Size = new System.Drawing.Size(100, 17);
			this._lblStatusLog.TabIndex = 1;
			this._lblStatusLog.Text = "Status Log";
			this._lblStatusLog.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._lblStatusLog.Visible = false;
			// 
			// GrabberPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._lblStatusLog);
			this.Name = "GrabberPanel";
			this.Size = new System.Drawing.Size(421, 444);
			this.ResumeLayout(false);

		}
		#endregion


		private void OnBtnStart(object sender, EventArgs e){
			Start();
		}

		private void OnBtnStop(object sender, EventArgs e){
			Stop();
		}

		private void Start(){

			// Only asks the grab control for permission, in mobile mode; nothing here starts the
			// grabber itself. A false answer becomes a warning notification.
			if(false==_grabControl.SendGrabberActivationAllowedRequest(_grabber,eGrabberMode.mobile)) {
				SetUI(this,new UICallbackEventArgs(UICallbackEventArgs.eType.notification,new Notification("Cannot connect to the server, try later.",Notification.eType.tWarning)));
			}
			
		}

		private void Stop(){
			if(null!=_grabber){
				// The grabber is stopped locally first, and only then is the switch to off
				// reported as a local activation.
				_grabber.Stop();
				_grabControl.DistributeGrabberActivationReport(_grabber,eMode.off,eActivationType.local);
			}
		}

		public void OnGrabberStateEvent(object sender, GrabberStateEventArgs e){
			// State events come from the grabber's worker threads; the buttons and the log change
			// on the UI thread only.
			if(InvokeRequired){
				// Re-enters this same method on the UI thread; the worker thread returns without
				// waiting.
				OnUIThread(delegate { OnGrabberStateEvent(sender,e); });
				return;
			}
			// Error and idle both count as idle here, enabling Start and disabling Stop;
			// every transitional state does the reverse.
			switch(e.State){

				case eGrabberState.error:
						Controls2IdleState(true);
				break;

				case eGrabberState.idle:
						Controls2IdleState(true);
				break;
				
				case eGrabberState.starting:
				case eGrabberState.running:
				case eGrabberState.stopping:
				case eGrabberState.preprocess:
				case eGrabberState.paused:
				case eGrabberState.pausing:
					Controls2IdleState(false);
				break;
			}

			// Each event appends a row after the buttons are updated, then scrolls to the newest
			// row.
			_listViewStateLog.Items.Add(new GrabberStateItem(e.State,e.Description,_mainFrame.Settings));
			_listViewStateLog.EnsureVisible(_listViewStateLog.Items.Count-1);
			_listViewStateLog.Refresh();
		}

		/// <summary>
		/// Start and Stop are always set opposite to each other; going idle also blanks the
		/// preview.
		/// </summary>
		private void Controls2IdleState(bool idle){
			_btnStart.Enabled=idle;
			_btnStop.Enabled=!idle;
			if(idle){
				_renderer.SetImage(null);
			}
		}

		private void OnBtnProfile(object sender, EventArgs e){
			GrabberProfileDlg dlg=new GrabberProfileDlg(_grabControl,_grabber);
			dlg.TextChanged +=new EventHandler(OnProfileAliasChanged);
			// Adds the panel's handlers as they are at this moment; handlers subscribed to the
			// panel later do not reach this dialog.
			dlg.UIReflectionRequired +=UIReflectionRequired;
			if(DialogResult.OK == dlg.ShowDialog()){
				// The grabber's status is distributed only when the dialog closes with OK.
				_grabControl.DistributeGrabberStatus(_grabber);
			}
		}

		private void OnProfileAliasChanged(object source, EventArgs e){
			// Renames the panel's parent to the profile alias whenever the dialog's text changes.
			this.Parent.Text=_grabber.Profile.Alias;
		}

		private void OnMouseEnter(object sender, EventArgs e){
		}

		private void OnMouseLeave(object sender, EventArgs e){
		}

		private void OnBtnShowBroadcasted(object sender, EventArgs e){
			try{
				// Launches the URL on a separate thread so that Process.Start cannot hold up the
				// UI thread.
				Thread threadShow = new Thread(new ThreadStart(PreviewProc));
				threadShow.Start();
			}
			catch(Exception){}
		}

		private void PreviewProc(){
			try{
				System.Diagnostics.Process.Start(_grabControl.ClientSettings.CamControlUrl);
			}
			catch(Exception exc){
				// Raised on the launch thread, so SetUI subscribers are called from that thread.
				SetUI(this,new UICallbackEventArgs(UICallbackEventArgs.eType.notification,new Notification(exc.Message,Notification.eType.tError)));
			}
		}

		private void OnBtnArchive(object sender, EventArgs e){
			try{
				// Hands the capture directory to Process.Start to open it; on failure the
				// exception message is shown as an error notification.
				Process.Start(string.Format("{0}",_grabber.Profile.CaptureDir));
			}
			catch(Exception exc){
				SetUI(this,new UICallbackEventArgs(UICallbackEventArgs.eType.notification,new Notification(exc.Message,Notification.eType.tError)));
			}
		}

		public Grabber Grabber{
			get{return _grabber;}
		}
	}
}
