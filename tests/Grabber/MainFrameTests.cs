using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FenviVo.Grabber;
using FenviVo.Tests.GrabberCore;
using Xunit;

namespace FenviVo.Tests.GrabberUI
{
	/// <summary>
	/// Runs the Grabber's window as Main does (Application.Run(new MainFrame())) on its own STA
	/// thread, in a GrabberRun working folder, and hands each tick of a UI timer to the test.
	/// </summary>
	internal static class MainFrameRun
	{
		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static string Status(MainFrame form)
		{
			return Field<StatusBarPanel>(form, "_statusBarPanelInfo").Text;
		}

		public static T Find<T>(Control root) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				T found = (c as T) ?? Find<T>(c);
				if (found != null) return found;
			}
			return null;
		}

		public static T Named<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// A click on one of the status bar's panels, as the mouse gives it.
		/// </summary>
		public static void ClickPanel(MainFrame form, string panel)
		{
			typeof(StatusBar).GetMethod("OnPanelClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<StatusBar>(form),
				new object[] { new StatusBarPanelClickEventArgs(Field<StatusBarPanel>(form, panel), MouseButtons.Left, 1, 0, 0) });
		}

		public static void Click(Control c)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Calls open, which shows a modal dialog of type T, and runs act on that dialog from
		/// inside its modal loop.
		/// </summary>
		public static void WithDialog<T>(Action open, Action<T> act) where T : Form
		{
			Exception error = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f is T && f.Visible)
					{
						timer.Stop();
						try
						{
							act((T)f);
						}
						catch (Exception e)
						{
							error = e;
							f.Close();
						}
						return;
					}
				}
			};
			timer.Start();
			open();
			timer.Dispose();
			if (error != null) throw new Exception("dialog failed", error);
		}

		public static MenuItem FileMenu(MainFrame form, string text)
		{
			foreach (MenuItem item in form.Menu.MenuItems[0].MenuItems)
			{
				if (item.Text == text) return item;
			}
			return null;
		}

		/// <summary>
		/// onTick runs on the UI thread every 100 ms until it returns true. The window must end
		/// within the time limit.
		/// </summary>
		public static MainFrame Run(Func<MainFrame, bool> onTick, int seconds)
		{
			MainFrame form = null;
			Exception error = null;
			Thread ui = new Thread(delegate()
			{
				try
				{
					form = new MainFrame();
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
					timer.Interval = 100;
					timer.Tick += delegate
					{
						timer.Stop();
						try
						{
							if (!onTick(form)) timer.Start();
						}
						catch (Exception e)
						{
							error = e;
							Application.Exit();
						}
					};
					timer.Start();
					Application.Run(form);
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			Assert.True(ui.Join(seconds * 1000), "the Grabber window did not end");
			if (error != null) throw new Exception("UI thread failed", error);
			return form;
		}
	}

	public class MainFrameTests
	{
		[Fact]
		public void Start_ShowsIconsAndConnecting_TraySchedulerDoesNothing_AndFileExitEndsIt()
		{
			using (GrabberRun run = new GrabberRun())
			{
				run.Create();
				GrabControl control = null;
				string status = null;
				NotifyIcon tray = null;
				DateTime deadline = DateTime.Now.AddSeconds(20);
				MainFrame form = MainFrameRun.Run(delegate(MainFrame f)
				{
					status = MainFrameRun.Status(f);
					Label message = MainFrameRun.Field<Label>(f, "_lblMessage");
					if ((status != "Connecting..." || !f.Controls.Contains(message)) && DateTime.Now < deadline) return false;
					// The window's centre says so too.
					Assert.Contains(message, f.Controls.Cast<Control>());
					Assert.Equal("Connecting...", message.Text);
					control = f.Control;
					tray = MainFrameRun.Field<NotifyIcon>(f, "_taskbarIcon");
					Assert.NotNull(tray.Icon);
					Assert.NotNull(MainFrameRun.Field<StatusBarPanel>(f, "_statusBarPanelConnectivity").Icon);
					Assert.NotNull(MainFrameRun.Field<StatusBarPanel>(f, "_statusBarPanelSettings").Icon);
					// Outside Ready the tray's Scheduler item does nothing, as the status bar's panel.
					MainFrameRun.Field<MenuItem>(f, "_menuItemScheduler").PerformClick();
					Assert.False(control.IsSchedulerActive);
					MainFrameRun.FileMenu(f, "E&xit").PerformClick();
					return true;
				}, 40);

				Assert.Equal("Connecting...", status);
				Assert.NotNull(control);
				// Exit closed the window, and its teardown destroyed the controller.
				Assert.True(form.IsDisposed);
				Assert.Null(form.Control);
			}
		}
	}
}
