/*
 * Drives the main window's settings dialog, scheduler controls and profile dialog end to end
 * inside a BroadcastRun over TCP. Each test hands MainFrameRun.Run a delegate that returns false
 * while no GrabberPanel is found, and returns true after its checks and a click on File, Exit.
 * Dialogs go through MainFrameRun.WithDialog, which is given the action that opens the dialog and
 * the actions to perform inside it. Results are checked on the live controls and in the XML files
 * read back after each dialog closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Grabber;
using FenviVo.Net;
using FenviVo.Tests.Broadcast;
using Xunit;

namespace FenviVo.Tests.GrabberUI
{
	/// <summary>
	/// The window signed in (Ready) to the presence stand-in, as the README's start does it.
	/// </summary>
	public class PreferencesTests
	{
		[Fact]
		public void SettingsIconAndFilePreferences_ApplyAndOkSave_LogRowsTakeTheNewColour()
		{
			using (new BroadcastRun(eTransport.tcp, false))
			{
				// Channels 1, 2 and 3 are expected in grabber_ui.xml as the text 1;2;3.
				Color picked = Color.FromArgb(1, 2, 3);
				MainFrameRun.Run(delegate(MainFrame f)
				{
					GrabberPanel panel = MainFrameRun.Find<GrabberPanel>(f);
					if (panel == null) return false;
					// The first log row is held and read again after OK, so the new colour must
					// reach this same item.
					ListViewItem row = MainFrameRun.Find<ListView>(panel).Items[0];
					Assert.Equal(f.Settings.ColorIdle, row.BackColor);

					// Apply then Cancel: the assertion below shows that Apply alone writes
					// grabber.xml and that Cancel does not undo it.
					MainFrameRun.WithDialog<SettingsDlg>(() => MainFrameRun.ClickPanel(f, "_statusBarPanelSettings"), d =>
					{
						MainFrameRun.Named<CheckBox>(d, "_chkCheckForUpdate").Checked = true;
						MainFrameRun.Named<Button>(d, "_btnApply").PerformClick();
						MainFrameRun.Named<Button>(d, "_btnCancel").PerformClick();
					});
					Assert.Contains("<check_for_update>True</check_for_update>", File.ReadAllText("grabber.xml"));

					MainFrameRun.WithDialog<SettingsDlg>(() => MainFrameRun.FileMenu(f, "&Preferences").PerformClick(), d =>
					{
						MainFrameRun.Named<Button>(d, "_btnColorIdle").BackColor = picked;
						MainFrameRun.Named<Button>(d, "_btnOK").PerformClick();
					});
					Assert.Contains("<idle>1;2;3</idle>", File.ReadAllText("grabber_ui.xml"));
					// Compared through ToArgb because Color equality also weighs the name and
					// known-colour state, not just the channels.
					Assert.Equal(picked.ToArgb(), row.BackColor.ToArgb());

					MainFrameRun.FileMenu(f, "E&xit").PerformClick();
					return true;
				}, 60);
			}
		}

		[Fact]
		public void SchedulerPanelAndTrayItem_SwitchTheSchedulerOnAndOff()
		{
			using (new BroadcastRun(eTransport.tcp, false))
			{
				MainFrameRun.Run(delegate(MainFrame f)
				{
					if (MainFrameRun.Find<GrabberPanel>(f) == null) return false;
					// Field reads the window's members by name, so the checks act on the very
					// panel and menu item the window uses.
					StatusBarPanel panel = MainFrameRun.Field<StatusBarPanel>(f, "_statusBarPanelSchedulerState");
					MenuItem item = MainFrameRun.Field<MenuItem>(f, "_menuItemScheduler");
					Assert.True(MainFrameRun.Find<StatusBar>(f).Panels.Contains(panel));
					Assert.True(MainFrameRun.Field<NotifyIcon>(f, "_taskbarIcon").ContextMenu.MenuItems.Contains(item));

					// The panel turns the scheduler on and the tray item turns it off, and each
					// time both the item's check mark and the panel tooltip follow the state.
					MainFrameRun.ClickPanel(f, "_statusBarPanelSchedulerState");
					Assert.True(f.Control.IsSchedulerActive);
					Assert.True(item.Checked);
					Assert.Equal("Scheduler On", panel.ToolTipText);

					item.PerformClick();
					Assert.False(f.Control.IsSchedulerActive);
					Assert.False(item.Checked);
					Assert.Equal("Scheduler Off", panel.ToolTipText);

					MainFrameRun.FileMenu(f, "E&xit").PerformClick();
					return true;
				}, 60);
			}
		}

		[Fact]
		public void ProfileButton_OkSavesTheAlias_RenamesTheTabAndReportsIt()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				MainFrameRun.Run(delegate(MainFrame f)
				{
					GrabberPanel panel = MainFrameRun.Find<GrabberPanel>(f);
					if (panel == null) return false;
					// The profile button is a GradientButton, so it is clicked through
					// MainFrameRun.Click instead of PerformClick.
					MainFrameRun.WithDialog<GrabberProfileDlg>(() => MainFrameRun.Click(MainFrameRun.Field<GradientButton>(panel, "_btnProfile")), d =>
					{
						MainFrameRun.Named<TextBox>(d, "_txtAlias").Text = "Porch";
						MainFrameRun.Named<Button>(d, "_btnOk").PerformClick();
					});
					Assert.Equal("Porch", panel.Parent.Text);
					Assert.Contains("<alias>Porch</alias>", File.ReadAllText("grabprofdb.xml"));
					// The alias reaches the presence server's grabber status only after some
					// delay, so the status is polled with a limit of 5000.
					Assert.True(Poll.Until(delegate
					{
						GrabberStatusResp status = run.Presence.GetGrabberStatus(BroadcastRun.LOGIN);
						foreach (GrabberStatus g in status.GrabberStatus) if (g.Alias == "Porch") return true;
						return false;
					}, 5000));

					MainFrameRun.FileMenu(f, "E&xit").PerformClick();
					return true;
				}, 60);
			}
		}
	}
}
