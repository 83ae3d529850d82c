/*
 * Logs how long device commands take by pairing start and finish events from the hub by command
 * name. A start event stores its timestamp in _startedCommands under the command name. A finish
 * event removes that entry and logs the finish time minus the start time, together with the
 * execution status. Both handlers lock the dictionary while touching it. The constructor
 * subscribes, and Dispose unsubscribes.
 */
using log4net;
using PubSub;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MiraNeoDiagnostics
{
    internal class CommandExecutionWatcher : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CommandExecutionWatcher));

        private readonly Hub _pubsubhub;
        Dictionary<string, DateTime> _startedCommands = new Dictionary<string, DateTime>();

        public CommandExecutionWatcher(Hub pubsubhub)
        {
            _pubsubhub = pubsubhub;
            SubscribeToEvents();
        }

        public void SubscribeToEvents()
        {
            if (_pubsubhub != null)
            {
                _pubsubhub.Subscribe<EventCommandExecutionStarted>(this, OnEventCommandExecutionStarted);
                _pubsubhub.Subscribe<EventCommandExecutionFinished>(this, OnEventCommandExecutionFinished);
            }
        }

        private void OnEventCommandExecutionStarted(EventCommandExecutionStarted arguments)
        {
            if (arguments == null) { return; }
            lock (_startedCommands)
            {
                // A second start for a name that is still pending is only logged, so the first
                // start time is kept.
                if (_startedCommands.ContainsKey(arguments.CommandName))
                {
                    Output($"Multiple commands executed simultaneously with the same name '{arguments.CommandName}'");
                    return;
                }
                _startedCommands.Add(arguments.CommandName, arguments.TimeStamp);
            }
            Output($"Command {arguments.CommandName} sent");
        }

        private void OnEventCommandExecutionFinished(EventCommandExecutionFinished arguments)
        {
            if (arguments == null) { return; }
            DateTime commandStartedTime;
            lock (_startedCommands)
            {
                // A finish event with no recorded start is reported here.
                if (!_startedCommands.TryGetValue(arguments.CommandName, out commandStartedTime))
                {
                    Output($"Unable to find start time for command {arguments.CommandName}");
                }
                // Remove does nothing when the name is absent, and it frees the name for the next
                // start event.
                _startedCommands.Remove(arguments.CommandName);
            }
            var timeSpan = arguments.TimeStamp - commandStartedTime;
            Output($"Command '{arguments.CommandName}' executed {timeSpan.TotalMilliseconds}ms, status: {arguments.ExecutionStatus}");
        }

        private void Output(string stringToOutput)
        {
            Log.Debug(stringToOutput);
        }

        public void UnsubscribeFromEvents()
        {
            // Unsubscribe(this) drops both handlers registered with this object as subscriber.
            _pubsubhub?.Unsubscribe(this);
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
