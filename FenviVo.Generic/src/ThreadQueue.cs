using System;
using System.Collections;
using System.Threading;

namespace FenviVo.Threading
{
	/// <summary>
	/// A message for a worker thread. Ids below 1000 are reserved; TM_QUIT ends the consumer loop.
	/// </summary>
	public class ThreadMessage
	{
		public const uint TM_QUIT	= 1;

		private uint _id;

		public ThreadMessage(uint id)
		{
			_id = id;
		}

		public uint ID { get { return _id; } }
	}

	/// <summary>
	/// Hands messages from any thread to one consumer thread, in the order they were enqueued.
	/// </summary>
	public class ThreadQueue
	{
		private Queue _queue = new Queue();
		private Thread _consumer;

		public ThreadQueue(Thread consumer)
		{
			_consumer = consumer;
		}

		public void Enqueue(ThreadMessage m)
		{
			lock(_queue)
			{
				_queue.Enqueue(m);
				Monitor.Pulse(_queue);
			}
		}

		/// <summary>
		/// Blocks until a message arrives. Returns false when the message is TM_QUIT.
		/// </summary>
		public bool Dequeue(ref ThreadMessage m)
		{
			lock(_queue)
			{
				while (_queue.Count == 0)
				{
					Monitor.Wait(_queue);
				}
				m = (ThreadMessage)_queue.Dequeue();
			}
			return (m.ID != ThreadMessage.TM_QUIT);
		}
	}
}
