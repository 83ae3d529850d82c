/*
 * Runs SAFT image reconstruction for a sector scan on a BackgroundWorker, either for the current
 * frame from DataContainer or for every group held in MapContainer. The constructor copies
 * settings from a ParameterSet into one shared SaftConfig and subscribes to parameter events that
 * keep it updated. InitializeSaft must then build and initialize the linear and matrix handlers
 * before any processing call. Each processing call cancels and waits for any running job. A DoWork
 * method then loads raw data into a SaftConfig buffer, points m_psRawData at it, runs a handler,
 * and writes the screen array and computed values back to the container. Completion is reported
 * through events raised from the worker.
 */
using MiraNeoParameters;
using MiraNeoProcessing;
using ProcessingInterfaces;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace MiraNeoSectorProcessing
{
    /// <summary>
    /// Owns the SAFT handlers, the background worker and the SaftConfig they share. The DoWork
    /// methods and the parameter handlers both write to that config, and both SAFT handlers are
    /// constructed with it.
    /// </summary>
    public class SectorProcessing : IDisposable
    {
        // Private data objects
        protected SaftConfig _saftConfig;
        /// <summary>
        /// Built from _saftConfig by InitializeSaft. It runs SAFT in linear mode and also runs the
        /// speed step in every mode, matrix included.
        /// </summary>
        protected SaftHandler _linearSaft;
        /// <summary>
        /// Runs SAFT only in matrix mode and is created together with _linearSaft.
        /// </summary>
        protected SaftHandler _matrixSaft;
        /// <summary>
        /// Its sub-objects supply the settings, and RegisterEvents subscribes to their events; its
        /// TimeContainer receives benchmark times.
        /// </summary>
        protected ParameterSet _config;
        /// <summary>
        /// Worker of the job now running, or null. Each DoWork finally block sets it to null, and
        /// CheckCancel reads its CancellationPending.
        /// </summary>
        protected BackgroundWorker _saftWorker;

        #region Events
        /// <summary>
        /// Raised after most parameter changes have been copied into _saftConfig.
        /// </summary>
        public event Action RefreshRequestEvent;
        /// <summary>
        /// Raised on the worker thread at the end of a single-frame linear job, unless CheckCancel
        /// reports a pending cancellation at that point.
        /// </summary>
        public event Action LinearSaftComputedEvent;
        /// <summary>
        /// Matrix counterpart of LinearSaftComputedEvent, raised by the single-frame matrix jobs.
        /// </summary>
        public event Action MatrixSaftComputedEvent;
        /// <summary>
        /// Raised by the four jobs that process every MapContainer group, once after the loop, also
        /// when the map has no groups.
        /// </summary>
        public event Action AllSaftComputedEvent;
        /// <summary>
        /// Invoked with true before InitializeSaft rebuilds the handlers, and with false in its
        /// finally block, also when initialization throws.
        /// </summary>
        public event Action<bool> ShowBusy;
        #endregion

        #region Properties
        /// <summary>
        /// Supplies the current frame's speed and raw data and receives its result. The
        /// DoProcessingCurrent jobs use it, so it has to be set before they run.
        /// </summary>
        public ISectorDataContainer DataContainer { get; set; }
        /// <summary>
        /// Indexed store of groups for DoProcessingAll: GetCount gives the number of groups, and
        /// data is read and written per index.
        /// </summary>
        public IMapDataContaner MapContainer { get; set; }
        #endregion

        #region Variables
        /// <summary>
        /// Chooses shader handlers when true and CPU handlers when false; the choice takes effect
        /// at the next InitializeSaft.
        /// </summary>
        protected bool bShader = true;
        /// <summary>
        /// Signalled by each DoWork finally block so a caller blocked in DisposeSaft or
        /// StartProcessingInBackThread can continue. Being auto-reset, it returns to unsignalled
        /// after releasing one waiter.
        /// </summary>
        private AutoResetEvent _saftWaitHandler = new AutoResetEvent(false);
        #endregion

        #region Constructior, Destructor and public API

        /// <summary>
        /// Builds the SaftConfig first, because SetParametersFromConfig does nothing while
        /// _saftConfig is null. The output area is fixed at 928 by 416 pixels; only its millimetre
        /// size and offset follow the parameters. No handlers are created here, so InitializeSaft
        /// has to complete before any processing call.
        /// </summary>
        public SectorProcessing(ParameterSet config)
        {
            _config = config;

            // Setup saft configuration
            _saftConfig = new SaftConfig()
            {
                m_SaftArea_px_Width = 928,
                m_SaftArea_px_Height = 416
            };

            // Setup SAFT handler from current configuration
            SetParametersFromConfig(config);

            // Register parameter changed event
            RegisterEvents();
        }

        /// <summary>
        /// Disposes the old handlers, waiting for any running job, then creates a new pair and
        /// awaits their initialization for the connection layout. ShowBusy brackets the whole
        /// sequence, and an exception from initialization propagates after ShowBusy(false) has been
        /// raised.
        /// </summary>
        public async Task InitializeSaft()
        {
            try
            {
                // Show busy indicator
                ShowBusy?.Invoke(true);

                // Shader & CPU processing
                DisposeSaft();

                // bShader picks the shader or the CPU implementation, and both handlers of the
                // pair always get the same kind.
                if (bShader)
                {
                    // Shader processing
                    _linearSaft = new LinearSaftHandlerShader(_saftConfig);
                    _matrixSaft = new MatrixSaftHandlerShader(_saftConfig);
                }
                else
                {
                    _linearSaft = new LinearSaftHandlerCpu(_saftConfig);
                    _matrixSaft = new MatrixSaftHandlerCpu(_saftConfig);
                }

                // Initialize SAFT
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    // Linear runs before matrix for each layout. The two layout checks are
                    // independent: with neither flag set the handlers stay uninitialized, and with
                    // both set both initializations run.
                    await _linearSaft.Initialize_8x4();
                    await _matrixSaft.Initialize_8x4();
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    await _linearSaft.Initialize_16x4();
                    await _matrixSaft.Initialize_16x4();
                }
            }
            finally
            {
                // Hide busy indicator
                ShowBusy?.Invoke(false);
            }
        }

        /// <summary>
        /// Used by Dispose and InitializeSaft. It waits for any running job to signal completion
        /// before the handlers are disposed.
        /// </summary>
        protected void DisposeSaft()
        {
            // Stop any running SAFT processing
            // Stop background worker
            // Reset clears any earlier completion signal, so WaitOne waits for the job that is
            // running now. WaitOne has no timeout, and this call blocks until the DoWork
            // handler reaches its finally block.
            _saftWaitHandler.Reset();
            var worker = _saftWorker;
            if (worker != null)
            {
                worker.CancelAsync();
                _saftWaitHandler.WaitOne();
            }

            // Dispose ArrayyData objects
            _linearSaft?.Dispose();
            _matrixSaft?.Dispose();
        }

        /// <summary>
        /// Rebuilds the handlers when the connection layout changes. The returned task is not
        /// awaited, so this returns at the first await inside InitializeSaft. Exceptions from
        /// initialization are captured in that task rather than thrown here.
        /// </summary>
        private void ConnectionConfiguration_ConfigurationTypeChangedEvent()
        {
            InitializeSaft();
        }

        /// <summary>
        /// Same as DisposeSaft: cancels and waits for any running job, then disposes both handlers.
        /// </summary>
        public void Dispose()
        {
            DisposeSaft();
        }

        /// <summary>
        /// Overflow, Velocity and Delay are read straight from _saftConfig. The jobs pass these
        /// same values to SetComputedValues after each run.
        /// </summary>
        public bool Overflow { get { return _saftConfig.Overflow; } }

        public int Velocity { get { return _saftConfig.Velocity; } }

        public int Delay { get { return _saftConfig.Delay; } }
        #endregion

        #region Saft Specialized Handlers
        /// <summary>
        /// Starts a single-frame job for the given mode and layout. The crack flag is written
        /// before the job starts, and in the matrix jobs it turns off the speed step. An
        /// unsupported layout throws on the calling thread before any worker is created; an unknown
        /// mode starts no job.
        /// </summary>
        public void DoProcessingCurrent(ArrayModeEnum mode, ConfigurationTypeEnum type, bool isCrack)
        {
            // Setup crack/leakage mode
            _saftConfig.m_bCrackDetection = isCrack;

            switch (mode)
            {
                case ArrayModeEnum.LINEAR: // Linear mode
                    if (type == ConfigurationTypeEnum.TYPE_8x4)
                        DoLinearProcessing8x4();
                    else if (type == ConfigurationTypeEnum.TYPE_16x4)
                        DoLinearProcessing16x4();
                    else
                        throw new Exception("Invalid configuration type");
                    break;

                case ArrayModeEnum.MATRIX: // Matrix mode
                    if (type == ConfigurationTypeEnum.TYPE_8x4)
                        DoMatrixProcessing8x4();
                    else if (type == ConfigurationTypeEnum.TYPE_16x4)
                        DoMatrixProcessing16x4();
                    else
                        throw new Exception("Invalid configuration type");
                    break;

                default: // Unknown mode
                    break;
            }
        }
        #endregion

        #region Media processing
        /// <summary>
        /// Raised from RunWorkerCompleted, which BackgroundWorker raises after DoWork ends, also
        /// after a cancellation or exception. It runs on the synchronization context captured at
        /// RunWorkerAsync, if there is one.
        /// </summary>
        public event Action OnProcessingFinished;

        /// <summary>
        /// Runs one job at a time: the caller blocks until any previous job has finished, then a
        /// new worker with the given DoWork handler starts. The DoWork handler itself must detach,
        /// clear _saftWorker and set the wait handle in its finally block.
        /// </summary>
        protected void StartProcessingInBackThread(DoWorkEventHandler processingHandler)
        {
            // Stop background worker
            // These are the same cancel-and-wait steps as in DisposeSaft. They block the
            // caller until the previous job has set the wait handle.
            _saftWaitHandler.Reset();
            var worker = _saftWorker;
            if (worker != null)
            {
                worker.CancelAsync();
                _saftWaitHandler.WaitOne();
            }

            // Create new background worker
            _saftWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            _saftWorker.DoWork += processingHandler;
            // A new BackgroundWorker is created for each job. The completion handler is detached
            // again in _saftWorker_RunWorkerCompleted, from the worker that raised the event.
            _saftWorker.RunWorkerCompleted += _saftWorker_RunWorkerCompleted;
            // RunWorkerAsync returns at once and DoWork runs on a thread-pool thread, so the
            // DoWork handler's events are raised off the calling thread.
            _saftWorker.RunWorkerAsync();
        }

        private void _saftWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnProcessingFinished?.Invoke();
            // The handler is detached from the worker that raised the event, which may no longer
            // be the one held in _saftWorker.
            if (sender is BackgroundWorker worker)
            {
                worker.RunWorkerCompleted -= _saftWorker_RunWorkerCompleted;
            }
        }

        /// <summary>
        /// Reads the shared field, so it reports the running worker's cancel flag. It returns false
        /// when no worker is held, for example once a DoWork finally block has set the field to
        /// null.
        /// </summary>
        protected bool CheckCancel()
        {
            return _saftWorker != null && _saftWorker.CancellationPending == true;
        }
        #endregion

        #region Single Line data processing
        /// <summary>
        /// Blocks until any earlier job ends, then returns while Linear8x4_DoWork runs in the
        /// background.
        /// </summary>
        protected void DoLinearProcessing8x4()
        {
            StartProcessingInBackThread(Linear8x4_DoWork);
        }

        /// <summary>
        /// Single-frame linear SAFT for the 8x4 layout. When measured speed is enabled, speed
        /// samples go into the 8x4 linear buffer and CalculateSpeed runs on them. The raw samples
        /// then overwrite the same buffer, so the speed step has to come before GetRawData.
        /// m_psRawData points at the buffer only while a handler call needs it and is reset to null
        /// afterwards.
        /// </summary>
        protected void Linear8x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Get raw data
                if (CheckCancel()) return;
                // In linear mode the speed step does not depend on the crack flag.
                if (_saftConfig.m_bUseMeasuredSpeed)
                {
                    DataContainer.GetSpeedData(_saftConfig.m_psLinearRawData_8x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_8x4;
                    _linearSaft.CalculateSpeed();
                    _saftConfig.m_psRawData = null;
                }

                if (CheckCancel()) return;
                // Cancellation is only checked between steps; a CalculateSpeed or CalculateSaft
                // call that is running is not interrupted here.
                DataContainer.GetRawData(_saftConfig.m_psLinearRawData_8x4);
                _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_8x4;

                // Processing
                if (_config.Benchmark.State)
                {
                    // Benchmark mode uses the timed variant and copies its per-stage times into
                    // _config.TimeContainer.
                    _linearSaft.CalculateSaft_Time(out var times);
                    SetTimes(times);
                }
                else
                {
                    _linearSaft.CalculateSaft();
                }

                // Store computed data
                _saftConfig.m_psRawData = null;
                // The linear screen array holds the CalculateSaft result and is handed over
                // together with the overflow, velocity and delay values from _saftConfig.
                DataContainer.SetRecData(_saftConfig.m_piLinearScreenArray);
                DataContainer.SetComputedValues(_saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);
            }
            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= Linear8x4_DoWork;
                // An early return from the try block still reaches these lines. Clearing the field
                // before Set means a waiter released by the handle finds no running worker.
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    // Raised on the worker thread after the wait handle is set and the field
                    // cleared, so a subscriber can start a new job without blocking on this one.
                    LinearSaftComputedEvent?.Invoke();
                }
            }
        }

        protected void DoLinearProcessing16x4()
        {
            // Launch background task
            StartProcessingInBackThread(Linear16x4_DoWork);
        }

        /// <summary>
        /// Same steps as Linear8x4_DoWork, with the 16x4 linear buffer for both speed and raw data.
        /// </summary>
        protected void Linear16x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Get raw data
                if (CheckCancel()) return;
                if (_saftConfig.m_bUseMeasuredSpeed)
                {
                    DataContainer.GetSpeedData(_saftConfig.m_psLinearRawData_16x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_16x4;
                    _linearSaft.CalculateSpeed();
                    _saftConfig.m_psRawData = null;
                }

                if (CheckCancel()) return;
                DataContainer.GetRawData(_saftConfig.m_psLinearRawData_16x4);
                _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_16x4;

                // Processing
                if (_config.Benchmark.State)
                {
                    _linearSaft.CalculateSaft_Time(out var times);
                    SetTimes(times);
                }
                else
                {
                    _linearSaft.CalculateSaft();
                }

                // Store computed data
                _saftConfig.m_psRawData = null;
                DataContainer.SetRecData(_saftConfig.m_piLinearScreenArray);
                DataContainer.SetComputedValues(_saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);
            }
            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= Linear16x4_DoWork;
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    LinearSaftComputedEvent?.Invoke();
                }
            }
        }

        #endregion

        #region Matrix data processing
        protected void DoMatrixProcessing8x4()
        {
            // Launch background task
            StartProcessingInBackThread(Matrix8x4_DoWork);
        }

        /// <summary>
        /// Single-frame matrix SAFT for the 8x4 layout. The speed step still reads into the linear
        /// buffer and uses the linear handler. It runs only when measured speed is enabled and
        /// crack detection is off.
        /// </summary>
        protected void Matrix8x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Read computed speed from the TGC linear SAFT
                if (CheckCancel()) return;
                if (_saftConfig.m_bUseMeasuredSpeed && (_saftConfig.m_bCrackDetection == false))
                {
                    DataContainer.GetSpeedData(_saftConfig.m_psLinearRawData_8x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_8x4;
                    _linearSaft.CalculateSpeed();
                    _saftConfig.m_psRawData = null;
                }

                // Get raw data
                if (CheckCancel()) return;
                // Matrix raw data has its own buffer, so here the raw samples do not overwrite the
                // speed samples.
                DataContainer.GetRawData(_saftConfig.m_psMatrixRawData_8x4);
                _saftConfig.m_psRawData = _saftConfig.m_psMatrixRawData_8x4;

                // Processing
                if (_config.Benchmark.State)
                {
                    _matrixSaft.CalculateSaft_Time(out var times);
                    SetTimes(times);
                }
                else
                {
                    _matrixSaft.CalculateSaft();
                }

                // Store computed data
                _saftConfig.m_psRawData = null;
                // The result comes from the matrix screen array, not the linear one.
                DataContainer.SetRecData(_saftConfig.m_piMatrixScreenArray);
                DataContainer.SetComputedValues(_saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);
            }
            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= Matrix8x4_DoWork;
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    // Raised on the worker thread once the wait handle has been set.
                    MatrixSaftComputedEvent?.Invoke();
                }
            }
        }

        protected void DoMatrixProcessing16x4()
        {
            StartProcessingInBackThread(Matrix16x4_DoWork);
        }

        /// <summary>
        /// Same steps as Matrix8x4_DoWork, with the 16x4 linear buffer for speed and the 16x4
        /// matrix buffer for raw data.
        /// </summary>
        protected void Matrix16x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Read computed speed from the TGC linear SAFT
                if (CheckCancel()) return;
                if (_saftConfig.m_bUseMeasuredSpeed && (_saftConfig.m_bCrackDetection == false))
                {
                    DataContainer.GetSpeedData(_saftConfig.m_psLinearRawData_16x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_16x4;
                    _linearSaft.CalculateSpeed();
                    _saftConfig.m_psRawData = null;
                }

                // Get raw data
                if (CheckCancel()) return;
                DataContainer.GetRawData(_saftConfig.m_psMatrixRawData_16x4);
                _saftConfig.m_psRawData = _saftConfig.m_psMatrixRawData_16x4;

                // Processing
                if (_config.Benchmark.State)
                {
                    _matrixSaft.CalculateSaft_Time(out var times);
                    SetTimes(times);
                }
                else
                {
                    _matrixSaft.CalculateSaft();
                }

                // Store computed data
                _saftConfig.m_psRawData = null;
                DataContainer.SetRecData(_saftConfig.m_piMatrixScreenArray);
                DataContainer.SetComputedValues(_saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);
            }
            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= Matrix16x4_DoWork;
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    MatrixSaftComputedEvent?.Invoke();
                }
            }
        }
        #endregion

        #region Benchmarking utils
        /// <summary>
        /// Copies five stage times from a benchmark run into TimeContainer in the order prepare,
        /// norm, SWF, Gauss, SAFT. The array needs at least five entries, and null leaves the
        /// previous times in place.
        /// </summary>
        protected void SetTimes(float[] times)
        {
            if (times != null)
            {
                _config.TimeContainer.ProcessingPrepare = times[0];
                _config.TimeContainer.ProcessingNorm = times[1];
                _config.TimeContainer.ProcessingSWF = times[2];
                _config.TimeContainer.ProcessingGauss = times[3];
                _config.TimeContainer.ProcessingSaft = times[4];
            }
        }
        #endregion

        #region Complete sector scan media processing
        /// <summary>
        /// Processes every map group, taking mode and layout from _config rather than from
        /// arguments. Crack detection is set to off first, so the matrix jobs include the speed
        /// step whenever measured speed is enabled. Layout errors throw before a job starts, and an
        /// unknown mode starts nothing.
        /// </summary>
        public void DoProcessingAll()
        {
            _saftConfig.m_bCrackDetection = false;
            switch (_config.ArrayMode.Mode)
            {
                case ArrayModeEnum.LINEAR:  // Linear mode
                    if (_config.ConnectionConfiguration.ConfigurationType == ConfigurationTypeEnum.TYPE_8x4)
                        DoAllLinearProcessing8x4();
                    else if (_config.ConnectionConfiguration.ConfigurationType == ConfigurationTypeEnum.TYPE_16x4)
                        DoAllLinearProcessing16x4();
                    else
                        throw new Exception("Invalid configuration type");
                    break;

                case ArrayModeEnum.MATRIX: // Matrix mode
                    if (_config.ConnectionConfiguration.ConfigurationType == ConfigurationTypeEnum.TYPE_8x4)
                        DoAllMatrixProcessing8x4();
                    else if (_config.ConnectionConfiguration.ConfigurationType == ConfigurationTypeEnum.TYPE_16x4)
                        DoAllMatrixProcessing16x4();
                    else
                        throw new Exception("Invalid configuration type");
                    break;

                default: // Unknown mode
                    break;
            }
        }

        protected void DoAllLinearProcessing8x4()
        {
            // Launch background task
            StartProcessingInBackThread(AllLinear8x4_DoWork);
        }

        /// <summary>
        /// Runs linear 8x4 SAFT for each MapContainer group in index order, reusing the same
        /// buffers for every group, with no benchmark timing. A cancellation found between groups
        /// returns early. Groups before that point have already been written to MapContainer, and
        /// the finally block still signals completion.
        /// </summary>
        protected void AllLinear8x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Check if cancellation is requested
                if (CheckCancel()) return;

                // Process each group
                int count = MapContainer.GetCount();
                // Count is read once. With a count of zero the loop is skipped and
                // AllSaftComputedEvent is still raised. Example: a count of 3 processes indices 0,
                // 1 and 2, checking for cancellation after the speed step and after storing each
                // group.
                for (int idx = 0; idx < count; idx++)
                {
                    // Read computed speed from the TGC linear SAFT
                    if (_saftConfig.m_bUseMeasuredSpeed)
                    {
                        // The speed samples go into the same buffer that GetRawData fills below,
                        // so the speed step must stay before the raw step.
                        MapContainer.GetSpeedData(idx, _saftConfig.m_psLinearRawData_8x4);
                        _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_8x4;
                        _linearSaft.CalculateSpeed();
                        _saftConfig.m_psRawData = null;
                    }

                    // Check if cancellation is requested
                    if (CheckCancel()) return;

                    // Get raw data for current group
                    MapContainer.GetRawData(idx, _saftConfig.m_psLinearRawData_8x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_8x4;

                    // Compute SAFT for current group
                    _linearSaft.CalculateSaft();
                    _saftConfig.m_psRawData = null;

                    // Store SAFT result to map
                    MapContainer.SetRecData(idx, _saftConfig.m_piLinearScreenArray);

                    // Store computed values
                    MapContainer.SetComputedValues(idx, _saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);

                    // Check if cancellation is requested
                    if (CheckCancel()) return;
                }
            }

            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= AllLinear8x4_DoWork;
                // As in the single-frame jobs, the field is cleared before the handle is set.
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    AllSaftComputedEvent?.Invoke();
                }
            }
        }

        private void DoAllLinearProcessing16x4()
        {
            // Launch background task
            StartProcessingInBackThread(AllLinear16x4_DoWork);
        }

        /// <summary>
        /// Same loop as AllLinear8x4_DoWork, with the 16x4 linear buffer.
        /// </summary>
        protected void AllLinear16x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Check if cancellation is requested
                if (CheckCancel()) return;

                // Process each group
                int count = MapContainer.GetCount();
                for (int idx = 0; idx < count; idx++)
                {
                    // Read computed speed from the TGC linear SAFT
                    if (_saftConfig.m_bUseMeasuredSpeed)
                    {
                        MapContainer.GetSpeedData(idx, _saftConfig.m_psLinearRawData_16x4);
                        _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_16x4;
                        _linearSaft.CalculateSpeed();
                        _saftConfig.m_psRawData = null;
                    }

                    // Check if cancellation is requested
                    if (CheckCancel()) return;

                    // Get raw data for current group
                    MapContainer.GetRawData(idx, _saftConfig.m_psLinearRawData_16x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_16x4;

                    // Compute SAFT for current group
                    _linearSaft.CalculateSaft();
                    _saftConfig.m_psRawData = null;

                    // Store SAFT result to map
                    MapContainer.SetRecData(idx, _saftConfig.m_piLinearScreenArray);

                    // Store computed values
                    MapContainer.SetComputedValues(idx, _saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);

                    // Check if cancellation is requested
                    if (CheckCancel()) return;
                }
            }

            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= AllLinear16x4_DoWork;
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    AllSaftComputedEvent?.Invoke();
                }
            }
        }

        private void DoAllMatrixProcessing8x4()
        {
            // Launch background task
            StartProcessingInBackThread(AllMatrix8x4_DoWork);
        }

        /// <summary>
        /// Per-group matrix 8x4 SAFT. Speed uses the linear 8x4 buffer and the linear handler and
        /// is skipped when crack detection is on. Raw data uses the matrix buffer and the matrix
        /// handler, and the result comes from the matrix screen array.
        /// </summary>
        protected void AllMatrix8x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Check if cancellation is requested
                if (CheckCancel()) return;

                // Process each group
                int count = MapContainer.GetCount();
                for (int idx = 0; idx < count; idx++)
                {
                    // Read computed speed from the TGC linear SAFT
                    if (_saftConfig.m_bUseMeasuredSpeed && (_saftConfig.m_bCrackDetection == false))
                    {
                        MapContainer.GetSpeedData(idx, _saftConfig.m_psLinearRawData_8x4);
                        _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_8x4;
                        _linearSaft.CalculateSpeed();
                        _saftConfig.m_psRawData = null;
                    }

                    // Check if cancellation is requested
                    if (CheckCancel()) return;

                    // Get raw data for current group
                    MapContainer.GetRawData(idx, _saftConfig.m_psMatrixRawData_8x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psMatrixRawData_8x4;

                    // Compute SAFT for current group
                    _matrixSaft.CalculateSaft();
                    _saftConfig.m_psRawData = null;

                    // Store SAFT result to map
                    MapContainer.SetRecData(idx, _saftConfig.m_piMatrixScreenArray);

                    // Store computed values
                    MapContainer.SetComputedValues(idx, _saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);

                    // Check if cancellation is requested
                    if (CheckCancel()) return;
                }
            }

            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= AllMatrix8x4_DoWork;
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    AllSaftComputedEvent?.Invoke();
                }
            }
        }

        private void DoAllMatrixProcessing16x4()
        {
            // Launch background task
            StartProcessingInBackThread(AllMatrix16x4_DoWork);
        }

        /// <summary>
        /// Same loop as AllMatrix8x4_DoWork, with the 16x4 linear and matrix buffers.
        /// </summary>
        protected void AllMatrix16x4_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Check if cancellation is requested
                if (CheckCancel()) return;

                // Process each group
                int count = MapContainer.GetCount();
                for (int idx = 0; idx < count; idx++)
                {
                    // Read computed speed from the TGC linear SAFT
                    if (_saftConfig.m_bUseMeasuredSpeed && (_saftConfig.m_bCrackDetection == false))
                    {
                        MapContainer.GetSpeedData(idx, _saftConfig.m_psLinearRawData_16x4);
                        _saftConfig.m_psRawData = _saftConfig.m_psLinearRawData_16x4;
                        _linearSaft.CalculateSpeed();
                        _saftConfig.m_psRawData = null;
                    }

                    // Check if cancellation is requested
                    if (CheckCancel()) return;

                    // Get raw data for current group
                    MapContainer.GetRawData(idx, _saftConfig.m_psMatrixRawData_16x4);
                    _saftConfig.m_psRawData = _saftConfig.m_psMatrixRawData_16x4;

                    // Compute SAFT for current group
                    _matrixSaft.CalculateSaft();
                    _saftConfig.m_psRawData = null;

                    // Store SAFT result to map
                    MapContainer.SetRecData(idx, _saftConfig.m_piMatrixScreenArray);

                    // Store computed values
                    MapContainer.SetComputedValues(idx, _saftConfig.Overflow, _saftConfig.Velocity, _saftConfig.Delay);

                    // Check if cancellation is requested
                    if (CheckCancel()) return;
                }
            }

            finally
            {
                // Stop background worker
                _saftWorker.DoWork -= AllMatrix16x4_DoWork;
                _saftWorker = null;
                _saftWaitHandler.Set();

                // Raise events
                if (CheckCancel() == false)
                {
                    AllSaftComputedEvent?.Invoke();
                }
            }
        }

        #endregion

        #region SAFT parameters handling
        // ------------------------------------------------------------------------
        // SAFT parameters handling
        // ------------------------------------------------------------------------
        protected void RegisterEvents()
        {
            // Subscribes one handler per parameter so _saftConfig follows later edits.
            // UnregisterEvents must list the same pairs for the removals to match.
            _config.SoftwareTGC.ParameterChangedEvent += SoftwareTGC_ParameterChangedEvent;
            _config.SoftwareTGCDelay.ParameterChangedEvent += SoftwareTGCDelay_ParameterChangedEvent;
            _config.SWfiltering.ParameterChangedEvent += SWfiltering_ParameterChangedEvent;
            _config.UseComputedVelocity.ParameterChangedEvent += UseComputedVelocity_ParameterChangedEvent;
            _config.ImageQuality.ParameterChangedEvent += ImageQuality_ParameterChangedEvent;
            _config.ImageSmoothing.ParameterChangedEvent += ImageSmoothing_ParameterChangedEvent;
            _config.OperatingFrequency.ParameterChangedEvent += OperatingFrequency_ParameterChangedEvent;
            _config.FilterBandwidth.ParameterChangedEvent += FilterBandwidth_ParameterChangedEvent;
            _config.MaterialVelocity.ParameterChangedEvent += MaterialVelocity_ParameterChangedEvent;
            _config.DPYDelay.ParameterChangedEvent += DPYDelay_ParameterChangedEvent;
            // Both VectorLength handlers are attached to the same event, so one change updates
            // signal length and ADC frequency together; neither requests a refresh.
            _config.VectorLength.ParameterChangedEvent += SignalLength_ParameterChangedEvent;
            _config.VectorLength.ParameterChangedEvent += ADCFrequency_ParameterChangedEvent;
            _config.SectorZoom.ParameterChangedEvent += SectorZoom_ParameterChangedEvent;
            _config.SectorPan.ParameterChangedEvent += SectorPan_ParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent += MatrixStep_ParameterChangedEvent;
            // A layout change runs InitializeSaft instead of only copying a value.
            _config.ConnectionConfiguration.ConfigurationTypeChangedEvent += ConnectionConfiguration_ConfigurationTypeChangedEvent;
            _config.ArrayMode.ParameterChangedEvent += ArrayMode_ParameterChangedEvent;
        }

        /// <summary>
        /// Removes the same subscriptions made by RegisterEvents, in the same order.
        /// </summary>
        protected void UnregisterEvents()
        {
            _config.SoftwareTGC.ParameterChangedEvent -= SoftwareTGC_ParameterChangedEvent;
            _config.SoftwareTGCDelay.ParameterChangedEvent -= SoftwareTGCDelay_ParameterChangedEvent;
            _config.SWfiltering.ParameterChangedEvent -= SWfiltering_ParameterChangedEvent;
            _config.UseComputedVelocity.ParameterChangedEvent -= UseComputedVelocity_ParameterChangedEvent;
            _config.ImageQuality.ParameterChangedEvent -= ImageQuality_ParameterChangedEvent;
            _config.ImageSmoothing.ParameterChangedEvent -= ImageSmoothing_ParameterChangedEvent;
            _config.OperatingFrequency.ParameterChangedEvent -= OperatingFrequency_ParameterChangedEvent;
            _config.FilterBandwidth.ParameterChangedEvent -= FilterBandwidth_ParameterChangedEvent;
            _config.MaterialVelocity.ParameterChangedEvent -= MaterialVelocity_ParameterChangedEvent;
            _config.DPYDelay.ParameterChangedEvent -= DPYDelay_ParameterChangedEvent;
            _config.VectorLength.ParameterChangedEvent -= SignalLength_ParameterChangedEvent;
            _config.VectorLength.ParameterChangedEvent -= ADCFrequency_ParameterChangedEvent;
            _config.SectorZoom.ParameterChangedEvent -= SectorZoom_ParameterChangedEvent;
            _config.SectorPan.ParameterChangedEvent -= SectorPan_ParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent -= MatrixStep_ParameterChangedEvent;
            _config.ConnectionConfiguration.ConfigurationTypeChangedEvent -= ConnectionConfiguration_ConfigurationTypeChangedEvent;
            _config.ArrayMode.ParameterChangedEvent -= ArrayMode_ParameterChangedEvent;
        }

        /// <summary>
        /// Copies all SAFT settings from the given set into _saftConfig at once, and most handlers
        /// below repeat one of these assignments. Does nothing when either the set or _saftConfig
        /// is null.
        /// </summary>
        public void SetParametersFromConfig(ParameterSet config)
        {
            if (config == null || _saftConfig == null)
                return;

            _saftConfig.m_fTgc = config.SoftwareTGC.TGC;
            _saftConfig.m_fTgcDelay = config.SoftwareTGCDelay.Delay;
            _saftConfig.m_bSWCompensation = config.SWfiltering.State;
            _saftConfig.m_bUseMeasuredSpeed = config.UseComputedVelocity.State;
            _saftConfig.m_MatrixQuality = config.ImageQuality.QualityStep;
            _saftConfig.m_2DFilterSize = config.ImageSmoothing.FilterSize;
            // Both frequencies are multiplied by 1000 before being stored, here and in their
            // change handlers.
            _saftConfig.m_FilterFrequency = config.OperatingFrequency.Frequency * 1000;
            _saftConfig.m_FilterBandwidth = config.FilterBandwidth.Frequency * 1000;
            _saftConfig.m_Speed = config.MaterialVelocity.Velocity;
            _saftConfig.m_Delay = config.DPYDelay.Delay;
            // A configured length above MIRANEOConstants.VectorLength is stored as that constant;
            // a smaller one is stored unchanged.
            _saftConfig.m_SignalLength = Math.Min(config.VectorLength.VectorLength, MIRANEOConstants.VectorLength);
            _saftConfig.m_ADCFrequency_Hz = config.VectorLength.ADCFrequency_Hz;
            // The int casts drop the fractional part of the window sizes and offset; for example
            // 12.7 becomes 12 and -3.5 becomes -3.
            _saftConfig.m_SaftArea_mm_Width = (int)config.SectorZoom.WindowWidth_mm;
            _saftConfig.m_SaftArea_mm_Height = (int)config.SectorZoom.WindowHeight_mm;
            _saftConfig.m_SaftArea_mm_Left = (int)config.SectorPan.WindowLeft_mm;
            // Slice count is passed through a setter method rather than a field, both here and in
            // MatrixStep_ParameterChangedEvent.
            _saftConfig.SetMatrixSliceCount(config.MatrixStep.SliceCount);
        }

        /// <summary>
        /// Each handler reads the new value from _config and writes it into _saftConfig, and most
        /// then raise RefreshRequestEvent. They run on whichever thread raises the parameter event.
        /// </summary>
        private void SoftwareTGC_ParameterChangedEvent()
        {
            _saftConfig.m_fTgc = _config.SoftwareTGC.TGC;
            RaiseRefreshRequestEvent();
        }

        private void SoftwareTGCDelay_ParameterChangedEvent()
        {
            _saftConfig.m_fTgcDelay = _config.SoftwareTGCDelay.Delay;
            RaiseRefreshRequestEvent();
        }

        private void SWfiltering_ParameterChangedEvent()
        {
            _saftConfig.m_bSWCompensation = _config.SWfiltering.State;
            RaiseRefreshRequestEvent();
        }

        private void UseComputedVelocity_ParameterChangedEvent()
        {
            _saftConfig.m_bUseMeasuredSpeed = _config.UseComputedVelocity.State;
            RaiseRefreshRequestEvent();
        }

        private void ImageQuality_ParameterChangedEvent()
        {
            _saftConfig.m_MatrixQuality = _config.ImageQuality.QualityStep;
            RaiseRefreshRequestEvent();
        }

        private void ImageSmoothing_ParameterChangedEvent()
        {
            _saftConfig.m_2DFilterSize = _config.ImageSmoothing.FilterSize;
            RaiseRefreshRequestEvent();
        }

        /// <summary>
        /// Only the stored frequency changes here; no refresh is requested for this parameter.
        /// </summary>
        private void OperatingFrequency_ParameterChangedEvent()
        {
            _saftConfig.m_FilterFrequency = _config.OperatingFrequency.Frequency * 1000;
        }

        private void FilterBandwidth_ParameterChangedEvent()
        {
            _saftConfig.m_FilterBandwidth = _config.FilterBandwidth.Frequency * 1000;
            RaiseRefreshRequestEvent();
        }

        private void MaterialVelocity_ParameterChangedEvent()
        {
            _saftConfig.m_Speed = _config.MaterialVelocity.Velocity;
            RaiseRefreshRequestEvent();
        }

        private void DPYDelay_ParameterChangedEvent()
        {
            _saftConfig.m_Delay = _config.DPYDelay.Delay;
            RaiseRefreshRequestEvent();
        }

        /// <summary>
        /// Public, so code outside the class can raise the refresh request without changing a
        /// parameter.
        /// </summary>
        public void RaiseRefreshRequestEvent()
        {
            RefreshRequestEvent?.Invoke();
        }

        /// <summary>
        /// Same cap as in SetParametersFromConfig; no refresh is requested.
        /// </summary>
        private void SignalLength_ParameterChangedEvent()
        {
            _saftConfig.m_SignalLength = Math.Min(_config.VectorLength.VectorLength, MIRANEOConstants.VectorLength);
        }

        private void ADCFrequency_ParameterChangedEvent()
        {
            _saftConfig.m_ADCFrequency_Hz = _config.VectorLength.ADCFrequency_Hz;
        }

        /// <summary>
        /// Width and height are truncated to whole millimetres, as in SetParametersFromConfig.
        /// </summary>
        private void SectorZoom_ParameterChangedEvent()
        {
            _saftConfig.m_SaftArea_mm_Width = (int)_config.SectorZoom.WindowWidth_mm;
            _saftConfig.m_SaftArea_mm_Height = (int)_config.SectorZoom.WindowHeight_mm;
            RaiseRefreshRequestEvent();
        }

        private void SectorPan_ParameterChangedEvent()
        {
            _saftConfig.m_SaftArea_mm_Left = (int)_config.SectorPan.WindowLeft_mm;
            RaiseRefreshRequestEvent();
        }

        private void MatrixStep_ParameterChangedEvent()
        {
            _saftConfig.SetMatrixSliceCount(_config.MatrixStep.SliceCount);
            RaiseRefreshRequestEvent();
        }

        /// <summary>
        /// Mode is not copied into _saftConfig, because DoProcessingAll reads it from _config when
        /// called, so only a refresh is requested.
        /// </summary>
        private void ArrayMode_ParameterChangedEvent()
        {
            RaiseRefreshRequestEvent();
        }
        #endregion
    }
}
