/*
 * Runs a linear-array image reconstruction on the GPU as a fixed chain of compute stages that
 * share storage buffers. Data flows from _inputBuffer through _scalarBuffer (preparation,
 * normalization, wave, filtration), into _complexBuffer (filtration, TGC), and SAFT then writes
 * the _outputBuffer image, which the smoothing and screen stages process. Initialize must run
 * before LoadData and Do, because it creates the buffers and the stages that depend only on the
 * constants. Do calls Configure, which builds the image-size stages on first use or when the size
 * changes. All GPU work goes through _worker.Execute, and _isReconstructed decides whether
 * ReadData returns anything.
 */
using System.Diagnostics;
using MiraNeoLinearShaderLibrary.LinearStages;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary
{
    public class LinearProcessingHandler: ProcessingHandlerBase
    {
        private MiraNeoLinearConstants _constants;

        protected ILinearContainer _config;

        /// <summary>
        /// Set to true only when Do or Do_Time finishes. Initialize, Configure, LoadData and
        /// Dispose reset it, so ReadData returns null until a new run completes.
        /// </summary>
        protected bool _isReconstructed;

        protected PreparationStage _prepareStage;
        protected NormalizationStage _normStage;
        protected WaveElimitationStage _waveStage;
        protected FiltrationStage _filterStage;
        protected TgcStage _tgcStage;
        protected SaftStage _saftStage;

        protected SmoothingStage _smoothStage;
        protected ScreenStage _screenStage;

        protected StorageBufferObject _inputBuffer;
        /// <summary>
        /// Int buffer of INPUT_DATA_SIZE + 1 entries. Element 0 is read after preparation as the
        /// overflow count, and the whole buffer is also handed to the SAFT stage.
        /// </summary>
        protected StorageBufferObject _ovfInputBuffer;
        protected StorageBufferObject _outputBuffer;
        protected StorageBufferObject _scalarBuffer;
        /// <summary>
        /// Holds INPUT_DATA_SIZE * 2 floats, which is room for one re/im pair per input sample.
        /// </summary>
        protected StorageBufferObject _complexBuffer;

        /// <summary>
        /// The image size that the output buffer and the SAFT, smoothing and screen stages were
        /// last built for. A value of 0 makes Configure rebuild them for any nonzero image size.
        /// </summary>
        protected int _outputWidth;
        protected int _outputHeight;

        /// <summary>
        /// Zero arrays allocated once in the constructor. _emptyOvfData matches the length of the
        /// overflow buffer, and _emptyInputData replaces a null dataset in LoadData.
        /// </summary>
        protected int[] _emptyOvfData;
        protected float[] _emptyInputData;

        public LinearProcessingHandler(MiraNeoLinearConstants constants, ILinearContainer config)
        {
            _constants = constants;
            _config = config;

            _isReconstructed = false;
            _outputWidth = 0;
            _outputHeight = 0;

            // The keys are created here so that Do_Time can assign through the indexer. GAUS
            // receives the filtration time and BLUR the smoothing time.
            TimeLog.Add("PREP", 0);
            TimeLog.Add("NORM", 0);
            TimeLog.Add("WAVE", 0);
            TimeLog.Add("GAUS", 0);
            TimeLog.Add("SAFT", 0);
            TimeLog.Add("BLUR", 0);

            // With the 8-sensor preset, INPUT_DATA_SIZE is 28 * 4096 = 114688, so these arrays
            // hold 114689 ints and 114688 floats.
            _emptyOvfData = new int[_constants.INPUT_DATA_SIZE + 1];
            _emptyInputData = new float[_constants.INPUT_DATA_SIZE];
        }

        /// <summary>
        /// Initialize the constants and buffers.
        /// </summary>
        public void Initialize()
        {
            _worker.Execute(() =>
            {
                // Each buffer is disposed before it is replaced, so calling Initialize again frees
                // the GPU buffers it created before.
                _inputBuffer?.Dispose();
                _inputBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);
                _ovfInputBuffer?.Dispose();
                _ovfInputBuffer = StorageBufferObject.CreateInt(1 + _constants.INPUT_DATA_SIZE);
                _scalarBuffer?.Dispose();
                _scalarBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);
                _complexBuffer?.Dispose();
                _complexBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE * 2);
                // The output buffer is only disposed here, not recreated. Because _outputWidth and
                // _outputHeight are reset to 0 below, the next Configure sees a size mismatch and
                // rebuilds the buffer together with the SAFT, smoothing and screen stages.
                _outputBuffer?.Dispose();

                // Releases all eight stages, including the image-size ones, before the five
                // constants-only stages are rebuilt.
                DisposeStages();
                _prepareStage = new PreparationStage(_constants);
                _prepareStage.Init();
                _normStage = new NormalizationStage(_constants);
                _normStage.Init();
                _waveStage = new WaveElimitationStage(_constants);
                _waveStage.Init();
                _filterStage = new FiltrationStage(_constants);
                _filterStage.Init();
                _tgcStage = new TgcStage(_constants);
                _tgcStage.Init();
            });

            _isReconstructed = false;
            _outputWidth = 0;
            _outputHeight = 0;
        }

        /// <summary>
        /// Prepares the algorithm for new task
        /// </summary>
        protected void Configure()
        {
            _worker.Execute(() =>
            {
                // Rebuilds only when the image size changes. The output buffer holds ImageWidth *
                // ImageHeight floats (for example 512 * 256 = 131072), and the SAFT, smoothing and
                // screen stages take _config when constructed. The other stages depend only on the
                // constants.
                if (_outputWidth != _config.ImageWidth || _outputHeight != _config.ImageHeight)
                {
                    _outputBuffer?.Dispose();
                    _outputBuffer = StorageBufferObject.CreateFloat(_config.ImageWidth * _config.ImageHeight);
                    _saftStage?.Dispose();
                    _smoothStage?.Dispose();
                    _screenStage?.Dispose();
                    _saftStage = new SaftStage(_constants, _config);
                    _saftStage.Init();
                    _smoothStage = new SmoothingStage(_config);
                    _smoothStage.Init();
                    _screenStage = new ScreenStage(_constants, _config);
                    _screenStage.Init();
                    _outputWidth = _config.ImageWidth;
                    _outputHeight = _config.ImageHeight;
                }

                // Zeroes the overflow buffer on every run, so the count that DoPrepareStage reads
                // from element 0 reflects only the current dataset.
                _ovfInputBuffer.Update(_emptyOvfData);
            });

            ClearTimeLog();
            _isReconstructed = false;
        }

        /// <summary>
        /// Loads the dataset into buffer.
        /// </summary>
        /// <param name="data">The data can be null.</param>
        public void LoadData(float[] data)
        {
            _worker.Execute(() =>
            {
                // A null dataset uploads the preallocated zero array of INPUT_DATA_SIZE floats in
                // its place.
                if (data == null)
                {
                    _inputBuffer.Update(_emptyInputData);
                }
                else
                {
                    _inputBuffer.Update(data);
                }
            });
            
            ClearTimeLog();
            _isReconstructed = false;
        }

        protected void DoPrepareStage()
        {
            _prepareStage.Process(_inputBuffer, _scalarBuffer, _ovfInputBuffer);
            // Reads only the first int. Any positive count sets InputOverflow, which the caller
            // sees through _config.
            int[] overflows = _ovfInputBuffer.ReadInts(0, 1);
            _config.InputOverflow = overflows[0] > 0;
        }
        protected void DoNormStage()
        {
            _normStage.Process(_scalarBuffer);
        }
        protected void DoWaveStage()
        {
            _waveStage.Process(_scalarBuffer, _config);
        }
        protected void DoFilterStage()
        {
            _filterStage.Process(_scalarBuffer, _complexBuffer, _config);
        }
        protected void DoTgcStage()
        {
            _tgcStage.Process(_complexBuffer, _config);
        }
        protected void DoSaftStage()
        {
            _saftStage.Process(_complexBuffer, _ovfInputBuffer, _outputBuffer, _config);
        }
        protected void DoSmoothStage()
        {
            _smoothStage.Process(_outputBuffer, _config);
        }
        protected void DoScreenStage()
        {
            _screenStage.Process(_outputBuffer);
        }

        /// <summary>
        /// Runs the data reconstruction algorithm on currently prepared buffers.
        /// </summary>
        public void Do()
        {
            // Configure runs first so that the output buffer and the image-size stages exist
            // before SAFT writes into them.
            Configure();

            _worker.Execute(() =>
            {
                    // The order matters because each stage reads the buffer that an earlier stage
                    // wrote. SAFT also reads the overflow buffer that preparation filled.
                    DoPrepareStage();
                    DoNormStage();
                    DoWaveStage();
                    DoFilterStage();
                    DoTgcStage();
                    DoSaftStage();

                    DoSmoothStage();
                    DoScreenStage();
            });

            _isReconstructed = true;
        }

        /// <summary>
        /// Runs the data reconstruction algorithm on currently prepared buffers, while measuring the time taken.
        /// The result is written to TimeLog.
        /// </summary>
        public void Do_Time()
        {
            Configure();

            _worker.Execute(() =>
            {
                // GL.Finish before the first Restart drains commands that were already queued,
                // such as the uploads from Configure, so they are not counted as preparation time.
                // The Finish after each stage waits for its dispatches to complete, because
                // DispatchCompute returns before the GPU is done.
                GL.Finish();
                Watcher.Restart();
                DoPrepareStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["PREP"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoNormStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["NORM"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoWaveStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["WAVE"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoFilterStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["GAUS"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoTgcStage();
                GL.Finish();
                Watcher.Stop();
                
                Watcher.Restart();
                DoSaftStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["SAFT"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoSmoothStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["BLUR"] = Watcher.ElapsedMilliseconds;

                DoScreenStage();
            });

            _isReconstructed = true;
        }

        /// <summary>
        /// Reads the data from the output buffer after data reconstruction (if already done such operation).
        /// </summary>
        /// <returns>The ordinary array of floats.</returns>
        public float[] ReadData()
        {
            // Returns null, with no readback, unless a Do or Do_Time has completed since the last
            // reset of the flag.
            if (!_isReconstructed) return null;
            return ReadFloatData(_outputBuffer);
        }

        protected void DisposeStages()
        {
            _prepareStage?.Dispose();
            _normStage?.Dispose();
            _waveStage?.Dispose();
            _filterStage?.Dispose();
            _tgcStage?.Dispose();
            _saftStage?.Dispose();

            _smoothStage?.Dispose();
            _screenStage?.Dispose();
        }

        /// <summary>
        /// The stages and buffers are released through _worker first, and base.Dispose runs only
        /// after that call returns.
        /// </summary>
        public override void Dispose()
        {
            _isReconstructed = false;
            ClearTimeLog();
            _worker.Execute(() =>
            {
                DisposeStages();

                _inputBuffer?.Dispose();
                _ovfInputBuffer?.Dispose();
                _scalarBuffer?.Dispose();
                _complexBuffer?.Dispose();
                _outputBuffer?.Dispose();
            });
            base.Dispose();
        }
    }
}
