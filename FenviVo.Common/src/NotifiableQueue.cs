/*
 * A FIFO queue that is safe across threads and raises CountChanged each time an item is added or
 * removed.
 */
using System;
using System.Collections;

namespace FenviVo.Common
{
	public class NotifiableQueue
	{

		Queue _queue = null;

		public NotifiableQueue()
		{
			_queue = Queue.Synchronized(new Queue());
		}

		public event System.EventHandler CountChanged;

		private void NotifyCountChangedEventListeners()
		{
			if (CountChanged != null)
			{
				CountChanged(this, new EventArgs());
			}
		}

		public void Enqueue(object o)
		{
			lock (this)
			{
				_queue.Enqueue(o);
			NotifyCountChangedEventListeners();
			}
		}

		/// <summary>
		/// Returns null when the queue is empty, and then raises no event. The event is raised
		/// inside the lock, on the calling thread.
		/// </summary>
		public object Dequeue()
		{
			object res = null;
			lock (this)
			{
				if (_queue.Count > 0)
				{
				res = _queue.Dequeue();

				NotifyCountChangedEventListeners();
				}
			}

			return res;
		}

		public int Count { get { int res; lock (this) { res = this._queue.Count; } return res; } }
	}
}
