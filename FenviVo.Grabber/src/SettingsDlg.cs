/*
 * A preferences dialog shows one tab page per settings control and keeps the pages in step with
 * its OK, Apply and Cancel buttons. OK and Apply first check every modified page and stop if any
 * page reports invalid data. Otherwise they save the modified pages, then the main frame's
 * settings, then its control's settings. Cancel restores the pages. UISettings holds eight state
 * colours, reads them from an XML file and writes them back as "R;G;B" text, raising Modified
 * whenever a colour is set.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenviVo.Grabber {
using Generic = FenviVo.Generic;
public class SettingsDlg : System.Windows.Forms.Form, IMultilingualControl
{
	/// <summary>
	/// The window whose Settings and Control.Settings are persisted on OK and Apply; the pages get
	/// it through the MainFrame property, since each is built with this dialog.
	/// </summary>
	private MainFrame _mainFrame;
	private System.Windows.Forms.TabControl _tabControl;
	private System.Windows.Forms.TabPage _tabPageUserDetails;
	private System.Windows.Forms.Button _btnApply;
	private System.Windows.Forms.Button _btnCancel;
	private System.Windows.Forms.Button _btnOK;
	private System.ComponentModel.Container components = null;
	/// <summary>
	/// Set by SetModified and cleared only by Apply. OK reads it to decide whether to save, and
	/// Cancel reads it to decide whether to restore.
	/// </summary>
	private bool _isModified;
	/// <summary>
	/// Both lists receive the same controls in AddTab; the loops cast entries to ISettingsControl
	/// and IMultilingualControl respectively.
	/// </summary>
	private ArrayList _settingsControls;
	private ArrayList _multilingualControls;

	public SettingsDlg(MainFrame mainWnd)
	{
		InitializeComponent();

        _mainFrame = mainWnd;

		_isModified =false;
		_settingsControls = new ArrayList();
		_multilingualControls = new ArrayList();
		// Apply stays disabled until some page calls SetModified.
		_btnApply.Enabled = false;

		// create the pages
		AddTab("Color Scheme", new ColorSchemePanel(this) );
		// Call order sets the tab order and the order in which pages are validated, saved and
		// relabelled.
		AddTab("Common", new CommonSettingsPanel(this) );
		// Runs after the pages are added, so the pages' labels are translated as well as the
		// buttons'.
		InitLabels();
	}

	/// <summary>
	/// The control is docked to fill a new tab page. Because the dialog's loops cast every entry,
	/// each control passed here must implement both ISettingsControl and IMultilingualControl.
	/// </summary>
	private void AddTab(string tabLabel, Control control)
	{
		TabPage page = new TabPage(tabLabel);
		_tabControl.Controls.Add(page);

		control.Dock = DockStyle.Fill;
		page.Controls.Add(control);

		_settingsControls.Add(control);
		_multilingualControls.Add(control);
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing ) {
		if (disposing && (components != null))
			components.Dispose();

		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
		this._tabControl = new System.Windows.Forms.TabControl();
		this._tabPageUserDetails = new System.Windows.Forms.TabPage();
		this._btnApply = new System.Windows.Forms.Button();
		this._btnCancel = new System.Windows.Forms.Button();
		this._btnOK = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// _tabControl
		// 
		this._tabControl.Location = new System.Drawing.Point(6, 5);
		this._tabControl.Name = "_tabControl";
		this._tabControl.SelectedIndex = 0;
		this._tabControl.Size = new System.Drawing.Size(335, 350);
		this._tabControl.TabIndex = 0;
		// 
		// _tabPageUserDetails
		// 
		this._tabPageUserDetails.Location = new System.Drawing.Point(4, 22);
		this._tabPageUserDetails.Name = "_tabPageUserDetails";
		this._tabPageUserDetails.Size = new System.Drawing.Size(562, 261);
		this._tabPageUserDetails.TabIndex = 0;
		this._tabPageUserDetails.Text = "User Details";
		// 
		// _btnApply
		// 
		this._btnApply.Enabled = false;
		this._btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this._btnApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this._btnApply.Location = new System.Drawing.Point(265, 366);
		this._btnApply.Name = "_btnApply";
		this._btnApply.TabIndex = 3;
		this._btnApply.Text = "Apply";
		this._btnApply.Click += new System.EventHandler(this.OnBtnApply);
		// 
		// _btnCancel
		// 
		this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this._btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this._btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this._btnCancel.Location = new System.Drawing.Point(182, 366);
		this._btnCancel.Name = "_btnCancel";
		this._btnCancel.TabIndex = 2;
		this._btnCancel.Text = "Cancel";
		this._btnCancel.Click += new System.EventHandler(this.OnBtnCancel);
		// 
		// _btnOK
		// 
		this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this._btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this._btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
		this._btnOK.Location = new System.Drawing.Point(99, 366);
		this._btnOK.Name = "_btnOK";
		this._btnOK.TabIndex = 1;
		this._btnOK.Text = "OK";
		this._btnOK.Click += new System.EventHandler(this.OnBtnOK);
		// 
		// SettingsDlg
		// 
		this.AcceptButton = this._btnOK;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(349, 399);
		this.Controls.Add(this._btnOK);
		this.Controls.Add(this._btnCancel);
		this.Controls.Add(this._btnApply);
		this.Controls.Add(this._tabControl);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "SettingsDlg";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Preferences";
		this.Load += new System.EventHandler(this.OnLoad);
		this.ResumeLayout(false);
	}
	#endregion

	/// <summary>
	/// Validation runs over all pages before any page is saved. One invalid page therefore returns
	/// early, saves nothing and leaves the dialog visible.
	/// </summary>
	private void OnBtnOK(object sender, System.EventArgs e)
	{
		// stop if any data invalid.
		foreach (ISettingsControl ctrl in _settingsControls) {
			// Unmodified pages are not validated.
			if (ctrl.IsModified && !ctrl.IsModifiedDataValid) {
				return;
			}
		}

		// save data if modified.
		if (_isModified)
		{
			foreach (ISettingsControl ctrl in _settingsControls) {
				if (ctrl.IsModified) {
                    ctrl.Save();
				}
			}
			// The pages are saved first, then the main frame settings, then the control settings,
			// following the ordering comment below.
			_mainFrame.Settings.Save();

			// execute after _mainFrame.Settings.Save();
			this._mainFrame.Control.Settings.Save();
		}

		// close the dialog
		this.Hide();
	}

	private void OnBtnCancel(object sender, System.EventArgs e)
	{
		Cancel();
	}

	/// <summary>
	/// When anything changed, every page is restored, not only the modified ones. The dialog is
	/// hidden rather than closed.
	/// </summary>
	private void Cancel() {
		if (_isModified) {
			foreach (ISettingsControl ctrl in _settingsControls) {
				ctrl.Restore();
			}
		}
		this.Hide();
	}

	private void OnBtnApply(object sender, System.EventArgs e)
	{
		// stop if any data invalid.
		foreach (ISettingsControl ctrl in _settingsControls) {
			if (ctrl.IsModified && !ctrl.IsModifiedDataValid) {
				return;
			}
		}

		// save data if modified.
		_isModified = _btnApply.Enabled = false;
		// The flag and the Apply button are reset before the pages save. Unlike OK, Apply keeps
		// the dialog open.
		foreach (ISettingsControl ctrl in _settingsControls) {
			if (ctrl.IsModified) {
                ctrl.Save();
			}
		}
		_mainFrame.Settings.Save();

		// execute after _mainFrame.Settings.Save();
		this._mainFrame.Control.Settings.Save();
	}

	private void OnLoad(object sender, System.EventArgs e) {
	}

    /// <summary>
    /// A page reports a change through this method: the dialog becomes dirty and Apply becomes
    /// clickable.
    /// </summary>
    public void SetModified() {
        _isModified = _btnApply.Enabled = true;
    }

	public MainFrame MainFrame {
		get {
			return(_mainFrame);
		}
	}

	/// <summary>
	/// Button captions come from the string table keys; then each page relabels itself.
	/// </summary>
	public void InitLabels()
	{
		_btnOK.Text = Generic.StringTable.GetString("LBL_OK");
		_btnCancel.Text = Generic.StringTable.GetString("LBL_CANCEL");
		_btnApply.Text = Generic.StringTable.GetString("LBL_APPLY");

		foreach (IMultilingualControl control in this._multilingualControls) {
			control.InitLabels();
		}
	}
}

/******************************************************************************************/

