// Stand-in for the outside connectivity tester (client settings node conn_tester), a host we cannot have.
// It answers the HTTP GET that FenviVo.Net.ConnectivityValidator sends, "<url>?ip=ADDRESS&port=PORT":
// it really opens a TCP connection to that endpoint and answers "OK" when the connection was made within
// its connect timeout, "FAIL" otherwise. Being on this machine it only connects to loopback addresses;
// any other address is answered "FAIL" without a connection attempt.
// Usable in-process (new ConnectivityTester(port).Start(), Url) or as FenviVo.ConnectivityTester.exe [port].
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace FenviVo.Stubs
{
	/// <summary>
	/// Connectivity tester stand-in: a small HTTP server on the loopback address.
	/// </summary>
	public class ConnectivityTester
	{
		public const int CONNECT_TIMEOUT_MS = 2000;

		private int _port = 0;
		private TcpListener _listener = null;

		/// <summary>
		/// port 0 picks a free port (see Url after Start).
		/// </summary>
		public ConnectivityTester(int port)
		{
			_port = port;
		}

		/// <summary>
		/// The value for the conn_tester setting.
		/// </summary>
		public string Url { get { return String.Format("http://127.0.0.1:{0}/conn_test", _port); } }

		public void Start()
		{
			_listener = new TcpListener(IPAddress.Loopback, _port);
			_listener.Start();
			_port = ((IPEndPoint)_listener.LocalEndpoint).Port;

			Thread acceptor = new Thread(new ParameterizedThreadStart(AcceptLoop));
			acceptor.IsBackground = true;
			acceptor.Start(_listener);
		}

		public void Stop()
		{
			if (_listener != null)
			{
				_listener.Stop();
				_listener = null;
			}
		}

		private void AcceptLoop(object param)
		{
			TcpListener listener = (TcpListener)param;
			while (true)
			{
				Socket s;
				try
				{
					s = listener.AcceptSocket();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(new WaitCallback(Serve), s);
			}
		}

		private void Serve(object param)
		{
			Socket s = (Socket)param;
			try
			{
				using (NetworkStream stream = new NetworkStream(s, true))
				{
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					string requestLine = reader.ReadLine();
					string line;
					while ((line = reader.ReadLine()) != null && line.Length > 0)
					{
					}

					string body = "FAIL";
					string[] parts = (requestLine != null) ? requestLine.Split(' ') : new string[0];
					if (parts.Length >= 2 && parts[0].Equals("GET"))
					{
						int q = parts[1].IndexOf('?');
						NameValueCollection query = HttpUtility.ParseQueryString((q < 0) ? "" : parts[1].Substring(q + 1));
						IPAddress ip;
						int port;
						if (IPAddress.TryParse(query["ip"], out ip) && Int32.TryParse(query["port"], out port) && IPAddress.IsLoopback(ip))
						{
							if (ConnectBack(new IPEndPoint(ip, port))) body = "OK";
						}
					}

					Console.WriteLine("conn_tester: {0} -> {1}", requestLine, body);
					byte[] content = Encoding.ASCII.GetBytes(body);
					byte[] head = Encoding.ASCII.GetBytes(String.Format(
						"HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", content.Length));
					stream.Write(head, 0, head.Length);
					stream.Write(content, 0, content.Length);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("conn_tester: {0}", e.Message);
			}
		}

		/// <summary>
		/// True when a TCP connection to target was made within CONNECT_TIMEOUT_MS.
		/// </summary>
		private static bool ConnectBack(IPEndPoint target)
		{
			Socket s = new Socket(target.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				IAsyncResult ar = s.BeginConnect(target, null, null);
				if (!ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS)) return false;
				s.EndConnect(ar);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				s.Close();
			}
		}

		/// <summary>
		/// FenviVo.ConnectivityTester.exe [port]: serves on 127.0.0.1 (default port 8090) until
		/// Enter is pressed; with no console input it runs until killed.
		/// </summary>
		public static int Main(string[] args)
		{
			ConnectivityTester tester = new ConnectivityTester((args.Length > 0) ? Int32.Parse(args[0]) : 8090);
			tester.Start();
			Console.WriteLine("conn_tester: {0}", tester.Url);
			if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			tester.Stop();
			return 0;
		}
	}
}
