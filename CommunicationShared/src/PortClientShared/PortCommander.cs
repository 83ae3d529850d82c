/*
 * Sends one Command at a time over the control port and can block for the reply. PerformCommand
 * arms a flag and an AutoResetEvent, then writes the request. The TcpDataReceived handler, running
 * on the receive queue's worker thread, copies the reply chunk and signals the event. The copied
 * bytes become the command's response, from which Command derives Value and IsExecuted.
 */
using System;
using System.IO;
using System.Threading;

namespace PortClientShared
{
    /// <summary>
    /// Класс, поддерживающий протокол управления устройством.
    /// </summary>
    public class PortCommander : PortClient
    {
        public event Action<string> CommandExecutionStarted;
        public event Action<string> CommandExecutionDone;
        public event Action<string> CommandExecutionTimedOut;

        public const int ResponseTimeoutMs = 5 * 1000;

        private byte[] _responseBytes;

        private readonly AutoResetEvent _onResponse = new AutoResetEvent(false);

        private bool _waitingForResponse;

        public PortCommander()
        {
            this.TcpDataReceived += ReceiveQueue_OnProcessData;
        }

        private void ReceiveQueue_OnProcessData(byte[] data)
        {
            // Chunks arriving while no command is pending are dropped. Each chunk received while
            // waiting replaces the previous copy.
            if (!_waitingForResponse) { return; }
            _responseBytes = new byte[data.Length];
            Buffer.BlockCopy(data, 0, _responseBytes, 0, data.Length);
            _onResponse.Set();
        }

        public void PerformCommand(Command command, bool bWaitForResponse = true, int responseTimeOut = ResponseTimeoutMs)
        {
            if (!IsConnected)
            {
                throw new IOException("No connection to device's control port");
            }
            // Drops replies still waiting in the queue, so a late reply to an earlier command is
            // not taken as the answer to this one.
            if (TcpRcvQueue.IsStarted)
                TcpRcvQueue.ClearQueue();

            _waitingForResponse = true;
            // Clears any signal left over from an earlier reply before the new request is sent.
            _onResponse.Reset();

            try
            {
                Write(command.RequestBytes);
                this.CommandExecutionStarted?.Invoke(command.Mnemonic);
                if (bWaitForResponse)
                {
                    // The timeout is in milliseconds and defaults to 5000. On timeout,
                    // CommandExecutionTimedOut is raised and an IOException is thrown, leaving the
                    // command without a response.
                    if (!_onResponse.WaitOne(responseTimeOut))
                    {
                        this.CommandExecutionTimedOut?.Invoke(command.Mnemonic);
                        throw new IOException("No acknowledgement for command '" + command.Mnemonic + "' from the device, connection problem occured");
                    }
                    this.CommandExecutionDone?.Invoke(command.Mnemonic);
                    // When bWaitForResponse is false, no response is assigned, so IsExecuted stays
                    // false.
                    command.ResponseBytes = _responseBytes;
                }
            }
            finally
            {
                _waitingForResponse = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Wakes any thread blocked in PerformCommand, so it does not sit out the full timeout.
            _onResponse.Set();
            this.TcpDataReceived -= ReceiveQueue_OnProcessData;
            base.Dispose(disposing);
        }
    }
}
