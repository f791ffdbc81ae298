// Stand-in for the web hosts that serve the Grabber's settings documents (IP directory, client
// settings, countries list, service policy): a plain HTTP server on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FenviVo.Stubs
{
	/// <summary>
	/// Answers GET requests by the path alone, so it serves both requests made to it directly and
	/// requests sent to it as an HTTP proxy (an absolute URL in the request line, any host).
	/// The body comes from a function of the path; null means 404. Each reply closes its
	/// connection.
	/// </summary>
	public class DocumentServer
	{
		public delegate string DocumentProvider(string path);

		private int _port = 0;
		private DocumentProvider _provider = null;
		private TcpListener _listener = null;

		public DocumentServer(int port, DocumentProvider provider)
		{
			_port = port;
			_provider = provider;
		}

		public bool Init()
		{
			if(_listener != null) return true;

			TcpListener listener = new TcpListener(IPAddress.Loopback, _port);
			try
			{
				listener.Start();
			}
			catch(SocketException)
			{
				return false;
			}
			_listener = listener;

			Thread acceptor = new Thread(new ParameterizedThreadStart(AcceptLoop));
			acceptor.IsBackground = true;
			acceptor.Name = "DocumentServer " + _port;
			acceptor.Start(listener);
			return true;
		}

		public void UnInit()
		{
			if(_listener == null) return;
			_listener.Stop();
			_listener = null;
		}

		private void AcceptLoop(object param)
		{
			TcpListener listener = (TcpListener)param;

			while(true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch(Exception)
				{
					// The listener was stopped.
					break;
				}
				ThreadPool.QueueUserWorkItem(new WaitCallback(Serve), client);
			}
		}

		private void Serve(object param)
		{
			TcpClient client = (TcpClient)param;
			try
			{
				client.ReceiveTimeout = 10000;
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);

				// "GET /sys/ip.xml?user=x HTTP/1.1" or, through a proxy, "GET http://host/sys/ip.xml?user=x HTTP/1.1".
				string[] requestLine = reader.ReadLine().Split(' ');
				string line;
				while((line = reader.ReadLine()) != null && line.Length > 0)
				{
					// The headers are not needed.
				}

				string target = requestLine.Length > 1 ? requestLine[1] : "/";
				string path = target.StartsWith("http://") ? new Uri(target).AbsolutePath : target.Split('?')[0];
				string body = requestLine[0].Equals("GET") ? _provider(path) : null;

				byte[] content = Encoding.UTF8.GetBytes(body != null ? body : "Not found");
				string head = String.Format("HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
					body != null ? "200 OK" : "404 Not Found", body != null ? "text/xml; charset=utf-8" : "text/plain", content.Length);
				byte[] headBytes = Encoding.ASCII.GetBytes(head);
				stream.Write(headBytes, 0, headBytes.Length);
				stream.Write(content, 0, content.Length);
				stream.Flush();
			}
			catch(Exception e)
			{
				Console.WriteLine("DocumentServer: " + e.Message);
			}
			finally
			{
				client.Close();
			}
		}
	}
}
