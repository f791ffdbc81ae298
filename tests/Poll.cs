using System;
using System.Threading;

namespace FenviVo.Tests
{
	/// <summary>
	/// Polls a condition until it holds or the time is up.
	/// </summary>
	internal static class Poll
	{
		public static bool Until(Func<bool> condition, int ms = 20000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!condition())
			{
				if (DateTime.Now > end) return false;
				Thread.Sleep(20);
			}
			return true;
		}
	}
}
