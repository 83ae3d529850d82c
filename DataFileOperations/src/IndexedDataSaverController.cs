/*
 * Queues objects and saves them on one background task. Init calls the subclass's CreateDataSaver,
 * opens an unbounded channel and starts the worker. SaveData pushes into the channel, the worker
 * drains it into the saver, and Dispose cancels the worker and waits for it. Init must run before
 * SaveData.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Diagnostics;

namespace DataFileOperations
{
    public abstract class IndexedDataSaverController<T> : IDisposable where T : class
    {
        #region FIELDS

        private readonly string _rootDirectoryToSave;

        /// <summary>
        /// Set by the subclass in CreateDataSaver. If it stays null, queued items are read and
        /// dropped.
        /// </summary>
        protected IndexedDataSaver<T> _dataSaver;

        private Channel<T> _savingChannel;
        private ChannelWriter<T> _savingChannelWriter;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private Task _saveDataTask;

        #endregion

        protected abstract void CreateDataSaver(string rootDirectoryToSave);

        #region CONSTRUCTOR

        protected IndexedDataSaverController(string rootDirectoryToSave)
        {
            _rootDirectoryToSave = rootDirectoryToSave;
        }

        #endregion

        #region METHODS

        public void Init()
        {
            CreateDataSaver(_rootDirectoryToSave);

            // SingleWriter and SingleReader declare one writer and one reader, so SaveData must
            // not be called from several threads at once.
            _savingChannel = Channel.CreateUnbounded<T>(new UnboundedChannelOptions()
            {
                AllowSynchronousContinuations = false,
                SingleReader = true,
                SingleWriter = true,
            });

            _savingChannelWriter = _savingChannel.Writer;
            _saveDataTask = Task.Run(SaveDataTaskWorker,
                _cancellationTokenSource.Token);
        }

        /// <summary>
        /// TryWrite on an unbounded channel fails only once the channel is completed. The item is
        /// then dropped with a warning.
        /// </summary>
        protected void SaveData(T data)
        {
            if(!_savingChannelWriter.TryWrite(data))
            {
                Trace.TraceWarning("Unable to write into channel");
            }
        }
        
        private async Task SaveDataTaskWorker()
        {
            var cancellationToken = _cancellationTokenSource.Token;

            try
            {
                var reader = _savingChannel.Reader;

                // The inner loop drains everything already queued before waiting again. Cancelling
                // makes WaitToReadAsync throw, and the first catch swallows that, so items still
                // queued then are never written.
                while (await reader.WaitToReadAsync(cancellationToken))
                {
                    while (reader.TryRead(out T data))
                    {
                        SaveDataIntoSaver(data);
                    }
                }

                reader = null;
            }
            catch (OperationCanceledException oce) when (oce.CancellationToken.IsCancellationRequested)
            {

            }
            catch(Exception e)
            {
                // Any other exception from the saver ends the loop, and later items stay in the
                // channel unsaved.
                Trace.TraceWarning($"An exception occurred in {nameof(SaveDataTaskWorker)}: {e.Message}");            
            }
        }

        private void SaveDataIntoSaver(T data)
        {
            if(data != null)
            {
                _dataSaver?.SaveData(data);
            }            
        }


        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            // Waits at most 10 seconds for the worker to stop.
            _saveDataTask?.Wait(10000);
        }
        #endregion
    }
}