public class UISettings {

	#region * events / notification

	/// <summary>
	/// Raised by every colour setter, even when the value does not change.
	/// </summary>
	public event System.EventHandler Modified;

	private void NotifyModifiedListeners() {
		// The flag is set before listeners run, so handlers already see the object as modified.
		_isModified = true;
		if (Modified != null) Modified(this, System.EventArgs.Empty);
	}

	#endregion

    #region * attributes

	private string _fileName = "";
	private bool _isModified = false;

	/// <summary>
	/// Built-in defaults. Load uses each current value as the fallback for a missing node, so a
	/// file lacking a node keeps the default.
	/// </summary>
	private System.Drawing.Color _colorIdle = StringToColor("100;174;219");
	private System.Drawing.Color _colorStopping = StringToColor("255;140;0");
	private System.Drawing.Color _colorPreprocess = StringToColor("130;130;255");
	private System.Drawing.Color _colorStarting = StringToColor("213;255;255");
	private System.Drawing.Color _colorRunning = StringToColor("187;244;187");
	private System.Drawing.Color _colorPaused = StringToColor("245;222;179");
	private System.Drawing.Color _colorPausing = StringToColor("192;192;192");
	private System.Drawing.Color _colorError = StringToColor("255;113;113");

	#endregion

    #region * constructors/destructors

