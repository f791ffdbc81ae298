// Stand-in for the DirectShow file reader/writer. The Grabber only declares and disposes it and
// never creates one, so it holds nothing.
using System;

namespace FenviVo.Grabber
{
	public class FileCapture : IDisposable
	{
		public void Dispose()
		{
		}
	}
}
