using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace FenviVo.Net
{
	/// <summary>
	/// Asks the connectivity tester (ClientSettings conn_tester) whether it can open a TCP
	/// connection from outside to the target endpoint.
	/// The request is an HTTP GET of testerUrl with "ip=ADDRESS&amp;port=PORT" added to its query;
	/// the tester connects to that endpoint and answers with the body "OK" when it got through
	/// (anything else when not). While asking, the validator listens on the target port itself,
	/// so the tester has something to reach; if the port is already taken, whatever holds it
	/// answers. With its own listener the check also requires the tester's connection to have
	/// arrived there.
	/// </summary>
	public class ConnectivityValidator
	{
		public const string REPLY_OK = "OK";

		private string _testerUrl = null;
		private IPEndPoint _target = null;
		private int _timeoutMs = 0;

		public ConnectivityValidator(string testerUrl, IPEndPoint target, int timeoutMs)
		{
			_testerUrl = testerUrl;
			_target = target;
			_timeoutMs = timeoutMs;
		}

		/// <summary>
		/// True when the tester reached the target within the timeout; false on any failure,
		/// including a tester that cannot be reached or does not answer in time.
		/// </summary>
		public bool ValidateConnectivity()
		{
			TcpListener listener = null;

			try
			{
				try
				{
					listener = new TcpListener(IPAddress.Any, _target.Port);
					listener.Start();
				}
				catch(SocketException)
				{
					listener = null;
				}

				string url = String.Format("{0}{1}ip={2}&port={3}", _testerUrl, (_testerUrl.IndexOf('?') < 0) ? "?" : "&", _target.Address, _target.Port);
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = _timeoutMs;
				request.ReadWriteTimeout = _timeoutMs;

				string reply;
				using(WebResponse response = request.GetResponse())
				using(StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					reply = reader.ReadToEnd().Trim();
				}

				bool reached = REPLY_OK.Equals(reply);
				if(listener != null) reached = reached && listener.Pending();
				return reached;
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{
				if(listener != null) listener.Stop();
			}
		}
	}
}
