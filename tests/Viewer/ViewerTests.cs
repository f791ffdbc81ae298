using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using FenviVo.Common;
using FenviVo.Viewer;
using Xunit;

namespace FenviVo.Tests.Viewer
{
	/// <summary>
	/// Clips written with the project's own CaptureFileWriter: frame i is a small JPEG of its own colour.
	/// </summary>
	static class Clip
	{
		public static List<byte[]> Write(string path, int frames, int fps)
		{
			List<byte[]> list = new List<byte[]>();
			File.Delete(path);
			CaptureFileWriter writer = new CaptureFileWriter();
			Assert.True(writer.Start(path, fps));
			for(int i = 0; i < frames; i++)
			{
				if(i >= 256)
					list.Add(list[i - 256]); // the colours repeat every 256 frames
				else
				using(Bitmap bmp = new Bitmap(32, 24))
				using(Graphics g = Graphics.FromImage(bmp))
				using(MemoryStream ms = new MemoryStream())
				{
					g.Clear(Color.FromArgb(i % 256, (i * 7) % 256, 255 - i % 256));
					bmp.Save(ms, ImageFormat.Jpeg);
					list.Add(ms.ToArray());
				}
				Assert.True(writer.Write(list[i], list[i].Length));
			}
			writer.Stop();
			return list;
		}

