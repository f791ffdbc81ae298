/*
 * Shows one label and one swatch button per grabber state, and keeps each chosen colour in the
 * button's BackColor until Save copies it into the main frame's UISettings. The constructor runs
 * Restore, which fills the swatches with _isAdjusting set, so loading is not counted as an edit.
 * Any later BackColor change marks this panel and the dialog as modified. Index i of _lblStates
 * and _btnColors always belongs to STATES[i].
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Preferences page for the colours of the state log rows. Each state has a swatch button whose
	/// back colour holds the chosen colour until the dialog saves it into the UI settings.
	/// </summary>
	public class ColorSchemePanel : System.Windows.Forms.UserControl, ISettingsControl, IMultilingualControl
	{
		/// <summary>
		/// Sets the row order and the tab order. GetColor and SetColor must handle every entry, and
		/// the group box grows 30 pixels per entry: 30 + 8 × 30 = 270.
		/// </summary>
		private static readonly eGrabberState[] STATES = new eGrabberState[] {
			eGrabberState.idle, eGrabberState.preprocess, eGrabberState.starting, eGrabberState.running,
			eGrabberState.stopping, eGrabberState.pausing, eGrabberState.paused, eGrabberState.error };

		private SettingsDlg _dlg;
		private bool _isModified = false;
		// Suppresses SetModified while the swatches are filled from the settings.
		private bool _isAdjusting = false;
		private GroupBox _groupBoxColors;
		private Label[] _lblStates;
		private Button[] _btnColors;

		public ColorSchemePanel(SettingsDlg dlg)
		{
			_dlg = dlg;
			InitializeComponent();
			Restore();
		}

		/// <summary>
		/// Row i sits at y = 22 + 30·i, so the eighth row starts at 232 and ends at 255, inside the
		/// 270-pixel group box.
		/// </summary>
		private void InitializeComponent()
		{
			this._groupBoxColors = new System.Windows.Forms.GroupBox();
			this._lblStates = new Label[STATES.Length];
			this._btnColors = new Button[STATES.Length];
			this._groupBoxColors.SuspendLayout();
			this.SuspendLayout();

			for (int i = 0; i < STATES.Length; i++)
			{
				this._lblStates[i] = new System.Windows.Forms.Label();
				this._lblStates[i].Location = new System.Drawing.Point(14, 22 + i * 30);
				this._lblStates[i].Size = new System.Drawing.Size(150, 23);
				this._lblStates[i].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				this._groupBoxColors.Controls.Add(this._lblStates[i]);

				this._btnColors[i] = new System.Windows.Forms.Button();
				this._btnColors[i].FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this._btnColors[i].Location = new System.Drawing.Point(180, 22 + i * 30);
				this._btnColors[i].Name = "_btnColor" + SystemDefinitions.GrabberStateToString(STATES[i]);
				this._btnColors[i].Size = new System.Drawing.Size(100, 23);
				this._btnColors[i].TabIndex = i;
				this._btnColors[i].Click += new System.EventHandler(this.OnBtnColor);
				this._btnColors[i].BackColorChanged += new System.EventHandler(this.OnColorChanged);
				this._groupBoxColors.Controls.Add(this._btnColors[i]);
			}
			// 
			// _groupBoxColors
			// 
			this._groupBoxColors.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBoxColors.Location = new System.Drawing.Point(10, 10);
			this._groupBoxColors.Name = "_groupBoxColors";
			this._groupBoxColors.Size = new System.Drawing.Size(300, 30 + STATES.Length * 30);
			this._groupBoxColors.TabIndex = 0;
			this._groupBoxColors.TabStop = false;
			// 
			// ColorSchemePanel
			// 
			this.Controls.Add(this._groupBoxColors);
			this.Name = "ColorSchemePanel";
			this.Size = new System.Drawing.Size(327, 324);
			this._groupBoxColors.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void OnBtnColor(object sender, EventArgs e)
		{
			Button btn = (Button)sender;
			ColorDialog dlg = new ColorDialog();
			dlg.Color = btn.BackColor;
			// Only OK changes the swatch; that BackColor change then reaches OnColorChanged.
			if (DialogResult.OK == dlg.ShowDialog(this))
			{
				btn.BackColor = dlg.Color;
			}
		}

		private void OnColorChanged(object sender, EventArgs e)
		{
			if (!_isAdjusting)
			{
				_isModified = true;
				_dlg.SetModified();
			}
		}

		private Color GetColor(eGrabberState state)
		{
			UISettings settings = _dlg.MainFrame.Settings;
			switch (state)
			{
				case eGrabberState.idle:		return settings.ColorIdle;
				case eGrabberState.preprocess:	return settings.ColorPreprocess;
				case eGrabberState.starting:	return settings.ColorStarting;
				case eGrabberState.running:		return settings.ColorRunning;
				case eGrabberState.stopping:	return settings.ColorStopping;
				case eGrabberState.pausing:		return settings.ColorPausing;
				case eGrabberState.paused:		return settings.ColorPaused;
				// Any state not listed, error included, reads ColorError.
				default:						return settings.ColorError;
			}
		}

		private void SetColor(eGrabberState state, Color color)
		{
			UISettings settings = _dlg.MainFrame.Settings;
			switch (state)
			{
				case eGrabberState.idle:		settings.ColorIdle = color;			break;
				case eGrabberState.preprocess:	settings.ColorPreprocess = color;	break;
				case eGrabberState.starting:	settings.ColorStarting = color;		break;
				case eGrabberState.running:		settings.ColorRunning = color;		break;
				case eGrabberState.stopping:	settings.ColorStopping = color;		break;
				case eGrabberState.pausing:		settings.ColorPausing = color;		break;
				case eGrabberState.paused:		settings.ColorPaused = color;		break;
				// A state missing from this switch is ignored, so its setting is left unchanged.
				case eGrabberState.error:		settings.ColorError = color;		break;
			}
		}

		#region ISettingsControl

		public void Restore()
		{
			_isAdjusting = true;
			for (int i = 0; i < STATES.Length; i++)
			{
				_btnColors[i].BackColor = GetColor(STATES[i]);
			}
			_isAdjusting = false;
			_isModified = false;
		}

		public void Save()
		{
			for (int i = 0; i < STATES.Length; i++)
			{
				// Writes every swatch back, changed or not.
				SetColor(STATES[i], _btnColors[i].BackColor);
			}
			_isModified = false;
		}

		public bool IsModifiedDataValid
		{
			// Any colour is accepted, so there is nothing to validate.
			get { return true; }
		}

		public bool IsModified
		{
			get { return _isModified; }
		}

		#endregion

		public void InitLabels()
		{
			_groupBoxColors.Text = "State Log Colors";
			for (int i = 0; i < STATES.Length; i++)
			{
				_lblStates[i].Text = SystemDefinitions.GrabberStateToString(STATES[i]);
			}
		}
	}
}
