/*
 * Gives tests a live HTTP endpoint on a loopback port the system picks. The constructor starts the
 * listener and a background thread running Serve, which takes one connection at a time. For each
 * connection it reads the headers, reads Content-Length body bytes, records the request line and
 * body as a pair, and writes Body back. Dispose stops the listener, so the blocked accept throws
 * and the loop ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FenviVo.Tests.Common
{
	/// <summary>
	/// A one-page HTTP server on 127.0.0.1 for tests: answers every request with Body and records
	/// each request line and request body.
	/// </summary>
	internal sealed class LoopbackHttp : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose; Url reads the chosen port back after Start.
		/// </summary>
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Thread _thread;
		public readonly List<string> Requests = new List<string>();
		public readonly List<string> Bodies = new List<string>();
		public string Body = "ok";

		public LoopbackHttp()
		{
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true };
			_thread.Start();
		}

		public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/"; } }

		private void Serve()
		{
			try
			{
				while (true)
				{
					using (TcpClient c = _listener.AcceptTcpClient())
					{
						c.ReceiveTimeout = 5000;
						NetworkStream s = c.GetStream();
						string request = ReadLine(s);
						int length = 0;
						bool expect = false;
						string h;
						while ((h = ReadLine(s)).Length > 0)
						{
							// 15 is the length of "Content-Length:", so "Content-Length: 12" gives
							// 12.
							if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(h.Substring(15).Trim());
							if (h.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase)) expect = true;
						}
						// A client that sent Expect holds its body until this interim reply, so
						// without it the body read below would stall until the receive timeout.
						if (expect) Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
						byte[] body = new byte[length];
						// Read may return fewer bytes than asked, so this loops until the whole
						// body is in.
						for (int n = 0; n < length; ) n += s.Read(body, n, length - n);
						// One lock covers both lists, so a request line and its body are added
						// together.
						lock (Requests)
						{
							Requests.Add(request);
							Bodies.Add(Encoding.UTF8.GetString(body));
						}
						byte[] reply = Encoding.UTF8.GetBytes(Body);
						Write(s, "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\nContent-Length: " + reply.Length + "\r\n\r\n");
						s.Write(reply, 0, reply.Length);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private static void Write(Stream s, string text)
		{
			byte[] b = Encoding.ASCII.GetBytes(text);
			s.Write(b, 0, b.Length);
		}

		private static string ReadLine(Stream s)
		{
			StringBuilder sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r') sb.Append((char)b);
			}
			return sb.ToString();
		}

		public void Dispose()
		{
			_listener.Stop();
		}
	}
}
