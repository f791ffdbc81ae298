// Command line of the media server stand-in (broadcaster side, IP directory node mobile_media_broadcaster).
using System;

namespace FenviVo.Stubs
{
	public class MediaStubProgram
	{
		/// <summary>
		/// FenviVo.MediaStub.exe port [folder]: serves until Enter is pressed, or until it is killed
		/// when there is no console input.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: FenviVo.MediaStub.exe <port> [frames folder]");
				return 2;
			}
			MediaStub server = new MediaStub(Int32.Parse(args[0]), (args.Length > 1) ? args[1] : null);
			if (!server.Start())
			{
				Console.WriteLine("cannot listen on port " + args[0]);
				return 1;
			}
			server.Verbose = true;
			Console.WriteLine("media server stand-in on TCP and UDP port {0}; Enter stops it", args[0]);
			if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			server.Stop();
			return 0;
		}
	}
}
