/*
 * Turns a user name into server endpoints by fetching an XML document from a URL built from a base
 * address plus the user's undecorated login. Subclasses set _server to a node name and then call
 * Resolve, which looks that node's address up by DNS and pairs every returned address with the
 * node's port. Results are exposed through IP.
 */
using System;
using System.Xml;
using System.Net;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public abstract class ServerIPResolver
	{
		protected string _url = "http://ipdirectory.example/sys/ip.xml?user=";
		protected string _server = "";

		protected IPEndPoint[] _ip = null;

		protected const string NODE_SERVER = "server";
		protected const string NODE_PRESENCE = "presence";
		protected const string NODE_DEDICATED = "dedicated";
		protected const string NODE_MEDIA = "media";
		protected const string NODE_MOBILE_MEDIA_BROADCASTER = "mobile_media_broadcaster";
		protected const string NODE_MOBILE_MEDIA_CLIENT = "mobile_media_client";

		protected const string NODE_IP = "ip";
		protected const string NODE_ADDRESS = "address";
		protected const string NODE_PORT = "port";

		protected ServerIPResolver(string url, string user)
		{
			if(url != null && !url.Equals(""))
			{
				_url = url;
			}

            // The user is appended directly, so a supplied url must end ready to take it, as the
            // default does with user=.
            _url += Util.UndecorateLogin(user);
        }

		protected ServerIPResolver(string user)
		{
            _url += Util.UndecorateLogin(user);
        }

		protected bool Resolve()
		{
			bool succeed = false;

			try
			{
				XmlDocument doc = new XmlDocument();

				XmlReaderSettings readerSettings = new XmlReaderSettings();
				readerSettings.DtdProcessing = DtdProcessing.Prohibit;
				XmlReader reader = XmlReader.Create(_url, readerSettings);
				doc.Load(reader);
				reader.Close();

				XmlNode rootNode = Util.GetXmlNode(doc, NODE_SERVER);

				// With _server set to media, the address comes from media/ip/address under the
				// server node.
				IPAddress[] ipAdr = Dns.GetHostByName(Util.GetXmlNodeData(rootNode, _server + "/ip/address")).AddressList;

				_ip = new IPEndPoint[ipAdr.Length];

				for(int i=0; i < _ip.Length; i++)
				{
					// Every address gets the same port; two DNS results and port 15000 give two
					// endpoints on 15000.
					_ip[i] = new IPEndPoint(ipAdr[i], Int32.Parse((Util.GetXmlNodeData(rootNode, _server + "/ip/port"))));				
		
					System.Console.WriteLine(string.Format("IP resolver {0}: resolved - {1}", _server, _ip[i]));
				}

				succeed = true;
			}
			catch(Exception e)
			{
				// On failure before allocation, _ip stays null.
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}

			return succeed;
		} 

		public IPEndPoint[] IP
		{
			get
			{
				return _ip;
			}
		}
	}
}
