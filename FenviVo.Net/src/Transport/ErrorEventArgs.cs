using System;
using System.Net;

namespace FenviVo.Events
{
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

	/// <summary>
	/// Error raised by a CommHandler. NetworkConnectivityLost means the link to RemoteEndPoint
	/// was closed or broken by the other side or the network (not by UnInit).
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		public enum eType
		{
			NetworkConnectivityLost
		};

		private eType _type = eType.NetworkConnectivityLost;
		private IPEndPoint _remoteEndPoint = null;
		private string _description = "";

		public ErrorEventArgs(eType type, IPEndPoint remoteEndPoint, string description)
		{
			_type = type;
			_remoteEndPoint = remoteEndPoint;
			_description = description;
		}

		public eType Type { get { return _type; } }
		public IPEndPoint RemoteEndPoint { get { return _remoteEndPoint; } }
		public string Description { get { return _description; } }

		public override string ToString()
		{
			return String.Format("{0} {1}: {2}", _type, _remoteEndPoint, _description);
		}
	}
}
