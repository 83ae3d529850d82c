/*
 * Base for queued messages: each new message takes the next value of a shared static counter as
 * its timestamp, Equals compares only runtime types, and CompareTo orders by timestamp, with a
 * null argument ranked lower.
 */
using System;

namespace RenderingEngine
{
	public abstract class Message : IEquatable<Message>
	{
		private static long _timeStampCntr = 0;
		private long timeStamp;

		public long TimeStamp
		{
			get
			{
				return timeStamp;
			}
		}

		public Message()
		{
			timeStamp = ++_timeStampCntr;
		}

		public bool Equals(Message other)
		{
			return this.GetType().Equals(other.GetType());
		}

		public int CompareTo(Message message)
		{
			if (message == null)
			{
				return 1;
			}
			else
			{
				return this.TimeStamp.CompareTo(message.TimeStamp);
			}
		}
	}
}
