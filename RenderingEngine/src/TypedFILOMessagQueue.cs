/*
 * Holds pending messages in one list per exact runtime type, all under one lock; a reader takes
 * either only the newest message of a type or all of them newest first, and each read empties that
 * type's list so a message is consumed once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenderingEngine
{
	public interface IMessageQueue
	{
		void PushMessage(Message m);

		bool GetLastMessageOfType<T>(out T m) where T : Message;

		bool GetAllMessageOfType<T>(out List<T> list) where T : Message;

		void ClearQueue();
	}

	public class TypedFILOMessageQueue : IDisposable, IMessageQueue
	{
		private readonly Dictionary<Type, List<Message>> _Queues = new Dictionary<Type, List<Message>>();

		public TypedFILOMessageQueue()
		{
		}

		public void PushMessage(Message m)
		{
			// Null messages are ignored.
			if (m == null) return;
			PushMessageInt(m);
		}

		public bool GetLastMessageOfType<T>(out T m) where T : Message
		{
			lock (_Queues) {
				Type t = typeof(T);
				m = default(T);
				if (_Queues.TryGetValue(t, out List<Message> l) && l?.Count > 0)
				{
					// The older messages of this type are discarded with it; with three
					// WindowSizeMessages queued, only the third is returned and the list ends up
					// empty.
					m = l.Last() as T;
					ClearQueueOfMessageTypeInt(t, l);
				}

				return m != null;
			}
		}
        
		public bool GetAllMessageOfType<T>(out List<T> result) where T : Message
		{
			lock (_Queues)
			{
				Type t = typeof(T);
				if (_Queues.TryGetValue(t, out List<Message> l) && l?.Count > 0)
				{
					// Reversed so that index 0 is the newest: A, B, C pushed gives C, B, A.
					result = l.AsEnumerable().Reverse().Cast<T>().ToList();
					l.Clear();
				}
				else
				{
					result = new List<T>();
				}

				return result.Count > 0;
			}
		}

		public void ClearQueue()
		{
			lock (_Queues)
			{
				foreach (KeyValuePair<Type, List<Message>> kv in _Queues)
				{
					List<Message> l = kv.Value;
					if (l != null)
						CleanList(l);
				}

				// Removes the type keys as well; PushMessageInt makes a fresh list on the next
				// push.
				_Queues.Clear();
			}
		}

		private void PushMessageInt(Message m)
		{
			lock (_Queues)
			{
				Type t = m.GetType();
				List<Message> l;
				if (_Queues.TryGetValue(t, out l) == false)
				{
					l = new List<Message>();
					_Queues.Add(t, l);
				}

				l.Add(m);
			}
		}

		private void ClearQueueOfMessageTypeInt(Type type, List<Message> queue)
		{
			CleanList(queue);
		}
		private void CleanList(List<Message> queue)
		{
			queue.Clear();
		}

		public void Dispose()
		{
			ClearQueue();
		}
	}
}
