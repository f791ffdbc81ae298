/*
 * Checks the notifier, the event-raising queue and several Windows Forms dialogs. NotifierTests
 * points Notifier at a LoopbackHttp gateway and compares the recorded request lines and bodies.
 * DialogTests builds forms directly and finds child controls by name. It counts event handlers
 * through Control's private event keys. One test runs a popup on its own STA thread with
 * cross-thread checks on, and reads its position and opacity through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FenviVo.Common;
using Xunit;

namespace FenviVo.Tests.Common
{
	public class NotifierTests
	{
		[Fact]
		public void Notifier_DeliversSmsAndIm_ToTheGatewayOnThisMachine()
		{
			using (LoopbackHttp http = new LoopbackHttp())
			{
				// As the expected request lines show, the SMS template's {0} takes a recipient and
				// {1} the body.
				Notifier n = new Notifier("", http.Url + "sms?to={0}&text={1}", http.Url + "im");

				// "111, 222" yields one GET per recipient, with the space after the comma dropped.
				Assert.True(n.Notify(new ServerNotification(Notifier.eChannel.SMS, "111, 222", "Subj", "cam_on")));
				Assert.Equal("GET /sms?to=111&text=cam_on HTTP/1.1", http.Requests[0]);
				Assert.Equal("GET /sms?to=222&text=cam_on HTTP/1.1", http.Requests[1]);

				Assert.True(n.Notify(new ServerNotification(Notifier.eChannel.IM, "", "Subj", "Body")));
				Assert.Equal("POST /im HTTP/1.1", http.Requests[2]);
				// The IM is a form POST whose msg field holds "Subject: Body" form-encoded: ':'
				// becomes %3a and the space becomes +.
				Assert.Equal("msg=Subj%3a+Body", http.Bodies[2]);

				// Ampersands, hashes and plus signs reach the gateway whole.
				Assert.True(n.Notify(new ServerNotification(Notifier.eChannel.SMS, "+40111", "Subj", "Cam 1 & cam #2 on")));
				// The query is the part of the request path, the second space-separated token,
				// after its first '?'.
				string query = http.Requests[3].Split(' ')[1].Split(new char[] { '?' }, 2)[1];
				// Exactly two fields proves the & in the text was encoded rather than splitting
				// the query.
				Assert.Equal(2, query.Split('&').Length);
				Assert.Equal("+40111", Field(query, "to"));
				Assert.Equal("Cam 1 & cam #2 on", Field(query, "text"));

				Assert.True(n.Notify(new ServerNotification(Notifier.eChannel.IM, "", "Cam 1 + 2", "on & recording")));
				Assert.Single(http.Bodies[4].Split('&'));
				Assert.Equal("Cam 1 + 2: on & recording", Field(http.Bodies[4], "msg"));
			}
		}

		/// <summary>The value of one field of a query string or form body, decoded as a gateway reads it.</summary>
		private static string Field(string form, string name)
		{
			foreach (string pair in form.Split('&'))
			{
				string[] kv = pair.Split(new char[] { '=' }, 2);
				// '+' is turned into a space before percent-decoding, so "+40111" only comes back
				// whole if the notifier sent the plus as %2B.
				if (kv[0] == name) return Uri.UnescapeDataString(kv[1].Replace('+', ' '));
			}
			return null;
		}

		[Fact]
		public void Notifier_ReportsFalse_WithoutGatewayRecipientOrListener()
		{
			ServerNotification sms = new ServerNotification(Notifier.eChannel.SMS, "111", "s", "b");
			ServerNotification im = new ServerNotification(Notifier.eChannel.IM, "111", "s", "b");
			Notifier none = new Notifier("", "", "");
			Assert.False(none.Notify(sms));
			Assert.False(none.Notify(im));
			Assert.False(none.Notify(new ServerNotification(Notifier.eChannel.Mail, "a@mail.example", "s", "b")));
			Assert.False(none.Notify(new ServerNotification(Notifier.eChannel.All, "111", "s", "b")));

			// A gateway that is not listening.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			// Starting and stopping a listener yields a loopback port that was free and now
			// refuses connections.
			l.Start();
			string dead = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
			l.Stop();
			Notifier down = new Notifier("", dead + "?to={0}", dead);
			Assert.False(down.Notify(sms));
			Assert.False(down.Notify(im));

			using (LoopbackHttp http = new LoopbackHttp())
			{
				// An empty recipient list gives false without any request reaching the gateway.
				Assert.False(new Notifier("", http.Url + "?to={0}", "").Notify(new ServerNotification(Notifier.eChannel.SMS, "", "s", "b")));
				Assert.Empty(http.Requests);
			}
		}

		[Fact]
		public void NotifiableQueue_RaisesCountChanged_OnEveryEnqueueAndDequeue()
		{
			NotifiableQueue q = new NotifiableQueue();
			int events = 0;
			q.CountChanged += delegate { events++; };
			q.Enqueue("a");
			q.Enqueue("b");
			Assert.Equal("a", q.Dequeue());
			// Two enqueues and one dequeue make three events.
			Assert.Equal(3, events);
			Assert.Equal(1, q.Count);

			Assert.Equal("b", q.Dequeue());
			// Dequeue on an empty queue gives null and raises no event, so the count stays at 4.
			Assert.Null(q.Dequeue());
			Assert.Equal(4, events);
		}
	}

	public class DialogTests
	{
		private static Control Find(Control parent, string name)
		{
			// Searches all descendants and takes the first match; with none, the index throws.
			return parent.Controls.Find(name, true)[0];
		}

		[Fact]
		public void AboutDialog_AndPopupNotifier_OpenWithTheirImages()
		{
			using (AboutDlg about = new AboutDlg("FenviVo Media Viewer"))
			{
				about.Show();
				// Pumps pending messages so the shown form settles before its controls are read.
				Application.DoEvents();
				Assert.NotNull(((PictureBox)Find(about, "_imageHolder")).Image);
				Assert.StartsWith("FenviVo Media Viewer ", Find(about, "_lblProduct").Text);
				about.Close();
			}

			using (PopupNotifier popup = new PopupNotifier())
			{
				Assert.NotNull(popup.BackgroundImage);
				Notification n = new Notification("Camera is online", Notification.eType.tInfo);
				popup.Popup(n);
				Assert.Same(n, popup.Notification);
				Assert.Equal("Camera is online", Find(popup, "_lblNotification").Text);
			}
		}

		/// <summary>How many handlers the control's event holds, read from its event list.</summary>
		private static int Handlers(Control c, string name)
		{
			// Control keeps each event's key in a private static field; the name is tried as
			// NameEvent, then as EventName.
			FieldInfo key = typeof(Control).GetField(name + "Event", BindingFlags.NonPublic | BindingFlags.Static)
				?? typeof(Control).GetField("Event" + name, BindingFlags.NonPublic | BindingFlags.Static);
			// Events is protected, so it is read by reflection. Indexing it with the key gives the
			// combined delegate, or null when nothing is attached.
			EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c, null);
			Delegate d = events[key.GetValue(null)];
			return d == null ? 0 : d.GetInvocationList().Length;
		}

		[Fact]
		public void PopupNotifier_ALinkClickOpensTheCurrentLinkOnce_AfterSeveralLinkPopups()
		{
			// The link is wired whether or not its icon (res\url_link.png) loads; it is not in the repository.
			using (PopupNotifier popup = new PopupNotifier())
			{
				Control text = Find(popup, "_lblNotification"), image = Find(popup, "_imageHolder");
				popup.Popup(new Notification(new UrlLink("Newer version available.", "http://127.0.0.1/grabber.exe"), Notification.eType.tUrlLink));
				popup.Popup(new Notification(new UrlLink("Service is about to expire.", "http://127.0.0.1/recharge"), Notification.eType.tUrlLink));
				Assert.Equal("Service is about to expire.", text.Text);
				// One handler each after two link popups shows that the second popup replaced the
				// first one's handlers rather than adding to them.
				Assert.Equal(new int[] { 1, 1, 1 }, new int[] { Handlers(text, "Click"), Handlers(text, "MouseHover"), Handlers(text, "MouseLeave") });
				Assert.Equal(new int[] { 1, 1, 1 }, new int[] { Handlers(image, "Click"), Handlers(image, "MouseHover"), Handlers(image, "MouseLeave") });

				popup.Popup(new Notification("Camera is online", Notification.eType.tInfo));
				// A plain info popup leaves no link handlers on either control.
				Assert.Equal(new int[] { 0, 0, 0 }, new int[] { Handlers(text, "Click"), Handlers(text, "MouseHover"), Handlers(text, "MouseLeave") });
				Assert.Equal(new int[] { 0, 0, 0 }, new int[] { Handlers(image, "Click"), Handlers(image, "MouseHover"), Handlers(image, "MouseLeave") });
			}
		}

		[Fact]
		public void PopupNotifier_FadesInAtTheBottomRightAndOut_ChangingTheFormOnItsOwnThread()
		{
			// Windows Forms' own check that a control is changed only on the thread that made it.
			bool check = Control.CheckForIllegalCrossThreadCalls;
			// Turned on so any change to the popup from another thread throws; finally restores
			// the old value.
			Control.CheckForIllegalCrossThreadCalls = true;
			List<Exception> errors = new List<Exception>();
			PopupNotifier popup = null;
			Thread ui = new Thread(() =>
			{
				// Exceptions raised inside the popup's message loop are collected here and checked
				// at the end.
				Application.ThreadException += (s, e) => errors.Add(e.Exception);
				popup = new PopupNotifier();
				popup.Popup(new Notification("Camera is online", Notification.eType.tInfo));
				Application.Run(popup);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			try
			{
				Assert.True(Poll.Until(() => popup != null && popup.IsHandleCreated), "popup made");
				// Each read goes through Invoke so it runs on the popup's own thread. The popup is
				// expected to sit 5 pixels above the working area's bottom.
				Assert.True(Poll.Until(() => (int)popup.Invoke((Func<int>)(() => popup.Bottom)) == Screen.PrimaryScreen.WorkingArea.Height - 5), "popup at the bottom right");
				Assert.True(Poll.Until(() => (double)popup.Invoke((Func<double>)(() => popup.Opacity)) == 1.0), "popup faded in");

				// Hide is sent to the UI thread; the test then expects opacity to fall to 0.
				popup.Invoke((Action)(() => popup.Hide()));
				Assert.True(Poll.Until(() => (double)popup.Invoke((Func<double>)(() => popup.Opacity)) == 0.0), "popup faded out");
				Assert.Empty(errors);
			}
			finally
			{
				Control.CheckForIllegalCrossThreadCalls = check;
				// BeginInvoke posts Close without waiting. The catch covers a popup that is still
				// null or has no handle because an earlier step failed.
				try { popup.BeginInvoke((Action)(() => popup.Close())); } catch (Exception) {}
				ui.Join(5000);
			}
		}

		[Fact]
		public void CredentialsDialog_HandsBackWhatWasTyped()
		{
			using (CredentialsDlg dlg = new CredentialsDlg())
			{
				dlg.Login = "bob";
				// Shown fires inside ShowDialog's modal loop, so this handler can fill the fields
				// and click OK, which ends ShowDialog.
				dlg.Shown += delegate
				{
					Assert.Equal("bob", Find(dlg, "_txtLogin").Text);
					Find(dlg, "_txtLogin").Text = "alice";
					Find(dlg, "_txtPassword").Text = "secret";
					((Button)Find(dlg, "_btnOK")).PerformClick();
				};
				Assert.Equal(DialogResult.OK, dlg.ShowDialog());
				Assert.Equal("alice@camhost.example", dlg.Login);
				Assert.Equal("secret", dlg.Password);
			}
		}
	}
}
