// Stand-in for the presence server and the settings web hosts, run on its own:
// mono FenviVo.PresenceStub.exe [options]; it runs until stopped (Ctrl+C).
using System;
using System.Threading;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Stubs
{
	public class Program
	{
		private const string USAGE =
			"mono FenviVo.PresenceStub.exe [--http PORT] [--presence PORT] [--signaling udp|tcp] [--signaling-port PORT]\n" +
			"    [--media-base-port PORT] [--media-transport tcp|udp] [--media HOST:PORT]\n" +
			"    [--media-broadcaster HOST:PORT] [--media-client HOST:PORT] [--direct-broadcast true|false] [--conn-tester URL]\n" +
			"    [--grabber-xml FILE]";

		public static int Main(string[] args)
		{
			PresenceStub stub = new PresenceStub();
			string grabberXml = null;

			try
			{
				for(int i = 0; i < args.Length; i += 2)
				{
					string value = args[i + 1];
					switch(args[i])
					{
						case "--http": stub.HttpPort = int.Parse(value); break;
						case "--presence": stub.PresencePort = int.Parse(value); break;
						case "--signaling": stub.SignalingTransport = (eTransport)Enum.Parse(typeof(eTransport), value); break;
						case "--signaling-port": stub.SignalingPort = int.Parse(value); break;
						case "--media-base-port": stub.MediaBasePort = int.Parse(value); break;
						case "--media-transport": stub.MediaTransport = (eTransport)Enum.Parse(typeof(eTransport), value); break;
						case "--media": stub.Media = new Server(value).EndPoint; break;
						case "--media-broadcaster": stub.MobileMediaBroadcaster = new Server(value).EndPoint; break;
						case "--media-client": stub.MobileMediaClient = new Server(value).EndPoint; break;
						case "--direct-broadcast": stub.DirectBroadcast = bool.Parse(value); break;
						case "--conn-tester": stub.ConnTesterUrl = value; break;
						case "--grabber-xml": grabberXml = value; break;
						default: throw new ArgumentException(args[i]);
					}
				}
				if(stub.Media == null || stub.MobileMediaBroadcaster == null || stub.MobileMediaClient == null)
				{
					throw new ArgumentException("HOST:PORT");
				}
			}
			catch(Exception)
			{
				Console.WriteLine(USAGE);
				return 2;
			}

			if(!stub.Start())
			{
				Console.WriteLine("Cannot listen on port {0} (HTTP) or {1} ({2})", stub.HttpPort, stub.PresencePort, stub.SignalingTransport);
				return 1;
			}

			Console.WriteLine("Presence server stand-in: {0} port {1}", stub.SignalingTransport, stub.PresencePort);
			Console.WriteLine("Documents: {0}/sys/{1}, {2}, {3}, {4}", stub.BaseUrl, PresenceStub.IP_DIRECTORY, PresenceStub.CLIENT_SETTINGS, PresenceStub.COUNTRIES, PresenceStub.SERVICE_POLICY);
			Console.WriteLine("  (also as an HTTP proxy: http_proxy={0})", stub.BaseUrl);
			if(grabberXml != null)
			{
				stub.WriteGrabberSettings(grabberXml);
				Console.WriteLine("Wrote {0}: ip_settings_url {1}, client_settings_url {2}", grabberXml, stub.IPSettingsUrl, stub.ClientSettingsUrl);
			}
			Console.WriteLine("New accounts are unpaid. Stop with Ctrl+C.");

			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
