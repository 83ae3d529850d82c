/*
 * Reads one gRPC server stream and turns each message into an EventToInvoke call. The owner sets
 * GetListenStream, attaches handlers and awaits Subscribe, which runs until the stream ends, fails
 * or is cancelled. Unsubscribe or Dispose cancels the token fixed at construction, which ends the
 * read. Errors other than cancellation raise FailureOccured, and every outcome is logged and
 * disposes the call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AccessPoint.RPC;
using Grpc.Core;

namespace AccessPointRPCClient
{
    public class Subscriber<TEventArgument> : IDisposable
        where TEventArgument : class
    {
        private Subscription _subscription;
        
        /// <summary>
        /// Factory that starts the server call with the subscription record and this instance's
        /// token. It must be set before Subscribe, which otherwise throws.
        /// </summary>
        public Func<Subscription, CancellationToken, AsyncServerStreamingCall<TEventArgument>> GetListenStream;

        /// <summary>
        /// Taken once from the source, so every call made by this instance shares one cancellation,
        /// and after Unsubscribe the token stays cancelled.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly CancellationTokenSource _cancellationTokenSource;

        public event Action<string, string, int> LogMessage;

        private void RaiseLogMessage(string message, int logLevel = 0, string sender = "RPC Subscriber")
        {
            LogMessage?.Invoke(sender, message, logLevel);
        }

        public event Action<TEventArgument> EventToInvoke;
        public event Action FailureOccured;

        public Subscriber()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
        }

        /// <summary>
        /// Set on the first Subscribe and reset only by Unsubscribe. After the stream ends on its
        /// own, a further Subscribe on this instance returns at once.
        /// </summary>
        private bool _subscribed = false;
        public async Task Subscribe()
        {
            if (_subscribed) return;
            if (GetListenStream == null)
            {
                throw new Exception("GetListenStream == null");
            }

            _subscribed = true;

            // A fresh GUID string identifies each subscription to the server.
            _subscription = new Subscription
            {
                Id = Guid.NewGuid().ToString()
            };

            AsyncServerStreamingCall<TEventArgument> listenCall = null;

            try
            {
                listenCall = GetListenStream(_subscription, _cancellationToken);

                if (listenCall == null)
                {
                    throw new Exception("GetListenStream() returned null");
                }
                // MoveNext returns false when the server closes the stream. Handlers run inline,
                // so an exception from a handler ends the loop and lands in the general catch,
                // raising FailureOccured.
                while (await listenCall.ResponseStream.MoveNext(_cancellationToken))
                {
                    var arg = listenCall.ResponseStream.Current;

                    RaiseLogMessage("Event received: " + arg);

                    EventToInvoke?.Invoke(arg);
                }
            }
            catch (RpcException e)
            {
                switch (e.StatusCode)
                {
                    // Cancellation, whether from Unsubscribe or from the server, is logged but
                    // does not raise FailureOccured. Other RPC errors, such as a lost server,
                    // raise it.
                    case StatusCode.Cancelled:
                        RaiseLogMessage("RPC is cancelled", 1);
                        break;
                    default:
                        RaiseLogMessage("RPC caused an exception: " + e.Message, 2);
                        FailureOccured?.Invoke();
                        break;
                }
            }
            catch (Exception e)
            {
                RaiseLogMessage("Exception occurred in Subscribe: " + e.Message, 2);
                // Wrapped so that an exception from a FailureOccured handler is logged instead of
                // escaping Subscribe.
                try
                {
                    FailureOccured?.Invoke();
                }
                catch (Exception e2)
                {
                    RaiseLogMessage("Exception occurred in handling exception: " + e2.Message, 2);
                }
            }
            finally
            {
                RaiseLogMessage("Subscriber finished async task", 1);
                // Null when the factory threw or returned null.
                listenCall?.Dispose();
            }
        }

        /// <summary>
        /// Does nothing unless subscribed, and cancelling makes the pending MoveNext fail with
        /// StatusCode.Cancelled.
        /// </summary>
        public void Unsubscribe()
        {
            if (!_subscribed)
                return;
            _subscribed = false;

            Cancel();
        }

        private void Cancel()
        {
            _cancellationTokenSource?.Cancel();
        }

        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
