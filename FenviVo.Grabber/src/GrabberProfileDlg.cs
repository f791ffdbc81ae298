/*
 * Lets the user edit one grabber's profile: alias, public flag, capture on/off and capture folder.
 * The constructor fills the controls from the grabber's profile, then subscribes to the grabber's
 * state events and applies the current state at once. Edits go through SetModified, which switches
 * the Ok button. Ok writes the controls back into the profile, asks the grab control to save the
 * configuration, then disposes the dialog. Errors are passed out through UIReflectionRequired.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FenviVo.Events;
using FenviVo.Common;

namespace FenviVo.Grabber 
{
/// <summary>
/// Dialog for editing one grabber's profile; while the grabber is not Idle or Error only the
/// capture folder's button is locked, until capture is ticked here.
/// </summary>
public class GrabberProfileDlg : System.Windows.Forms.Form
{
	/// <summary>
	/// Used only in OnBtnOk, to save the configuration after the profile has been written.
	/// </summary>
	private GrabControl		_grabControl;
	/// <summary>
	/// Supplies the profile values and the state events; subscribed in the constructor,
	/// unsubscribed in Dispose.
	/// </summary>
	private Grabber			_grabber;
	/// <summary>
	/// True only inside the constructor's loading block.
	/// </summary>
	private bool			_isAdjusting = false;
	private TextBox			_txtAlias;
	private Label label6;
	private Button _btnOk;
	private Button _btnCancel;
	private GroupBox _groupGeneral;
	private CheckBox _chkPublic;
	private GroupBox _groupBoxCapture;
	private CheckBox _chkCapture;
	private Button _btnCaptureDir;
	private TextBox _txtCaptureDir;
	private Label label1;
	private System.ComponentModel.Container components = null;

	/// <summary>
	/// Raised through SetUI; OnBtnOk uses it to report errors as notifications.
	/// </summary>
	public event UICallbackEventHandler UIReflectionRequired;
	private void InitializeComponent()
	{
		this._txtAlias = new System.Windows.Forms.TextBox();
		this._groupGeneral = new System.Windows.Forms.GroupBox();
		this.label6 = new System.Windows.Forms.Label();
		this._chkPublic = new System.Windows.Forms.CheckBox();
		this._btnOk = new System.Windows.Forms.Button();
		this._btnCancel = new System.Windows.Forms.Button();
		this._groupBoxCapture = new System.Windows.Forms.GroupBox();
		this._btnCaptureDir = new System.Windows.Forms.Button();
		this._chkCapture = new System.Windows.Forms.CheckBox();
		this.label1 = new System.Windows.Forms.Label();
		this._txtCaptureDir = new System.Windows.Forms.TextBox();
		this._groupGeneral.SuspendLayout();
		this._groupBoxCapture.SuspendLayout();
		this.SuspendLayout();
		// 
		// _txtAlias
		// 
		this._txtAlias.Location = new System.Drawing.Point(14, 39);
		this._txtAlias.Name = "_txtAlias";
		this._txtAlias.Size = new System.Drawing.Size(389, 20);
		this._txtAlias.TabIndex = 1;
		this._txtAlias.Text = "";
		this._txtAlias.TextChanged += new EventHandler(this.OnChanged);
		// 
		// _groupGeneral
		// 
		this._groupGeneral.Controls.Add(this.label6);
		this._groupGeneral.Controls.Add(this._chkPublic);
		this._groupGeneral.Controls.Add(this._txtAlias);
		this._groupGeneral.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
		this._groupGeneral.Location = new System.Drawing.Point(10, 13);
		this._groupGeneral.Name = "_groupGeneral";
		this._groupGeneral.Size = new System.Drawing.Size(416, 98);
		this._groupGeneral.TabIndex = 0;
		this._groupGeneral.TabStop = false;
		this._groupGeneral.Text = "General";
		// 
		// label6
		// 
		this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this.label6.Location = new System.Drawing.Point(14, 15);
		this.label6.Name = "label6";
		this.label6.Size = new System.Drawing.Size(93, 23);
		this.label6.TabIndex = 0;
		this.label6.Text = "Alias";
		this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// _chkPublic
		// 
		this._chkPublic.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this._chkPublic.Location = new System.Drawing.Point(14, 64);
		this._chkPublic.Name = "_chkPublic";
		this._chkPublic.Size = new System.Drawing.Size(384, 24);
		this._chkPublic.TabIndex = 2;
		this._chkPublic.Text = "&Public (any FenviVo user can watch)";
		this._chkPublic.Click += new EventHandler(this.OnChkPublic);
		// 
		// _btnOk
		// 
		this._btnOk.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
		this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
		this._btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
		this._btnOk.Location = new System.Drawing.Point(269, 246);
		this._btnOk.Name = "_btnOk";
		this._btnOk.TabIndex = 2;
		this._btnOk.Text = "&Ok";
		this._btnOk.Click += new EventHandler(this.OnBtnOk);
		// 
		// _btnCancel
		// 
		this._btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
		this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this._btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
		this._btnCancel.Location = new System.Drawing.Point(351, 246);
		this._btnCancel.Name = "_btnCancel";
		this._btnCancel.TabIndex = 3;
		this._btnCancel.Text = "&Cancel";
		this._btnCancel.Click += new EventHandler(this.OnBtnCancel);
		// 
		// _groupBoxCapture
		// 
		this._groupBoxCapture.Controls.Add(this._btnCaptureDir);
		this._groupBoxCapture.Controls.Add(this._chkCapture);
		this._groupBoxCapture.Controls.Add(this.label1);
		this._groupBoxCapture.Controls.Add(this._txtCaptureDir);
		this._groupBoxCapture.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
		this._groupBoxCapture.Location = new System.Drawing.Point(10, 122);
		this._groupBoxCapture.Name = "_groupBoxCapture";
		this._groupBoxCapture.Size = new System.Drawing.Size(416, 113);
		this._groupBoxCapture.TabIndex = 1;
		this._groupBoxCapture.TabStop = false;
		this._groupBoxCapture.Text = "Capture";
		// 
		// _btnCaptureDir
		// 
		this._btnCaptureDir.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
		this._btnCaptureDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this._btnCaptureDir.Location = new System.Drawing.Point(380, 76);
		this._btnCaptureDir.Name = "_btnCaptureDir";
		this._btnCaptureDir.Size = new System.Drawing.Size(23, 23);
		this._btnCaptureDir.TabIndex = 2;
		this._btnCaptureDir.Text = "...";
		this._btnCaptureDir.TextAlign = System.Drawing.ContentAlignment.TopCenter;
		this._btnCaptureDir.Click += new EventHandler(this.OnBtnCaptureDir);
		// 
		// _chkCapture
		// 
		this._chkCapture.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this._chkCapture.Location = new System.Drawing.Point(14, 18);
		this._chkCapture.Name = "_chkCapture";
		this._chkCapture.Size = new System.Drawing.Size(55, 24);
		this._chkCapture.TabIndex = 0;
		this._chkCapture.Text = "&On";
		this._chkCapture.CheckedChanged += new EventHandler(this.OnChkCapture);
		// 
		// label1
		// 
		this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this.label1.Location = new System.Drawing.Point(14, 51);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(93, 23);
		this.label1.TabIndex = 13;
		this.label1.Text = "Directory";
		this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// _txtCaptureDir
		// 
		this._txtCaptureDir.Location = new System.Drawing.Point(14, 78);
		this._txtCaptureDir.Name = "_txtCaptureDir";
		this._txtCaptureDir.ReadOnly = true;
		this._txtCaptureDir.Size = new System.Drawing.Size(359, 20);
		this._txtCaptureDir.TabIndex = 1;
		this._txtCaptureDir.Text = "";
		// 
		// GrabberProfileDlg
		// 
		this.AcceptButton = this._btnOk;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.CancelButton = this._btnCancel;
		this.ClientSize = new System.Drawing.Size(438, 281);
		this.Controls.Add(this._btnCancel);
		this.Controls.Add(this._groupGeneral);
		this.Controls.Add(this._btnOk);
		this.Controls.Add(this._groupBoxCapture);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "GrabberProfileDlg";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Profile";
		this._groupGeneral.ResumeLayout(false);
		this._groupBoxCapture.ResumeLayout(false);
		this.ResumeLayout(false);

	}
	public GrabberProfileDlg(GrabControl grabControl,Grabber grabber)
	{
		InitializeComponent();
		// Suppresses SetModified while controls are filled from the profile, so loading values
		// does not count as an edit.
		_isAdjusting = true;
		_grabControl = grabControl;
		_grabber = grabber;

		_txtAlias.Text = _grabber.Profile.Alias;
		this.Text = _grabber.Profile.Alias;
		_chkPublic.Checked = _grabber.Profile.Public;
		_chkCapture.Checked = _grabber.Profile.SaveCapture;
		// Both folder controls follow the capture flag, so a profile with SaveCapture false opens
		// with the folder picker off.
		_txtCaptureDir.Enabled = _btnCaptureDir.Enabled = _grabber.Profile.SaveCapture;
		_txtCaptureDir.Text = _grabber.Profile.CaptureDir;

		_isAdjusting = false;
		// Subscribed after filling the controls; the direct call applies the current state at once
		// rather than waiting for the next change.
		_grabber.StateEventHandler += new GrabberStateEventHandler(this.OnGrabberStateEvent);
		OnGrabberStateEvent(this,new GrabberStateEventArgs(_grabber.Profile.Mode,_grabber.State));
	}

	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			// Unsubscribes so the grabber no longer holds this dialog through its state event once
			// it is closed.
			_grabber.StateEventHandler -= new GrabberStateEventHandler(this.OnGrabberStateEvent);
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	public void OnGrabberStateEvent(object sender, GrabberStateEventArgs e)
	{
		// State events come from the grabber's worker threads; the controls change on the UI
		// thread only.
		if(InvokeRequired) {
			// BeginInvoke queues the call and returns at once; any exception while queuing is
			// swallowed and that state change is dropped.
			try { BeginInvoke(new GrabberStateEventHandler(OnGrabberStateEvent), new object[] { sender, e }); } catch(Exception) {}
			return;
		}
		switch(e.State) {
			case eGrabberState.error:
			case eGrabberState.idle:
				// Only the folder button is touched; alias, public and capture stay editable in
				// every state.
				EnableControls(true);
				break;
			case eGrabberState.paused:
			case eGrabberState.pausing:
			case eGrabberState.preprocess:
			case eGrabberState.running:
			case eGrabberState.starting:
			case eGrabberState.stopping:
				EnableControls(false);
				break;
			// Unlisted states leave the controls as they are.
			default:
				break;
		}
	}

	private void OnChanged(object sender, System.EventArgs e)
	{
		// Any keystroke counts as an edit, even one that restores the loaded text.
		SetModified(true);
	}
	private void SetModified(bool state)
	{
		// During initial loading the Ok button state is left unchanged.
		if(_isAdjusting == false) {
			// Ok starts enabled; only a successful save passes false here.
			_btnOk.Enabled = state;
		}
	}

	private void OnBtnOk(object sender, System.EventArgs e)
	{
		try {
			_grabber.Profile.Alias = _txtAlias.Text;
			_grabber.Profile.Public = _chkPublic.Checked;
			// The folder is set first: turning capture on starts the recorder at once in it.
			_grabber.Profile.CaptureDir = _txtCaptureDir.Text;
			_grabber.Profile.SaveCapture = _chkCapture.Checked;

			// Modified is cleared only if saving succeeds; the dialog is disposed either way
			// unless an exception is thrown.
			if(_grabControl.SaveConfiguration())
				SetModified(false);
			this.Text = _grabber.Profile.Alias;
			// Runs the unsubscription in Dispose, so the grabber stops calling into this dialog.
			Dispose(true);
		}
		catch(Exception Err) {
			// Failures are not shown here but passed to UIReflectionRequired subscribers; with
			// none attached the error goes unreported.
			this.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.notification,new Notification(Err.Message, Notification.eType.tError) )); 
	
		}

	}

	private void EnableControls(bool enable)
	{
		// The folder button needs both an unlocked grabber and capture turned on.
		_btnCaptureDir.Enabled = enable && _chkCapture.Checked;
	}
	private void OnBtnCancel(object sender, System.EventArgs e)
	{
		// Nothing is written back; edits in the controls are discarded.
		Dispose(true);
	}
	public void SetUI(object sender,UICallbackEventArgs e) 
	{
		// Handlers run synchronously on the caller's thread, which is the UI thread when called
		// from OnBtnOk.
		if(UIReflectionRequired != null) UIReflectionRequired(sender,e);
	}

	private void OnChkPublic(object sender, System.EventArgs e)
	{
		SetModified(true);
	}

	private void OnChkCapture(object sender, System.EventArgs e)
	{
		// Also runs when the constructor sets Checked from the profile; there _isAdjusting keeps
		// SetModified from acting.
		_btnCaptureDir.Enabled = _txtCaptureDir.Enabled = _chkCapture.Checked;
		SetModified(true);
	}

	private void OnBtnCaptureDir(object sender, System.EventArgs e)
	{
		FolderBrowserDialog dlg = new FolderBrowserDialog();
		// Opens at the current folder; on cancel nothing changes.
		dlg.SelectedPath = _txtCaptureDir.Text;
		// The folder text box is read-only, so this modal browser is the only way to change the
		// folder.
		if(DialogResult.OK == dlg.ShowDialog()) {
			_txtCaptureDir.Text = dlg.SelectedPath;
			SetModified(true);
		}
	}

	}
}
