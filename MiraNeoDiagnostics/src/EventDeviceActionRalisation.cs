/*
 * Hub messages describing command execution. The base holds the sender and command name, and the
 * timestamped layer adds a time. Watchers pair Started and Finished events by command name and
 * subtract their timestamps to get a duration. Finished also reports whether the command completed
 * or timed out.
 */
using System;

namespace MiraNeoDiagnostics
{
    public abstract class EventCommandExecution
    {
        public string Sender { get; }

        public string CommandName { get; }

        protected EventCommandExecution(string sender, string commandName)
        {
            Sender = sender;
            CommandName = commandName;
        }
    }

    public class EventCommandExecutionTimeStamped : EventCommandExecution
    {
        public DateTime TimeStamp { get; }

        public EventCommandExecutionTimeStamped(string sender, string commandName, DateTime timeStamp) : base(sender, commandName)
        {
            TimeStamp = timeStamp;
        }
    }

    public class EventCommandExecutionStarted : EventCommandExecutionTimeStamped
    {
        public EventCommandExecutionStarted(string sender, string commandName, DateTime timeStamp) : base(sender, commandName, timeStamp)
        {
        }
    }

    public class EventCommandExecutionFinished : EventCommandExecutionTimeStamped
    {
        public enum EExecutionStatus
        {
            Done,
            TimeOut
        }

        public EExecutionStatus ExecutionStatus { get; }

        /// <summary>
        /// When no status is given, the status is Done.
        /// </summary>
        public EventCommandExecutionFinished(string sender, string commandName, DateTime timeStamp, EExecutionStatus executionStatus = EExecutionStatus.Done)
            : base(sender, commandName, timeStamp)
        {
            ExecutionStatus = executionStatus;
        }
    }
}
