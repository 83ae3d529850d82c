/*
 * A TCP client connects to a device port, keeps one asynchronous read running, and passes each
 * chunk it receives to a ProcessingQueue. The queue's worker thread raises TcpDataReceived. Init
 * must run before receiving or writing. Each read callback copies the bytes it read, queues the
 * copy, and starts the next read, so chunks are delivered in arrival order on a single thread.
 * Writes are started with BeginWrite and not awaited. Dispose stops the worker before the socket
 * is released.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using log4net;

namespace PortClientShared
{
    /// <summary>
    /// Клиент TCP-соединения с портом для управления устройством или потоковой передачи видеоданных
    /// </summary>
    public class PortClient : TcpClient
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(PortClient));

        /// <summary>
        /// Raised on the queue's worker thread, not the socket callback thread. Chunk boundaries
        /// follow individual TCP reads, not message boundaries.
        /// </summary>
        public event Action<byte[]> TcpDataReceived;

        /// <summary>
        /// Read buffer size; a change takes effect only at the next Init.
        /// </summary>
        public int BufferSize { get; set; } = 8 * 1024;

        private int _bufferOffset = 0;

        /// <summary>
        /// Полученные от устройства данные
        /// </summary>
        protected ProcessingQueue<byte[]> TcpRcvQueue;

        private IPAddress _ip;

        private ushort _port;

        /// <summary>
        /// Установка соединения с устройствоным портом и запуск асинхронного получения данных
        /// </summary>
        public virtual void Init(IPAddress ip, ushort port)
        {
            _ip = ip;
            _port = port;

            // These 100 ms timeouts apply to synchronous socket calls only, not to the BeginRead
            // and BeginWrite calls used here.
            Client.ReceiveTimeout = 100;
            Client.SendTimeout = 100;
            Client.NoDelay = false;

            // Waits at most one second for the connection; on timeout the client is closed and an
            // IOException is thrown.
            if (!ConnectAsync(ip, port).Wait(1000))
            {
                Close();
                throw new IOException("Connection to device cannot be established");
            }

            byte[] buffer = new byte[BufferSize];
            GetStream().BeginRead(buffer, 0, buffer.Length, OnBeginRead, buffer);

            // The queue is created only once per instance, so a repeated Init reuses it along with
            // its existing handler subscription.
            if (TcpRcvQueue == null)
            {
                // A capacity of −1 makes the queue unbounded.
                TcpRcvQueue = new ProcessingQueue<byte[]>(-1, System.Threading.ThreadPriority.Normal, "TcpRcvQueue");
                TcpRcvQueue.OnProcessData += TcpRcvQueue_OnProcessData;
                TcpRcvQueue.DoWork();
            }
        }

        private void TcpRcvQueue_OnProcessData(byte[] obj)
        {
            TcpDataReceived?.Invoke(obj);
        }

        /// <summary>
        /// Метод вызывается при получении данных
        /// </summary>
        /// <param name="ar"></param>
        private void OnBeginRead(IAsyncResult ar)
        {
            int bytesRead = 0;
            byte[] buffer = null;
            try
            {
                // When the client is not connected, buffer stays null and the method returns below
                // without starting another read.
                if (IsConnected)
                {
                    bytesRead = GetStream().EndRead(ar);
                    buffer = ar.AsyncState as byte[];
                }
                else
                {
                    Log.Debug($"{_ip}:{_port}: IsConnected== {IsConnected}");
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"{_ip}:{_port}: EndRead EXCEPTION!!! {ex.Message}");
                // Errors caused by closing or disposing the socket end the read loop quietly. Any
                // other exception is rethrown on the callback thread.
                if (!(ex is ObjectDisposedException || ex is IOException || ex is InvalidOperationException))
                {
                    throw;
                }
            }

            // Zero bytes means the remote side closed the connection. Returning without calling
            // BeginRead stops receiving for good.
            if (bytesRead == 0 || buffer == null)
            {
                Log.Debug($"{_ip}:{_port}: (bytesRead == 0 || buffer is null)");
                return;
            }

            ProcessReceivedData(buffer, bytesRead);

            try
            {   // Запуск чтения следующего кадра
                // The same buffer is reused for every read, so its contents must already have been
                // copied out.
                GetStream().BeginRead(buffer, _bufferOffset, buffer.Length, OnBeginRead, buffer);
            }
            catch (Exception ex)
            {
                Log.Debug($"{_ip}:{_port}: BeginRead EXCEPTION!!! {ex.Message}");
            }
        }

        /// <summary>
        /// Обработка данных, пришедших от устройства.
        /// Запись их в очередь для дальнейшей обработки.
        /// size - размер данных в байтах
        /// </summary>
        protected virtual void ProcessReceivedData(byte[] data, int size)
        {
            // Reads the field once, so Dispose setting TcpRcvQueue to null between the check and
            // the use cannot cause a null dereference here.
            ProcessingQueue<byte[]> queue = TcpRcvQueue;
            if (queue == null || !queue.IsStarted)
            {
                Log.Debug($"{_ip}:{_port}: TcpRcvQueue == {queue?.ToString() ?? "NULL"}");
                if (queue != null) { Log.Debug($"TcpRcvQueue.IsStarted == {queue.IsStarted}"); }
                return;
            }

            // Copies only the bytes actually read, because the next BeginRead overwrites the
            // shared buffer.
            byte[] buffer = new byte[size];
            Buffer.BlockCopy(data, 0, buffer, 0, size);

            queue.QueueData(buffer);
        }

        /// <summary>
        /// Отправка бинарных данных в порт устройства
        /// </summary>
        public void Write(byte[] bytesToWrite)
        {
            if (!Connected)
            {
                throw new IOException();
            }

            NetworkStream stream = GetStream();
            if (!stream.CanWrite)
            {
                throw new IOException();
            }

            // Returns before the data is sent. Completion errors from disposal or I/O are
            // swallowed in OnBeginWrite.
            stream.BeginWrite(bytesToWrite, 0, bytesToWrite.Length, OnBeginWrite, null);
        }

        protected void OnBeginWrite(IAsyncResult ar)
        {
            if (Connected)
            {
                try
                {
                    NetworkStream ns = GetStream();
                    if (ns.CanWrite)
                    {
                        ns.EndWrite(ar);
                    }
                }
                catch (ObjectDisposedException)
                { }
                catch (IOException)
                { }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached before the queue stops. Stop blocks until the worker has
            // emptied the queue, and only then is the socket released.
            if (this.TcpRcvQueue != null)
            {
                TcpRcvQueue.OnProcessData -= this.TcpRcvQueue_OnProcessData;
                this.TcpRcvQueue.Stop();
                this.TcpRcvQueue.Dispose();
                this.TcpRcvQueue = null;
            }
            base.Dispose(disposing);
        }

        public bool IsConnected => Client != null && Connected;
    }
}
