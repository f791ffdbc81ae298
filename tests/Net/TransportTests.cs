/*
 * Drives the network layer over loopback: UDP and TCP comm handlers exchanging messages, TcpServer
 * tracking peers, limiting connections and dropping idle ones, ConnectivityValidator against a
 * real ConnectivityTester and fake HTTP testers, and the level ConnectivityEventArgs derives from
 * a delay. Handler events are raised on the handlers' own threads, so the helpers subscribe a
 * thread-safe BlockingCollection before Init. Each Take then waits at most WAIT_MS for the next
 * item and fails instead of hanging. TCP traffic is checked byte for byte against Frame, which is
 * a 4-byte length prefix followed by the body. Most tests release their handlers and listeners in
 * finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenviVo.Events;
using FenviVo.Net;
using FenviVo.Stubs;
using Xunit;

namespace FenviVo.Tests.Transport
{
	public class TransportTests
	{
		/// <summary>
		/// Upper bound for every Take and for the raw socket's receive timeout.
		/// </summary>
		private const int WAIT_MS = 5000;

		/// <summary>
		/// Lets the OS pick a free port by binding to port 0, then releases it so the caller can
		/// bind that number. TcpServer and the validator targets take a port number, not a socket.
		/// </summary>
		private static int FreeTcpPort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// TryTake with a timeout turns a missing event into a failed assertion with a message
		/// rather than a blocked test.
		/// </summary>
		private static T Take<T>(BlockingCollection<T> queue)
		{
			T item;
			Assert.True(queue.TryTake(out item, WAIT_MS), "nothing arrived in time");
			return item;
		}

		/// <summary>
		/// The delegate runs on whichever thread raises the event, and BlockingCollection.Add is
		/// thread-safe, so the test thread can take from it. Subscribe before Init, or an early
		/// message can be missed.
		/// </summary>
		private static BlockingCollection<NetEventArgs> Messages(CommHandler h)
		{
			BlockingCollection<NetEventArgs> q = new BlockingCollection<NetEventArgs>();
			h.NetEventHandler += delegate(object s, NetEventArgs e) { q.Add(e); };
			return q;
		}

		private static BlockingCollection<ErrorEventArgs> Errors(CommHandler h)
		{
			BlockingCollection<ErrorEventArgs> q = new BlockingCollection<ErrorEventArgs>();
			h.ErrorEventHandler += delegate(object s, ErrorEventArgs e) { q.Add(e); };
			return q;
		}

		/// <summary>
		/// BitConverter writes the length in the machine's byte order, which is little-endian on
		/// x86. For example, Frame(1, 2) gives the six bytes 02 00 00 00 01 02.
		/// </summary>
		private static byte[] Frame(params byte[] msg)
		{
			byte[] f = new byte[4 + msg.Length];
			BitConverter.GetBytes(msg.Length).CopyTo(f, 0);
			msg.CopyTo(f, 4);
			return f;
		}

		[Fact]
		public void UdpMessagesArriveWithTheirSender()
		{
			// UdpCommHandler takes a port number, so each port is found by binding a UdpClient to
			// port 0 and closing it again.
			UdpClient tmp = new UdpClient(0);
			ushort portA = (ushort)((IPEndPoint)tmp.Client.LocalEndPoint).Port;
			tmp.Close();
			tmp = new UdpClient(0);
			ushort portB = (ushort)((IPEndPoint)tmp.Client.LocalEndPoint).Port;
			tmp.Close();

			UdpCommHandler a = new UdpCommHandler(portA);
			UdpCommHandler b = new UdpCommHandler(portB);
			BlockingCollection<NetEventArgs> atA = Messages(a), atB = Messages(b);
			try
			{
				Assert.True(a.Init());
				Assert.True(b.Init());
				Assert.True(a.SendTo(new byte[] { 1, 2, 3 }, new IPEndPoint(IPAddress.Loopback, portB)));
				NetEventArgs got = Take(atB);
				Assert.Equal(new byte[] { 1, 2, 3 }, got.Data);
				// The reported sender port is A's bound port, so the datagram left from A's own
				// socket.
				Assert.Equal(portA, got.RemoteEndPoint.Port);

				// The reply goes back to the sender it came from.
				Assert.True(b.SendTo(new byte[] { 9 }, got.RemoteEndPoint));
				// A receives the reply, which shows that RemoteEndPoint works as a send target.
				Assert.Equal(new byte[] { 9 }, Take(atA).Data);
			}
			finally
			{
				a.UnInit();
				b.UnInit();
			}
		}

		[Fact]
		public void TcpMessagesArriveWholeHoweverTheStreamCutsThem()
		{
			// The listener acts as the remote peer: the handler connects to its endpoint in Init,
			// and the accepted socket writes raw bytes to the handler.
			TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
			peer.Start();
			TcpCommHandler h = new TcpCommHandler((IPEndPoint)peer.LocalEndpoint);
			BlockingCollection<NetEventArgs> got = Messages(h);
			try
			{
				Assert.True(h.Init());
				Socket raw = peer.AcceptSocket();

				// Two messages in one write.
				byte[] two = new byte[12];
				// Two frames of 6 bytes each, at offsets 0 and 6, fill the 12-byte buffer so that
				// both go out in one send.
				Frame(1, 2).CopyTo(two, 0);
				Frame(3, 4).CopyTo(two, 6);
				raw.Send(two);
				// One message split inside its length and again inside its body.
				byte[] big = new byte[3000];
				new Random(5).NextBytes(big);
				byte[] f = Frame(big);
				// The 3004-byte frame goes out in three sends. The first sends 2 bytes, half the
				// length prefix. The second sends 1000 bytes, the other 2 prefix bytes and 998
				// body bytes. The third sends the last 2002. The sleeps make separate reads
				// likely.
				raw.Send(f, 0, 2, SocketFlags.None);
				Thread.Sleep(100);
				raw.Send(f, 2, 1000, SocketFlags.None);
				Thread.Sleep(100);
				raw.Send(f, 1002, f.Length - 1002, SocketFlags.None);

				Assert.Equal(new byte[] { 1, 2 }, Take(got).Data);
				Assert.Equal(new byte[] { 3, 4 }, Take(got).Data);
				NetEventArgs last = Take(got);
				Assert.Equal(big, last.Data);
				// The sender reported for a TCP message is the endpoint the handler connected to.
				Assert.Equal(peer.LocalEndpoint, last.RemoteEndPoint);
				// No extra message was made from the fragments.
				Assert.Equal(0, got.Count);

				// What the handler sends carries the same framing.
				Assert.True(h.Send(new byte[] { 7, 8, 9 }));
				byte[] sent = new byte[7];
				int n = 0;
				// Receive may return fewer bytes than asked for, so the loop below reads until all
				// 7 bytes are in (4 prefix bytes and 3 body bytes). The timeout keeps it from
				// blocking forever.
				raw.ReceiveTimeout = WAIT_MS;
				while (n < 7) n += raw.Receive(sent, n, 7 - n, SocketFlags.None);
				Assert.Equal(Frame(7, 8, 9), sent);
				raw.Close();
			}
			finally
			{
				h.UnInit();
				peer.Stop();
			}
		}

		[Fact]
		public void TcpLinkLossIsReportedOnlyWhenThePeerEndsIt()
		{
			TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
			peer.Start();
			IPEndPoint ep = (IPEndPoint)peer.LocalEndpoint;

			TcpCommHandler h = new TcpCommHandler(ep);
			BlockingCollection<ErrorEventArgs> errors = Errors(h);
			Assert.True(h.Init());
			// The peer accepts and closes at once, so the handler must report
			// NetworkConnectivityLost, and later sends fail.
			peer.AcceptSocket().Close();
			Assert.Equal(ErrorEventArgs.eType.NetworkConnectivityLost, Take(errors).Type);
			Assert.False(h.Send(new byte[] { 1 }));

			// Closing it ourselves is no loss.
			TcpCommHandler own = new TcpCommHandler(ep);
			BlockingCollection<ErrorEventArgs> ownErrors = Errors(own);
			Assert.True(own.Init());
			Socket raw = peer.AcceptSocket();
			// UnInit on our own side closes the link, and no error may arrive within 300 ms.
			own.UnInit();
			Assert.False(own.Send(new byte[] { 1 }));
			ErrorEventArgs none;
			Assert.False(ownErrors.TryTake(out none, 300));
			raw.Close();

			// Nothing listening: Init fails.
			peer.Stop();
			// After Stop the port refuses connections, so Init returns false.
			Assert.False(new TcpCommHandler(ep).Init());
		}

		[Fact]
		public void TcpServerTracksPeersAndRoutesReplies()
		{
			int port = FreeTcpPort();
			TcpServer server = new TcpServer(port);
			// Only one connection is allowed, so the second client below is over the limit.
			server.MaxConnections = 1;
			BlockingCollection<InternalEventArgs> events = new BlockingCollection<InternalEventArgs>();
			BlockingCollection<NetEventArgs> atServer = new BlockingCollection<NetEventArgs>();
			server.InternalEventHandler += delegate(object s, InternalEventArgs e) { events.Add(e); };
			server.NetEventHandler += delegate(object s, NetEventArgs e) { atServer.Add(e); };
			Assert.True(server.Init());

			TcpCommHandler client = new TcpCommHandler(new IPEndPoint(IPAddress.Loopback, port));
			BlockingCollection<NetEventArgs> atClient = Messages(client);
			TcpCommHandler extra = new TcpCommHandler(new IPEndPoint(IPAddress.Loopback, port));
			BlockingCollection<ErrorEventArgs> extraErrors = Errors(extra);
			try
			{
				Assert.True(client.Init());
				InternalEventArgs opened = Take(events);
				Assert.Equal(InternalEventArgs.eType.new_connection, opened.Type);
				// The new_connection event carries the peer's endpoint as the server sees it. It
				// must match the sender of the message and the data of the later connection_closed
				// event.
				IPEndPoint peer = (IPEndPoint)opened.Data;

				Assert.True(client.Send(new byte[] { 5 }));
				NetEventArgs msg = Take(atServer);
				Assert.Equal(new byte[] { 5 }, msg.Data);
				Assert.Equal(peer, msg.RemoteEndPoint);

				// GetCommHandler looks up the per-peer handler by endpoint, and a reply sent
				// through it reaches the client.
				Assert.True(server.GetCommHandler(msg.RemoteEndPoint).SendTo(new byte[] { 6 }, msg.RemoteEndPoint));
				Assert.Equal(new byte[] { 6 }, Take(atClient).Data);
				// An endpoint with no connection gives null.
				Assert.Null(server.GetCommHandler(new IPEndPoint(IPAddress.Loopback, 1)));

				// Past MaxConnections a peer is closed and not reported.
				Assert.True(extra.Init());
				// The extra client connects, then sees the link lost. events.Count being 0 at the
				// end shows that it raised no new_connection event.
				Assert.Equal(ErrorEventArgs.eType.NetworkConnectivityLost, Take(extraErrors).Type);

				client.UnInit();
				InternalEventArgs closed = Take(events);
				Assert.Equal(InternalEventArgs.eType.connection_closed, closed.Type);
				Assert.Equal(peer, closed.Data);
				// Once the connection is closed, the peer is no longer found.
				Assert.Null(server.GetCommHandler(peer));
				Assert.Equal(0, events.Count);
			}
			finally
			{
				// On the normal path, client.UnInit runs here a second time.
				client.UnInit();
				extra.UnInit();
				server.UnInit();
			}
		}

		[Fact]
		public void TcpServerDropsOnlyTheIdlePeer()
		{
			int port = FreeTcpPort();
			TcpServer server = new TcpServer(port);
			// Peers idle for 400 ms are dropped. The busy client sends every 100 ms for 12 rounds,
			// about 1.2 s, so only the idle client goes quiet long enough.
			server.CommHandlerTimeToLive = TimeSpan.FromMilliseconds(400);
			BlockingCollection<InternalEventArgs> closed = new BlockingCollection<InternalEventArgs>();
			server.InternalEventHandler += delegate(object s, InternalEventArgs e)
			{
				if (e.Type == InternalEventArgs.eType.connection_closed) closed.Add(e);
			};
			Assert.True(server.Init());

			TcpCommHandler idle = new TcpCommHandler(new IPEndPoint(IPAddress.Loopback, port));
			TcpCommHandler busy = new TcpCommHandler(new IPEndPoint(IPAddress.Loopback, port));
			BlockingCollection<ErrorEventArgs> idleErrors = Errors(idle), busyErrors = Errors(busy);
			try
			{
				Assert.True(idle.Init());
				Assert.True(busy.Init());
				for (int i = 0; i < 12; i++)
				{
					busy.Send(new byte[] { 1 });
					Thread.Sleep(100);
				}
				Assert.Equal(ErrorEventArgs.eType.NetworkConnectivityLost, Take(idleErrors).Type);
				// Exactly one connection_closed event arrives, and the busy client sees no error.
				Take(closed);
				Assert.Equal(0, busyErrors.Count);
				Assert.Equal(0, closed.Count);
			}
			finally
			{
				idle.UnInit();
				busy.UnInit();
				server.UnInit();
			}
		}

		[Fact]
		public void ConnectivityValidatorPassesWhenTheTesterReachesTheTarget()
		{
			// A real tester, started before and stopped after the check, whose Url the validator
			// calls.
			ConnectivityTester tester = new ConnectivityTester(0);
			tester.Start();
			try
			{
				// Nothing in the test listens on the target port, so the pass rests on the
				// validator and the tester alone.
				IPEndPoint target = new IPEndPoint(IPAddress.Loopback, FreeTcpPort());
				Assert.True(new ConnectivityValidator(tester.Url, target, 5000).ValidateConnectivity());
			}
			finally
			{
				tester.Stop();
			}
		}

		/// <summary>
		/// A tester on loopback that reads one request and answers reply without connecting
		/// anywhere; a null reply never answers.
		/// </summary>
		private static TcpListener FakeTester(string reply)
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			// A background thread, so a tester left waiting does not keep the test process alive.
			// Exceptions, such as those from the listener being stopped, are swallowed.
			new Thread(delegate()
			{
				try
				{
					Socket s = l.AcceptSocket();
					byte[] buf = new byte[4096];
					string req = "";
					while (!req.Contains("\r\n\r\n")) req += System.Text.Encoding.ASCII.GetString(buf, 0, s.Receive(buf));
					// With a null reply the socket stays open and unanswered, so the client waits
					// until its own timeout.
					if (reply == null) return;
					// A minimal HTTP/1.0 reply whose Content-Length is the reply's length in
					// characters, which equals its ASCII byte count.
					s.Send(System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + reply.Length + "\r\n\r\n" + reply));
					s.Close();
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
			return l;
		}

		[Fact]
		public void ConnectivityValidatorFailsWhenNothingReachesTheTarget()
		{
			// Nothing listens on this target in any of the cases below.
			IPEndPoint target = new IPEndPoint(IPAddress.Loopback, FreeTcpPort());
			// No tester at the URL.
			Assert.False(new ConnectivityValidator("http://127.0.0.1:" + FreeTcpPort() + "/conn_test", target, 2000).ValidateConnectivity());

			// A tester that says OK although no connection reached the target.
			TcpListener liar = FakeTester("OK");
			// A tester that never answers: false once the timeout has passed.
			TcpListener mute = FakeTester(null);
			try
			{
				// A 200 OK with the body OK is not enough: no connection reached the target, so
				// the result is false.
				Assert.False(new ConnectivityValidator("http://127.0.0.1:" + ((IPEndPoint)liar.LocalEndpoint).Port + "/", target, 2000).ValidateConnectivity());
				Stopwatch sw = Stopwatch.StartNew();
				// A 500 ms timeout against a tester that never answers, and the call must return
				// false well before 4 s.
				Assert.False(new ConnectivityValidator("http://127.0.0.1:" + ((IPEndPoint)mute.LocalEndpoint).Port + "/", target, 500).ValidateConnectivity());
				Assert.True(sw.ElapsedMilliseconds < 4000);
			}
			finally
			{
				liar.Stop();
				mute.Stop();
			}
		}

		[Fact]
		public void ConnectivityLevelIndexesTheIconsFromHighToNone()
		{
			// Pairs of delay and expected icon index on each side of every boundary. Below 100
			// gives 0, 100 to 299 gives 1, 300 to 999 gives 2, and 1000 or more gives 3. For
			// example, 99 gives 0 but 100 gives 1.
			int[] ms = { 0, 99, 100, 299, 300, 999, 1000, 60000 };
			int[] icon = { 0, 0, 1, 1, 2, 2, 3, 3 };
			for (int i = 0; i < ms.Length; i++)
			{
				Assert.Equal(icon[i], (int)new ConnectivityEventArgs(ms[i]).Level);
			}
		}
	}
}
