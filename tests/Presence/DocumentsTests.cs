using System;
using System.Drawing;
using System.Net;
using FenviVo.Common;
using FenviVo.Stubs;
using Xunit;

namespace FenviVo.Tests.Presence
{
	public class DocumentsTests
	{
		/// <summary>
		/// The Grabber's document readers, at the addresses fixed in the code and at those
		/// grabber.xml names, read the stand-in's documents through the proxy setting.
		/// </summary>
		[Fact]
		public void SettingsDocumentsAreReadThroughTheProxy()
		{
			PresenceStub stub = new PresenceStub();
			stub.HttpPort = 17180;
			stub.PresencePort = 17100;
			Assert.True(stub.Start());
			IWebProxy saved = WebRequest.DefaultWebProxy;
			try
			{
				WebRequest.DefaultWebProxy = new WebProxy(stub.BaseUrl);

				Assert.Equal(new IPEndPoint(IPAddress.Loopback, 17100), new PresenceServer("", "").IP[0]);
				Assert.NotEmpty(new CountryListResolver().CountryList);
				ClientSettings settings = new ClientSettings("", "");
				Assert.Equal(eTransport.udp, settings.SignalingChannel);
				Assert.Equal(stub.PingFreq, settings.PingFreq);
				Assert.Equal(new Size(160, 120), settings.PreviewFrameSize);
				// Keys read from a document are ints; the built-in fallback plans have enum keys.
				Assert.IsType<int>(new ServicePolicy().ServiceTypes.GetKey(2));

				Assert.Equal(stub.MobileMediaBroadcaster, new MobileMediaServerBroadcasterSide(stub.IPSettingsUrl, "someone@camhost.example").IP[0]);
				Assert.Equal(stub.ServerAbsenceTimeout, new ClientSettings(stub.ClientSettingsUrl, "someone").ServerAbsenceTimeout);
			}
			finally
			{
				WebRequest.DefaultWebProxy = saved;
				stub.Stop();
			}
		}
	}
}
