using System;
using System.Net;
using System.Net.Sockets;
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
				Notifier n = new Notifier("", http.Url + "sms?to={0}&text={1}", http.Url + "im");

				Assert.True(n.Notify(new ServerNotification(Notifier.eChannel.SMS, "111, 222", "Subj", "cam_on")));
				Assert.Equal("GET /sms?to=111&text=cam_on HTTP/1.1", http.Requests[0]);
				Assert.Equal("GET /sms?to=222&text=cam_on HTTP/1.1", http.Requests[1]);

				Assert.True(n.Notify(new ServerNotification(Notifier.eChannel.IM, "", "Subj", "Body")));
				Assert.Equal("POST /im HTTP/1.1", http.Requests[2]);
				Assert.Equal("msg=Subj: Body", http.Bodies[2]);
			}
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
			l.Start();
			string dead = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
			l.Stop();
			Notifier down = new Notifier("", dead + "?to={0}", dead);
			Assert.False(down.Notify(sms));
			Assert.False(down.Notify(im));

			using (LoopbackHttp http = new LoopbackHttp())
			{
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
			Assert.Equal(3, events);
			Assert.Equal(1, q.Count);

			Assert.Equal("b", q.Dequeue());
			Assert.Null(q.Dequeue());
			Assert.Equal(4, events);
		}
	}

	public class DialogTests
	{
		private static Control Find(Control parent, string name)
		{
			return parent.Controls.Find(name, true)[0];
		}

		[Fact]
		public void AboutDialog_AndPopupNotifier_OpenWithTheirImages()
		{
			using (AboutDlg about = new AboutDlg("FenviVo Media Viewer"))
			{
				about.Show();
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

		[Fact]
		public void CredentialsDialog_HandsBackWhatWasTyped()
		{
			using (CredentialsDlg dlg = new CredentialsDlg())
			{
				dlg.Login = "bob";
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
