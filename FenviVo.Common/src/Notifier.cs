/*
 * Sends a server notification by SMS, mail or instant message, depending on its channel. Notify
 * picks the sender. Each sender checks that its gateway or host is configured, logs and swallows
 * any exception, and returns true only when it finished without one. SMS and IM go through HTTP
 * gateway URLs; mail goes through an SMTP host, with basic authentication when credentials are
 * given.
 */
using System;

using System.Net;
using System.Web.Mail;
using System.Text;
using System.Net.Sockets;


using FenviVo.Generic;


namespace FenviVo.Common
{
	public class Notifier
	{
		public enum eChannel
		{
			All,
			SMS, 
			Mail,
			IM
		};
		/// <summary>
		/// An empty host or gateway turns that channel off: its sender returns false without
		/// sending.
		/// </summary>
		private string _smtpHost = "";
		private string _smsGateway = "";
		private string _xmppGateway = "";
		private Credentials _smtpCredentials = null;

		public Notifier(string smtpHost, string smsGateway, string xmppGateway)
		{
			_smtpHost = smtpHost;
			_smsGateway = smsGateway;
			_xmppGateway = xmppGateway;
		}
		public Notifier(string smtpHost, Credentials smtpCredentials, string smsGateway, string xmppGateway)
		{
			_smtpHost = smtpHost;
			_smtpCredentials = smtpCredentials;
			_smsGateway = smsGateway;
			_xmppGateway = xmppGateway;
		}

		private bool SendSms(ServerNotification notif)
		{
			bool bRes = false;

			try
			{
				if (_smsGateway.Length > 0 && _smsGateway.StartsWith("http") && notif.To.Length > 0)
				{
					// Recipients are separated by commas. Each one is trimmed and gets its own
					// request, so "123, 456" makes two calls. An exception on one number ends the
					// loop and the method returns false.
					string[] toNumbers = (notif.To).Split(',');

					foreach (string strToNumber in toNumbers)
					{
						string toNumber = strToNumber.Trim();

						// The gateway is a format string: {0} is the number and {1} is the body,
						// both URL-encoded.
						string url = string.Format(_smsGateway, System.Web.HttpUtility.UrlEncode(toNumber), System.Web.HttpUtility.UrlEncode(notif.Body));

						byte[] buff = new WebClient().DownloadData(url);
						Logger.WriteLog(string.Format("notification {0} has been sent to {1} (approval: {2})", notif.Body, toNumber, Encoding.ASCII.GetString(buff)), Logger.LOG_INTERNAL);
					}

					bRes = true;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERROR);
			}

			return bRes;
		}

		private bool SendMail(ServerNotification notif)
		{
			bool bRes = false;

			try
			{
				if (_smtpHost.Length > 0 && notif.To.Length > 0)
				{
					MailMessage mailMessage = new MailMessage();

					mailMessage.From = notif.From;
					mailMessage.To = notif.To;
					mailMessage.Subject = notif.Subject;
					// The body is wrapped in an html element and sent as UTF-8 HTML.
					mailMessage.Body = string.Format("<html><body>{0}</body></html>", notif.Body);
					mailMessage.BodyFormat = MailFormat.Html;
					mailMessage.BodyEncoding = Encoding.UTF8;

					// When credentials are set, the login and password reach the server through
					// CDO configuration fields.
					if (_smtpCredentials != null)
					{
						mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1"); //basic (clear-text) authentication
						mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", _smtpCredentials.Login);
						mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", _smtpCredentials.Password);
					}

					// SmtpServer is a static property, so it is set again before each send.
					SmtpMail.SmtpServer = _smtpHost;
					SmtpMail.Send(mailMessage);

					Logger.WriteLog(string.Format("mail notification {0} has been sent to {1}", notif.Subject, notif.To), Logger.LOG_INTERNAL);

					bRes = true;

				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERROR);
			}

			return bRes;
		}

		private bool SendIM(ServerNotification notif)
		{
			bool bRes = false;
			
			try
			{
				// The IM sender ignores the To list and uses only the gateway URL.
				if (_xmppGateway.Length > 0 && _xmppGateway.StartsWith("http"))
				{
					WebClient client = new WebClient();
					client.Headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
					// The form body is "msg=Subject: Body", URL-encoded in UTF-8.
					client.UploadData(_xmppGateway, "POST",
						Encoding.UTF8.GetBytes("msg=" + System.Web.HttpUtility.UrlEncode(string.Format("{0}: {1}", notif.Subject, notif.Body))));
					bRes = true;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERROR);
			}

			return bRes;
		}

		public bool Notify(ServerNotification notif)
		{
			switch (notif.Channel)
			{
				case Notifier.eChannel.IM:
					return SendIM(notif);
				case Notifier.eChannel.SMS:
					return SendSms(notif);
				case Notifier.eChannel.Mail:
					return SendMail(notif);
				case Notifier.eChannel.All:
					// All covers SMS and mail but not IM. Because && short-circuits, mail is sent
					// only when the SMS send returned true.
					return (SendSms(notif) && SendMail(notif));
			}
			return false;
		}
	}
}