    public UISettings(string file) {
		// A null or empty name falls back to "grabber_ui.xml". Loading happens at once, so a
		// missing file is created with the defaults.
		_fileName = (file == null || file.Equals("")) ? "grabber_ui.xml" : file;
		Load();
	}

	/// <summary>
	/// At finalization, unsaved colour changes are written to the file.
	/// </summary>
	~UISettings() {
		if (_isModified) Save();
	}

	#endregion

    #region * methods

	/// <summary>
	/// A missing file is written with the current colours and returns Save's result. Otherwise each
	/// colour is read by XPath. Any exception is logged and false is returned, and colours assigned
	/// before the failure keep their new values.
	/// </summary>
	public bool Load() {
		bool ret = false;

		System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

		if (!System.IO.File.Exists(_fileName))
			ret = Init();
		else {
			try {
				System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(_fileName);
				// External resources such as DTDs are not resolved while parsing.
				reader.XmlResolver = null;
				try { doc.Load(reader); } finally { reader.Close(); }

				System.Xml.XmlNodeList nodeList = doc.DocumentElement.ChildNodes;

				// A malformed node value becomes White through StringToColor, not an exception.
				_colorIdle = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/idle", ColorToString(_colorIdle)));
				_colorStopping = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/stopping", ColorToString(_colorStopping)));
				_colorPreprocess = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/preprocess", ColorToString(_colorPreprocess)));
				_colorStarting = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/starting", ColorToString(_colorStarting)));
				_colorRunning = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/running", ColorToString(_colorRunning)));
				_colorPaused = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/paused", ColorToString(_colorPaused)));
				_colorPausing = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/pausing", ColorToString(_colorPausing)));
				_colorError = StringToColor(Generic.Util.GetXmlNodeData(doc, "/sysadmin_ui/color_scheme/error", ColorToString(_colorError)));

				ret = true;
			} catch (System.Exception e) {
				Generic.Logger.WriteLog(e.Message, Generic.Logger.LOG_ERROR);
				Generic.Logger.WriteLog(e.StackTrace, Generic.Logger.LOG_ERROR);
			}
		}

		return(ret);
	}

	/// <summary>
	/// Save builds its elements from these names, while Load spells the same paths literally, so a
	/// rename must change both.
	/// </summary>
	private const string NODE_SYSADMIN_UI		= "sysadmin_ui";
	private const string NODE_COLOR_SCHEME		= "color_scheme";
	private const string NODE_IDLE			 	= "idle";
	private const string NODE_PREPROCESS 	   	= "preprocess";
	private const string NODE_STARTING		   	= "starting";
	private const string NODE_RUNNING			= "running";
	private const string NODE_STOPPING 			= "stopping";
	private const string NODE_PAUSING 			= "pausing";
	private const string NODE_PAUSED 			= "paused";
	private const string NODE_ERROR 			= "error";

