/*
 * Moves PubSub publishing off the caller's thread. SetData wraps each Publish call in an action
 * and queues it on an unbounded channel. One background task started by StartChannel runs those
 * actions one at a time, in the order they were written. StopChannel cancels that task and blocks
 * until it signals that it has ended. StartChannel must run before SetData, because SetData uses
 * the writer that StartChannel creates.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using PubSub;

namespace MiraNeoDesktop.Helpers
{
    public class ChannelsPubSubHelper : IDisposable
    {
        private readonly Hub _pubSub;
        private ChannelWriter<Action> _chWriter;
        private ChannelReader<Action> _chReader;
        private CancellationTokenSource _tokenSource;
        private bool _channelStarted;
        /// <summary>
        /// ReadChannel sets it on exit; StopChannel waits on it, so StopChannel returns only after
        /// the reader has finished.
        /// </summary>
        private readonly AutoResetEvent _channelClosedWaitHandler = new AutoResetEvent(false);

        public ChannelsPubSubHelper(Hub pubSub)
        {
            _pubSub = pubSub;
            _tokenSource = new CancellationTokenSource();
        }

        public void StartChannel()
        {
            if (_channelStarted)
            {
                Trace.TraceWarning("Attempt to start channel while it's already started");
                return;
            }

            // SingleReader matches the one ReadChannel task; SingleWriter false allows SetData to
            // be called from several threads.
            var channel = Channel.CreateUnbounded<Action>(new UnboundedChannelOptions()
            {
                AllowSynchronousContinuations = false,
                SingleReader = true,
                SingleWriter = false
            });

            _chWriter = channel.Writer;
            _chReader = channel.Reader;

            // A token cancelled by an earlier StopChannel stays cancelled and would end the new
            // reader at once.
            if (_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Dispose();
                _tokenSource = new CancellationTokenSource();
            }

            Task.Run(ReadChannel);
            _channelStarted = true;
        }

        public void StopChannel()
        {
            if (!_channelStarted)
                return;

            _tokenSource?.Cancel();
            _channelClosedWaitHandler?.WaitOne();
            _channelStarted = false;
        }

        private async Task ReadChannel()
        {
            try
            {
                // An exception from any subscriber is logged, and later queued actions still
                // run.
                while (true)
                {
                    // Drains everything already queued before awaiting again. Actions still queued
                    // when StopChannel cancels are never run, since the next StartChannel makes a
                    // new channel.
                    while (_chReader.TryRead(out var data))
                    {
                        if (data == null)
                            continue;

                        try
                        {
                            data();
                        }
                        catch (Exception e)
                        {
                            Trace.TraceWarning($"An exception occurred in ReadChannel: {e.Message}");
                        }
                    }

                    // Cancellation shows up here as OperationCanceledException, caught below,
                    // which ends the loop.
                    if (!await _chReader.WaitToReadAsync(_tokenSource.Token))
                        break;
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Trace.TraceWarning($"An exception occurred in ReadChannel: {e.Message}");
            }

            _channelClosedWaitHandler?.Set();
        }

        public void SetData<T>(T data)
        {
            if (!_chWriter.TryWrite(() => _pubSub.Publish(data)))
                Trace.TraceWarning("Unable to write into channel");

        }

        /// <summary>
        /// Stops the reader before disposing the token it awaits.
        /// </summary>
        public void Dispose()
        {
            StopChannel();
            _tokenSource?.Dispose();
        }
        
    }
}
