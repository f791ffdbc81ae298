/*
 * A preferences page with one check box, bound to CheckForUpdate in the main frame control's
 * settings. The constructor runs Restore, which loads the box with _isAdjusting set so the load
 * does not count as an edit. Toggling it afterwards flags this panel and calls SetModified on the
 * dialog, and Save writes the box back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Preferences page for the grabber's own settings (grabber.xml); the update check is the only
	/// one the user may change.
	/// </summary>
	public class CommonSettingsPanel : System.Windows.Forms.UserControl, ISettingsControl, IMultilingualControl
	{
		private SettingsDlg _dlg;
		private bool _isModified = false;
		// Suppresses SetModified while the check box is filled from the settings.
		private bool _isAdjusting = false;
		private GroupBox _groupBoxUpdate;
		private CheckBox _chkCheckForUpdate;

		public CommonSettingsPanel(SettingsDlg dlg)
		{
			_dlg = dlg;
			InitializeComponent();
			Restore();
		}

		private void InitializeComponent()
		{
			this._groupBoxUpdate = new System.Windows.Forms.GroupBox();
			this._chkCheckForUpdate = new System.Windows.Forms.CheckBox();
			this._groupBoxUpdate.SuspendLayout();
			this.SuspendLayout();
			// 
			// _groupBoxUpdate
			// 
			this._groupBoxUpdate.Controls.Add(this._chkCheckForUpdate);
			this._groupBoxUpdate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBoxUpdate.Location = new System.Drawing.Point(10, 10);
			this._groupBoxUpdate.Name = "_groupBoxUpdate";
			this._groupBoxUpdate.Size = new System.Drawing.Size(300, 60);
			this._groupBoxUpdate.TabIndex = 0;
			this._groupBoxUpdate.TabStop = false;
			// 
			// _chkCheckForUpdate
			// 
			this._chkCheckForUpdate.Location = new System.Drawing.Point(14, 22);
			this._chkCheckForUpdate.Name = "_chkCheckForUpdate";
			this._chkCheckForUpdate.Size = new System.Drawing.Size(270, 24);
			this._chkCheckForUpdate.TabIndex = 0;
			this._chkCheckForUpdate.CheckedChanged += new System.EventHandler(this.OnChkCheckForUpdate);
			// 
			// CommonSettingsPanel
			// 
			this.Controls.Add(this._groupBoxUpdate);
			this.Name = "CommonSettingsPanel";
			this.Size = new System.Drawing.Size(327, 324);
			this._groupBoxUpdate.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void OnChkCheckForUpdate(object sender, EventArgs e)
		{
			if (!_isAdjusting)
			{
				_isModified = true;
				_dlg.SetModified();
			}
		}

		#region ISettingsControl

		public void Restore()
		{
			_isAdjusting = true;
			_chkCheckForUpdate.Checked = _dlg.MainFrame.Control.Settings.CheckForUpdate;
			_isAdjusting = false;
			_isModified = false;
		}

		public void Save()
		{
			// Writes the value even when it is unchanged, then clears only this panel's flag.
			_dlg.MainFrame.Control.Settings.CheckForUpdate = _chkCheckForUpdate.Checked;
			_isModified = false;
		}

		public bool IsModifiedDataValid
		{
			get { return true; }
		}

		public bool IsModified
		{
			get { return _isModified; }
		}

		#endregion

		public void InitLabels()
		{
			_groupBoxUpdate.Text = "Updates";
			_chkCheckForUpdate.Text = "&Check for a newer version after sign-in";
		}
	}
}
