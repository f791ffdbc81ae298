/*
 * Wraps an IPEndPoint built from an endpoint, a host and port, raw address bytes, or a "host:port"
 * string, with IsValid set only when construction succeeds. Failures in the three non-endpoint
 * constructors are logged as errors and leave the object invalid, and the accessors then return
 * null.
 */
using System;
using System.Net;

namespace FenviVo.Generic
{
	public class Server
	{
		private IPEndPoint _ip = null;
		private bool _isValid = false;
		
		public Server(IPEndPoint ip)
		{
			if (ip != null)
			{
				_ip = ip;
				
				_isValid = true;
			}
		}

		public Server(string ip, ushort port)
		{
			try
			{
				// Uses the first address the DNS lookup returns.
				_ip = new IPEndPoint(Dns.GetHostByName(ip).AddressList[0], port);
							
				_isValid = true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
		}

		public Server(byte[] ip, ushort port)
		{
			try
			{
				// IPAddress rejects arrays other than 4 or 16 bytes; that exception is logged.
				_ip = new IPEndPoint(new IPAddress(ip), port);
				
				_isValid = true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
		}

		public Server(string ipAndPort)
		{
			try
			{
				char[] delimeter = { ':' };
				// Splits at the first colon only. A string without a colon gives one part and
				// stays invalid with no log entry, while a port above 65535 makes ushort.Parse
				// throw.
				string[] ipAndPortArr = ipAndPort.Split(delimeter, 2);
				
				if (ipAndPortArr.Length == 2)
				{
					_ip = new IPEndPoint(Dns.GetHostByName( ipAndPortArr[0] ).AddressList[0],
										ushort.Parse( ipAndPortArr[1] ));
					
					_isValid = true;
				}
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERROR);
			}
		}

		public string ToHttpFormat()
		{
			if ( _isValid )
			{
				return _ip.Address.ToString() + ":" + _ip.Port.ToString();
			}
			
			return null;
		}

		public string ToDecoratedHttpFormat()
		{
			if ( _isValid )
			{
				return "http://" + _ip.Address.ToString() + ":" + _ip.Port.ToString() + "/";
			}
			
			return null;
		}

		public IPEndPoint EndPoint
		{
			get
			{
				if ( !_isValid )
				{
					return null;
				}
				else
				{
					return _ip;
				}
			}
		}

		public bool IsValid
		{
			get
			{
				return _isValid;
			}
		}
	}
}
