/*
 * Timestamped hub message; watchers use its time as the end of a measurement begun by the
 * short-press command.
 */
using System;

namespace MiraNeoDiagnostics
{
    public abstract class EventTimeStamped
    {
        public DateTime TimeStamp { get; }

        public EventTimeStamped(DateTime timeStamp)
        {
            TimeStamp = timeStamp;
        }
    }

    public class EventFullDataReceived : EventTimeStamped
    {
        public EventFullDataReceived(DateTime timeStamp) : base(timeStamp)
        {
        }
    }
}
