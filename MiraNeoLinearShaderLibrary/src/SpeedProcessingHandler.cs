/*
 * Estimates a wave speed and a delay from one dataset on the GPU. Preparation reads _inputBuffer
 * into _dataBuffer, normalization works on _dataBuffer, and wave computation reads it to produce
 * CPU-side results that are stored in _config.MeasuredSpeed and _config.MeasuredDelay. Initialize
 * must run first, because it creates both buffers and the three stages. LoadData then uploads a
 * dataset, and Do or Do_Time runs the chain through _worker.Execute. Nothing here depends on the
 * image size, so Configure only clears the time log and the flag.
 */
using System.Diagnostics;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;
using MiraNeoLinearShaderLibrary.SpeedStages;

namespace MiraNeoLinearShaderLibrary
{
    /// <summary>
    /// Executable entity that encapsulates the data reconstruction and estimation.
    /// </summary>
    public class SpeedProcessingHandler : ProcessingHandlerBase
    {
        private MiraNeoLinearConstants _constants;

        protected ISpeedContainer _config;

        protected bool _isReconstructed;

        protected PreparationStage _prepareStage;
        protected NormalizationStage _normStage;
        protected WaveComputationStage _waveStage;

        protected StorageBufferObject _inputBuffer;
        protected StorageBufferObject _dataBuffer;

        /// <summary>
        /// Zero array that replaces a null dataset in LoadData, sized to match _inputBuffer.
        /// </summary>
        protected float[] _emptyInputData;

        public SpeedProcessingHandler(MiraNeoLinearConstants constants, ISpeedContainer config)
        {
            _constants = constants;
            _config = config;

            _isReconstructed = false;

            TimeLog.Add("PREP", 0);
            TimeLog.Add("NORM", 0);
            TimeLog.Add("COMP", 0);

            // With the 16-sensor preset, VECTOR_COUNT is 16 * 15 / 2 = 120, so this array holds
            // 120 * 4096 = 491520 floats.
            _emptyInputData = new float[_constants.INPUT_DATA_SIZE];
        }

        /// <summary>
        /// Initializes constants and buffers.
        /// </summary>
        public void Initialize()
        {
            _worker.Execute(() =>
            {
                // Each buffer is disposed before it is replaced, so calling Initialize again frees
                // the previous GPU buffers.
                _inputBuffer?.Dispose();
                _inputBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);
                _dataBuffer?.Dispose();
                _dataBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);

                // Releases the old stages before new ones are built from the same constants.
                DisposeStages();
                _prepareStage = new PreparationStage(_constants);
                _prepareStage.Init();
                _normStage = new NormalizationStage(_constants);
                _normStage.Init();
                _waveStage = new WaveComputationStage(_constants);
                _waveStage.Init();
            });

            _isReconstructed = false;
        }

        /// <summary>
        /// Clears the condition.
        /// </summary>
        protected void Configure()
        {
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
                // A null dataset uploads the zero array instead.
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
            _prepareStage.Process(_inputBuffer, _dataBuffer);
        }
        protected void DoNormStage()
        {
            _normStage.Process(_dataBuffer);
        }
        protected void DoWaveStage()
        {
            int measuredSpeed;
            int measuredDelay;
            // The stage reports its results only through these out values. They are copied into
            // _config, which is how callers receive them.
            _waveStage.Process(_dataBuffer, _config, out measuredSpeed, out measuredDelay);
            _config.MeasuredSpeed = measuredSpeed;
            _config.MeasuredDelay = measuredDelay;
        }

        /// <summary>
        /// Runs the data reconstruction algorithm on currently prepared buffers.
        /// </summary>
        public void Do()
        {
            Configure();

            _worker.Execute(() =>
            {
                // The order matters: normalization works on the buffer that preparation filled,
                // and the wave stage reads the normalized result.
                DoPrepareStage();
                DoNormStage();
                DoWaveStage();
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
                // Finish before the first Restart drains work that was already queued. The Finish
                // after each stage waits for its dispatches to complete, so each elapsed time
                // covers that stage alone.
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
                // The COMP time also includes the buffer readbacks and the CPU median inside the
                // wave stage.
                DoWaveStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["COMP"] = Watcher.ElapsedMilliseconds;
            });

            _isReconstructed = true;
        }

        protected void DisposeStages()
        {
            _prepareStage?.Dispose();
            _normStage?.Dispose();
            _waveStage?.Dispose();
        }

        /// <summary>
        /// The stages and buffers are released through _worker before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            _isReconstructed = false;
            ClearTimeLog();
            _worker.Execute(() =>
            {
                DisposeStages();

                _inputBuffer?.Dispose();
                _dataBuffer?.Dispose();
            });
            base.Dispose();
        }
    }
}
