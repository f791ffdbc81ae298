/*
 * Carries one received message and its sender endpoint to NetEventHandler subscribers.
 */
using System;
using System.Net;

namespace FenviVo.Events
{
	public delegate void NetEventHandler(object sender, NetEventArgs e);

	/// <summary>
	/// One complete message received by a CommHandler; RemoteEndPoint is its sender.
	/// </summary>
	public class NetEventArgs : EventArgs
	{
		private byte[] _data = null;
		private IPEndPoint _remoteEndPoint = null;

		public NetEventArgs(byte[] data, IPEndPoint remoteEndPoint)
		{
			_data = data;
			_remoteEndPoint = remoteEndPoint;
		}

		public byte[] Data { get { return _data; } }
		public IPEndPoint RemoteEndPoint { get { return _remoteEndPoint; } }

		public override string ToString()
		{
			// Null data is shown as 0 bytes.
			return String.Format("{0}B from {1}", (_data != null) ? _data.Length : 0, _remoteEndPoint);
		}
	}
}
