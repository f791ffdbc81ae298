using System;
using System.Collections;
using System.Net;
using System.Threading;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Net;
using FenviVo.Stubs;
using Xunit;

namespace FenviVo.Tests.Presence
{
	public class SignallingTests
	{
		/// <summary>
		/// A TCP channel to the stand-in that queues what it receives.
		/// </summary>
		private class Peer
		{
			public TcpCommHandler Channel;
			private Queue _received = new Queue();

			public Peer(int port)
			{
				Channel = new TcpCommHandler(new IPEndPoint(IPAddress.Loopback, port));
				Channel.NetEventHandler += new NetEventHandler(OnNetEvent);
				Assert.True(Channel.Init());
			}

			private void OnNetEvent(object sender, NetEventArgs e)
			{
				lock(_received)
				{
					_received.Enqueue(e.Data);
					Monitor.PulseAll(_received);
				}
			}

			public byte[] Ask(NetMessage msg)
			{
				Assert.True(Channel.Send(msg.Serialize()));
				return Next();
			}

			public byte[] Next()
			{
				lock(_received)
				{
					if(_received.Count == 0) Monitor.Wait(_received, 3000);
					Assert.NotEmpty(_received);
					return (byte[])_received.Dequeue();
				}
			}

			public PingReply Ping(string login)
			{
				PingReply reply = new PingReply(Ask(new Ping(eOriginatorType.broadcaster, login, new Version(1, 0))));
				Assert.Equal(eOriginatorType.presence_server, reply.OriginatorType);
				return reply;
			}
		}

		/// <summary>
		/// The presence channel over TCP as the Grabber runs it: registration, sign-in with a
		/// wrong and then the right password, pings across the session and after its end, and a
		/// request from a client that the grabber answers through the tunnel.
		/// </summary>
		[Fact]
		public void SessionOverTcp()
		{
			PresenceStub stub = new PresenceStub();
			stub.HttpPort = 17280;
			stub.PresencePort = 17200;
			stub.SignalingTransport = eTransport.tcp;
			Assert.True(stub.Start());
			Peer grabber = null;
			Peer client = null;
			try
			{
				grabber = new Peer(17200);
				Assert.Equal(eUserAccountStatus.sNotRegistered, grabber.Ping("").UserAccountStatus);

				UserInfo user = new UserInfo("Cam@camhost.example", "secret", Guid.NewGuid());
				Assert.Equal(eUserAccountStatus.sValid, new RegistrationResp(grabber.Ask(new RegistrationReq(eOriginatorType.broadcaster, user))).UserAccountStatus);
				PingReply reply = grabber.Ping(user.Login);
				Assert.Equal(eUserAccountStatus.sExpired, reply.UserAccountStatus);
				Assert.False(reply.Authenticated);

				byte[] data = grabber.Ask(new AuthenticationReq(eOriginatorType.broadcaster, new UserInfo(user.Login, "wrong", user.Guid)));
				Assert.Equal(NetMessage.ID_AUTHENTICATION_RESP, NetMessage.ExtractID(data));
				Assert.Equal(eAuthenticationResult.rInvalidPassword, new AuthenticationResp(data).Result);
				Assert.Equal(eAuthenticationResult.rOk, new AuthenticationResp(grabber.Ask(new AuthenticationReq(eOriginatorType.broadcaster, user))).Result);
				stub.SetAccountStatus(user.Login, eUserAccountStatus.sValid);
				reply = grabber.Ping(user.Login);
				Assert.Equal(eUserAccountStatus.sValid, reply.UserAccountStatus);
				Assert.True(reply.Authenticated);

				// A client learns its address as the server sees it and asks for an activation.
				client = new Peer(17200);
				IPEndPoint clientEP = new ExternalIpResp(client.Ask(new ExternalIpReq(eOriginatorType.mobile))).ExternalIP;
				Assert.True(stub.SendToGrabber(user.Login, new GrabberActivationReq(eOriginatorType.presence_server, clientEP, "G")));
				GrabberActivationReq request = new GrabberActivationReq(grabber.Next());
				Assert.True(request.IsValid);
				byte[] answer = new GrabberActivationResp(eOriginatorType.broadcaster, request.Grabber, eGrabberState.running).Serialize();
				Assert.True(grabber.Channel.Send(new TunnelTransporter(eOriginatorType.broadcaster, request.OriginatorIP, answer).Serialize()));
				Assert.Equal(answer, client.Next());

				grabber.Channel.Send(new EndOfSessionReport(eOriginatorType.broadcaster).Serialize());
				Assert.False(grabber.Ping(user.Login).Authenticated);
			}
			finally
			{
				if(client != null) client.Channel.UnInit();
				if(grabber != null) grabber.Channel.UnInit();
				stub.Stop();
			}
		}
	}
}
