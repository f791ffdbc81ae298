/*
 * A list-view row that logs one grabber state change: the creation time, the state's display text
 * and a description. Its background color is looked up from the shared UI settings by state, once
 * when built and again whenever those settings report a change.
 */
using System;
using System.Windows.Forms;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class GrabberStateItem : System.Windows.Forms.ListViewItem
	{
		private UISettings			_settings;
		private eGrabberState		_state;

		public GrabberStateItem(eGrabberState state,string description,UISettings settings)
		{
			base.SubItems.Clear();
			// The creation time in the current culture's default format fills the first column, so
			// rows read as a timestamped log.
			base.Text = DateTime.Now.ToString();
			base.SubItems.Add(SystemDefinitions.GrabberStateToString(state));
			base.SubItems.Add(description);
			_state = state;
			_settings = settings;
			// Subscribing before the first Recolor lets later color edits in the settings repaint
			// this existing row as well.
			_settings.Modified += new EventHandler(OnSettingsModified);
			Recolor();
		}
		private void OnSettingsModified(object sender, EventArgs e)
		{
			Recolor();
		}

		private void Recolor()
		{
			// A state with no case here leaves BackColor at its current value.
			switch(_state) {
				case eGrabberState.stopping:  base.BackColor = _settings.ColorStopping;   break;
				case eGrabberState.idle:      base.BackColor = _settings.ColorIdle;       break;
				case eGrabberState.preprocess: base.BackColor = _settings.ColorPreprocess; break;
				case eGrabberState.starting:  base.BackColor = _settings.ColorStarting;   break;
				case eGrabberState.running:   base.BackColor = _settings.ColorRunning;    break;
				case eGrabberState.paused:    base.BackColor = _settings.ColorPaused;     break;
				case eGrabberState.pausing:   base.BackColor = _settings.ColorPausing;    break;
				case eGrabberState.error:	  base.BackColor = _settings.ColorError;      break;
			}
		}
	}
}