		/// <summary>One large frame (1600x1200, some 40 KB) written frames times: it takes a while to decode.</summary>
		public static void WriteLarge(string path, int frames, int fps)
		{
			byte[] jpg;
			using(Bitmap bmp = new Bitmap(1600, 1200))
			using(Graphics g = Graphics.FromImage(bmp))
			using(System.Drawing.Drawing2D.LinearGradientBrush b = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 1600, 1200), Color.Navy, Color.Orange, 30f))
			using(MemoryStream ms = new MemoryStream())
			{
				g.FillRectangle(b, 0, 0, 1600, 1200);
				bmp.Save(ms, ImageFormat.Jpeg);
				jpg = ms.ToArray();
			}
			File.Delete(path);
			CaptureFileWriter writer = new CaptureFileWriter();
			Assert.True(writer.Start(path, fps));
			for(int i = 0; i < frames; i++)
				Assert.True(writer.Write(jpg, jpg.Length));
			writer.Stop();
		}

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "viewer-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}

	/// <summary>
	/// MainFrame run as Main runs it: Application.Run on its own UI thread. A click is the handler the button or
	/// menu item is wired to, called on that thread; private fields are read by reflection.
	/// </summary>
	sealed class Viewer : IDisposable
	{
		public MainFrame Frame;
		/// <summary>Exceptions that reached the UI thread's message loop.</summary>
		public readonly List<Exception> Errors = new List<Exception>();
		readonly Thread _ui;

		public Viewer(string file)
		{
			ManualResetEvent shown = new ManualResetEvent(false);
			_ui = new Thread(() =>
			{
				Application.ThreadException += (s, e) => Errors.Add(e.Exception);
				try
				{
					Frame = new MainFrame(file);
					Frame.Load += (s, e) => shown.Set();
					Application.Run(Frame);
				}
				catch(Exception e)
				{
					// Fails this test instead of ending the whole run.
					Errors.Add(e);
					shown.Set();
				}
			});
			_ui.SetApartmentState(ApartmentState.STA);
			_ui.IsBackground = true;
			_ui.Start();
			Assert.True(shown.WaitOne(20000), "window shown");
			Assert.Empty(Errors);
		}

		public object Field(string name)
		{
			return typeof(MainFrame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Frame);
		}

		public string State { get { return Field("_state").ToString(); } }
		public CaptureFileReader Reader { get { return (CaptureFileReader)Field("_reader"); } }

		public T Ui<T>(Func<T> f) { return (T)Frame.Invoke(f); }

		/// <summary>Calls a handler (OnBtnPlay, OnMenuOpen, ...) on the UI thread; a modal one is started and left running.</summary>
		public void Click(string handler, bool modal = false)
		{
			MethodInfo m = typeof(MainFrame).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
			Action a = () => m.Invoke(Frame, new object[] { null, EventArgs.Empty });
			if(modal)
				Frame.BeginInvoke(a);
			else
				Frame.Invoke(a);
		}

		public string Status(string panel) { return Ui(() => ((StatusBarPanel)Field(panel)).Text); }

		/// <summary>Presses a button with the X server's pointer (xdotool), as a user does: the click waits its turn among the window's events.</summary>
		public void Press(string button)
		{
			Thread.Sleep(SystemInformation.DoubleClickTime); // Mono takes two clicks within it, on any two buttons, as a double click
			Point p = Ui(() => { Control b = (Control)Field(button); return b.PointToScreen(new Point(b.Width / 2, b.Height / 2)); });
			using(Process x = Process.Start(new ProcessStartInfo("xdotool", string.Format("mousemove {0} {1} click 1", p.X, p.Y)) { UseShellExecute = false }))
				x.WaitForExit();
		}

		public static Form WaitForDialog(Type type)
		{
			Form dlg = null;
			Assert.True(Poll.Until(() => (dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => type.IsInstanceOfType(f) && f.Visible)) != null), type.Name + " shown");
			return dlg;
		}

		/// <summary>Whether the UI thread has left Application.Run.</summary>
		public bool Ended(int ms) { return _ui.Join(ms); }

		public void Dispose()
		{
			// Closing the frame may leave this UI thread in its loop (Mono, after other UI threads): the
			// frame being disposed is what counts.
			for(int i = 0; i < 10 && !Frame.IsDisposed; i++)
			{
				try { Frame.BeginInvoke((Action)(() => Frame.Close())); } catch(Exception) {}
				Poll.Until(() => Frame.IsDisposed, 2000);
			}
			Assert.Empty(Errors);
		}
	}

	/// <summary>
	/// One test per job of the Viewer, each started the way its users start it.
	/// </summary>
	public class ViewerTests : IDisposable
	{
		readonly string _dir = Clip.TempDir();
		readonly string _oldCwd = Environment.CurrentDirectory;

		public ViewerTests()
		{
			// The README's start is "FenviVo.Viewer.exe clip.lsm" from the clip's folder.
			Environment.CurrentDirectory = _dir;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = _oldCwd;
			try { Directory.Delete(_dir, true); } catch(Exception) {}
		}

		[Fact]
		public void StartedWithAFilePlaysItToTheEnd()
		{
			Clip.Write(Path.Combine(_dir, "clip.lsm"), 20, 10);

			using(Viewer v = new Viewer("clip.lsm"))
			{
				Assert.Equal("FenviVo Viewer - clip", v.Ui(() => v.Frame.Text));
				Assert.True(Poll.Until(() => v.Reader.CurrentFrame >= 5));
				Assert.Equal("Playing", v.Status("_statusBarPanelMsg"));
				Assert.Matches(@"^00:00:0\d$", v.Status("_statusBarPanelCurrent"));
				Assert.Equal("00:00:02", v.Status("_statusBarPanelDuration"));
				Assert.Equal(v.Reader.CreationTime.Date, DateTime.Parse(v.Status("_statusBarPanelDate")).Date);

				Assert.True(Poll.Until(() => v.State == "stopped"), "stops at the end");
				Assert.Equal(20UL, v.Reader.CurrentFrame);
				Assert.Equal("", v.Status("_statusBarPanelMsg"));
			}
		}

		[Fact]
		public void AFileWhoseFrameCountWasNeverWrittenPlaysToItsEnd()
		{
			Clip.Write(Path.Combine(_dir, "clip.lsm"), 15, 10);
			using(FileStream fs = new FileStream(Path.Combine(_dir, "clip.lsm"), FileMode.Open))
			{
				fs.Seek(16, SeekOrigin.Begin);
				fs.Write(new byte[8], 0, 8);
			}

			using(Viewer v = new Viewer("clip.lsm"))
			{
				Assert.True(Poll.Until(() => v.Status("_statusBarPanelCurrent") == "00:00:01"), "the status bar follows the frames");
				Assert.Equal("00:00:00", v.Status("_statusBarPanelDuration"));
				Assert.True(Poll.Until(() => v.State == "stopped" && v.Reader.CurrentFrame == 15));
			}
		}

		[Fact]
		public void FileOpenPlaysTheChosenFile()
		{
			// Large frames at 1000 a second: the playback thread is mostly decoding, not asleep, when the file is
			// changed, and must end before the chosen file plays at its own speed.
			Clip.WriteLarge(Path.Combine(_dir, "first.lsm"), 500, 1000);
			// The dialog opens in the folder remembered in the settings; Mono's dialog remembers it too, so it
			// is one that stays.
			string folder = Path.GetTempPath().TrimEnd('/');
			string second = Path.Combine(folder, Path.GetFileName(_dir) + ".lsm");
			Clip.Write(second, 30, 10);

			try
			{
				using(Viewer v = new Viewer("first.lsm"))
				{
					new FenviVo.Viewer.Settings("").DefaultDir = folder;
					v.Click("OnMenuOpen", true);
					Form dlg = Viewer.WaitForDialog(typeof(Form).Assembly.GetType("System.Windows.Forms.CommonDialog+DialogForm"));
					Assert.Equal("playing", v.State);
					dlg.BeginInvoke((Action)(() =>
					{
						// The "File name:" box, then the Open button.
						dlg.Controls.OfType<ComboBox>().Single(c => c.Text == "").Text = second;
						dlg.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
					}));

					Assert.True(Poll.Until(() => v.Ui(() => v.Frame.Text).EndsWith(Path.GetFileName(_dir))));
					Stopwatch played = Stopwatch.StartNew();
					Assert.Equal(30UL, v.Reader.FramesCount);
					Thread.Sleep(1000);
					Assert.Equal("playing", v.State);
					Assert.InRange(v.Reader.CurrentFrame, 5UL, 15UL);
					Assert.True(Poll.Until(() => v.State == "stopped", 10000), "the chosen file played to its end");
					Assert.Equal(30UL, v.Reader.CurrentFrame);
					Assert.True(played.ElapsedMilliseconds >= 2000, "at 10 frames a second");
				}
			}
			finally
			{
				File.Delete(second);
			}
		}

		[Fact]
		public void PausePlayAndStop()
		{
			Clip.Write(Path.Combine(_dir, "clip.lsm"), 200, 20);

			using(Viewer v = new Viewer("clip.lsm"))
			{
				Assert.True(Poll.Until(() => v.Reader.CurrentFrame >= 3));

				v.Click("OnBtnPause");
				Assert.Equal("paused", v.State);
				Thread.Sleep(100); // the thread shows one more frame, then sleeps
				ulong at = v.Reader.CurrentFrame;
				Thread.Sleep(500);
				Assert.Equal(at, v.Reader.CurrentFrame);
				Assert.Equal("Paused", v.Status("_statusBarPanelMsg"));

				v.Click("OnBtnPlay");
				Assert.Equal("playing", v.State);
				Assert.True(Poll.Until(() => v.Reader.CurrentFrame >= at + 5), "plays on after pause");

				v.Click("OnBtnStop");
				Assert.True(Poll.Until(() => v.State == "stopped" && !((Thread)v.Field("_runner")).IsAlive));
				Assert.False(v.Reader.IsActive);

				v.Click("OnBtnPlay"); // from stopped, the file plays again from its start
				Assert.True(Poll.Until(() => v.State == "playing" && v.Reader.IsActive));
				Assert.True(v.Reader.CurrentFrame < at + 5);
			}
		}

		[Fact]
		public void ForwardAndRewindFollowThePosition_SecondPressIsHighSpeed_TheButtonsAnswer()
		{
			// At 5 fps the normal factor (128) shows a frame every millisecond and the high one (256) every
			// 51st frame back to back: faster than the window shows them, yet clicks and repaints get their turn.
			Clip.Write(Path.Combine(_dir, "clip.lsm"), 30000, 5);

			using(Viewer v = new Viewer("clip.lsm"))
			{
				TrackBar slider = (TrackBar)v.Field("_slider");
				Assert.True(Poll.Until(() => v.Reader.CurrentFrame >= 1));

				v.Press("_btnForward");
				Assert.True(Poll.Until(() => v.State == "forwarding" && v.Reader.CurrentFrame >= 100), "forwards");
				// The shown frame is the one read, or the one before while the next is read.
				Assert.InRange(v.Ui(() => (long)v.Reader.CurrentFrame - slider.Value), 0, 1);
				v.Press("_btnForward");
				Assert.True(Poll.Until(() => v.Status("_statusBarPanelForwardRewindCoef") == "High", 5000), "high speed");
				v.Press("_btnForward");
				Assert.True(Poll.Until(() => v.Status("_statusBarPanelForwardRewindCoef") == "" && v.State == "forwarding", 5000), "normal speed");
				v.Press("_btnPause");
				Assert.True(Poll.Until(() => v.State == "paused", 5000), "pauses");
				ulong at = v.Reader.CurrentFrame;

				v.Press("_btnRewind");
				Assert.True(Poll.Until(() => v.State == "rewinding" && v.Reader.CurrentFrame <= at - 20, 5000), "rewinds");
				Assert.InRange(v.Ui(() => slider.Value - (long)v.Reader.CurrentFrame), 0, 1);

				v.Press("_btnPlay");
				Assert.True(Poll.Until(() => v.State == "playing", 5000), "plays");
				at = v.Reader.CurrentFrame;
				Thread.Sleep(1000);
				Assert.InRange(v.Reader.CurrentFrame, at, at + 6);
				v.Press("_btnStop");
				Assert.True(Poll.Until(() => v.State == "stopped", 5000), "stops");
			}
		}

		[Fact]
		public void DraggingTheSliderSeeks()
		{
			Clip.Write(Path.Combine(_dir, "clip.lsm"), 100, 10);

			using(Viewer v = new Viewer("clip.lsm"))
			{
				Assert.True(Poll.Until(() => v.Reader.CurrentFrame >= 2));
				TrackBar slider = (TrackBar)v.Field("_slider");
				MethodInfo scroll = typeof(MainFrame).GetMethod("OnSliderScroll", BindingFlags.NonPublic | BindingFlags.Instance);
				// A drag sets the value and raises Scroll in one go, before the playback thread's next frame moves it.
				v.Frame.Invoke((Action)(() => { slider.Value = 90; scroll.Invoke(v.Frame, new object[] { slider, EventArgs.Empty }); }));
				Assert.Equal("playing", v.State);
				Assert.InRange(v.Reader.CurrentFrame, 91UL, 93UL);
				Assert.True(Poll.Until(() => v.State == "stopped", 5000), "plays on from the new place to the end");
				Assert.Equal(100UL, v.Reader.CurrentFrame);
			}
		}

		[Fact]
		public void AnInvalidFileShowsAPopupAndTheWindowStaysUsable()
		{
			File.WriteAllBytes(Path.Combine(_dir, "short.lsm"), new byte[10]);
			Clip.Write(Path.Combine(_dir, "clip.lsm"), 10, 10);

			foreach(string file in new string[] { "missing.lsm", "short.lsm" })
			{
				using(Viewer v = new Viewer(file))
				{
					PopupNotifier popup = (PopupNotifier)v.Field("_notifier");
					Label text = (Label)typeof(PopupNotifier).GetField("_lblNotification", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup);
					Assert.Equal("Invalid file.\n(" + file + ")", v.Ui(() => text.Text));
					Assert.True(Poll.Until(() => v.Ui(() => popup.Top) < Screen.PrimaryScreen.Bounds.Bottom), "popup on screen");
					Assert.Equal("stopped", v.State);

					v.Frame.Invoke((Action)(() => typeof(MainFrame).GetField("_file", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(v.Frame, "clip.lsm")));
					v.Click("OnBtnPlay");
					Assert.True(Poll.Until(() => v.Reader.CurrentFrame == 10), "plays a good file afterwards");
				}
			}
		}

		[Fact]
		public void HelpAboutOpensTheAboutBox()
		{
			using(Viewer v = new Viewer(""))
			{
				v.Click("OnMenuAbout", true);
				Form about = Viewer.WaitForDialog(typeof(AboutDlg));
				about.Invoke((Action)(() => about.Close()));
				Assert.True(Poll.Until(() => !about.Visible));
				Assert.Equal("stopped", v.State);
			}
		}

		[Fact]
		public void FileExitClosesTheProgram()
		{
			Clip.Write(Path.Combine(_dir, "clip.lsm"), 100, 10);

			using(Viewer v = new Viewer("clip.lsm"))
			{
				Assert.True(Poll.Until(() => v.Reader.CurrentFrame >= 2));
				Thread runner = (Thread)v.Field("_runner");
				v.Click("OnMenuExit", true);
				Assert.True(v.Ended(10000), "Application.Run returned");
				Assert.True(runner.Join(5000), "playback thread ended");
				Assert.True(v.Frame.IsDisposed);
				Assert.False(v.Reader.IsActive);
			}
		}
	}
}