	/// <summary>
	/// Builds a new document from scratch and overwrites the whole file. Only a successful write
	/// clears the modified flag; a failure is logged and returns false.
	/// </summary>
	public bool Save() {
		bool ret = false;
		try {
			System.Xml.XmlDocument	doc = new System.Xml.XmlDocument();
			doc.LoadXml("<sysadmin_ui></sysadmin_ui>");
			System.Xml.XmlElement el = null;

			/* GroupBox - Color Scheme */

			el = doc.CreateElement(NODE_COLOR_SCHEME);
			doc.DocumentElement.AppendChild(el);

			System.Xml.XmlNode node = el;
			#region color nodes

			el = doc.CreateElement(NODE_IDLE);
			el.InnerText = ColorToString(_colorIdle);
			node.AppendChild(el);
            
			el = doc.CreateElement(NODE_PREPROCESS);
			el.InnerText = ColorToString(_colorPreprocess);
			node.AppendChild(el);

			el = doc.CreateElement(NODE_STARTING);
			el.InnerText = ColorToString(_colorStarting);
			node.AppendChild(el);

			el = doc.CreateElement(NODE_RUNNING);
			el.InnerText = ColorToString(_colorRunning);
			node.AppendChild(el);

			el = doc.CreateElement(NODE_STOPPING);
			el.InnerText = ColorToString(_colorStopping);
			node.AppendChild(el);

			el = doc.CreateElement(NODE_PAUSING);
			el.InnerText = ColorToString(_colorPausing);
			node.AppendChild(el);

			el = doc.CreateElement(NODE_PAUSED);
			el.InnerText = ColorToString(_colorPaused);
			node.AppendChild(el);

			el = doc.CreateElement(NODE_ERROR);
			el.InnerText = ColorToString(_colorError);
			node.AppendChild(el);

			#endregion

	        /* write the file */
			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(_fileName, System.Text.Encoding.UTF8);
			doc.Save(writer);
			writer.Close();

			_isModified = false;
			ret = true;
		} catch (System.Exception e) {
			Generic.Logger.WriteLog(e.Message, Generic.Logger.LOG_ERROR);
			Generic.Logger.WriteLog(e.StackTrace, Generic.Logger.LOG_ERROR);
		}

		return(ret);
	}

	/// <summary>
	/// Creates the file by writing the current (default) colours.
	/// </summary>
	private bool Init() {
		bool ret = false;
		try {
			// create new file
			ret = this.Save();
		} catch (System.Exception e) {
			Generic.Logger.WriteLog(e.Message, Generic.Logger.LOG_ERROR);
			Generic.Logger.WriteLog(e.StackTrace, Generic.Logger.LOG_ERROR);
		}

		return(ret);
	}
    #endregion

    #region * properties

	public System.Drawing.Color ColorIdle {
		get { return(_colorIdle); }
		set {_colorIdle = value; NotifyModifiedListeners(); }
	}
	public System.Drawing.Color ColorPreprocess {
		get { return(_colorPreprocess); }
		set {_colorPreprocess = value; NotifyModifiedListeners(); }
	}
	public System.Drawing.Color ColorStarting {
		get { return(_colorStarting); }
		set {_colorStarting = value; NotifyModifiedListeners(); }
	}
	public System.Drawing.Color ColorRunning {
		get { return(_colorRunning); }
		set {_colorRunning = value; NotifyModifiedListeners(); }
	}
	public System.Drawing.Color ColorStopping {
		get { return(_colorStopping); }
		set {_colorStopping = value; NotifyModifiedListeners(); }
	}
	public System.Drawing.Color ColorPausing {
		get { return(_colorPausing); }
		set {_colorPausing = value; NotifyModifiedListeners(); }
	}
	public System.Drawing.Color ColorPaused {
		get { return(_colorPaused); }
		set {_colorPaused = value; NotifyModifiedListeners(); }
	}
	public System.Drawing.Color ColorError {
		get { return(_colorError); }
		set {_colorError = value; NotifyModifiedListeners(); }
	}

	#endregion

    #region * conversion

	private const string RGB_SEPARATOR = ";";
	/// <summary>
	/// Splits on ';' and byte-parses the first three tokens; extra tokens are ignored and alpha is
	/// 255. For example, "100;174;219" gives R=100, G=174, B=219. Null, fewer than three tokens,
	/// non-numbers or values over 255 such as "300" all give White.
	/// </summary>
	static private System.Drawing.Color StringToColor(string rgb) {
		try {
			string[] tokens = rgb.Split(RGB_SEPARATOR.ToCharArray());
			return(Color.FromArgb(byte.Parse(tokens[0]), byte.Parse(tokens[1]), byte.Parse(tokens[2])));
		} catch (System.Exception) {
			return(Color.White);
		}
	}

	/// <summary>
	/// Inverse of StringToColor, and alpha is dropped: R=255, G=140, B=0 gives "255;140;0".
	/// </summary>
	static private string ColorToString(System.Drawing.Color color) {
		return( String.Format("{0}{1}{2}{3}{4}", color.R, RGB_SEPARATOR, color.G, RGB_SEPARATOR, color.B));
	}

	#endregion

}

/******************************************************************************************/

public interface ISettingsControl {

	/// <summary>
	/// Restore discards a page's edits and Save commits them. The dialog reads IsModifiedDataValid
	/// only for pages whose IsModified is true.
	/// </summary>
	void Restore();
	void Save();
	bool IsModifiedDataValid {
		get;
	}
	bool IsModified {
		get;
	}

}

public interface IMultilingualControl {

	/// <summary>
	/// Reapplies the control's caption texts from the string table.
	/// </summary>
	void InitLabels();

}

}
