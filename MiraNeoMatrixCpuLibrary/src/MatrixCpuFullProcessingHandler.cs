/*
 * Runs one full-matrix frame through the processing chain. Initialize allocates the buffers and
 * the stages that do not depend on image size, and must precede LoadData and Do. Do sizes the
 * output and the size-dependent stages, then runs PreparationMath, NormalizationMath,
 * WaveEliminationMath, FiltrationMath, TgcMath, SaftMath and ScreenMath in that order. ReadData is
 * valid after the first Do.
 */
using System;
using MiraNeoMatrixCpuLibrary.Maths;

namespace MiraNeoMatrixCpuLibrary
{
    public class MatrixCpuFullProcessingHandler
    {
        protected MiraNeoMatrixCpuConstants _pConstants;
        protected IMatrixCpuFullContainer _pConfig;

        protected int _iOutputWidth;
        protected int _iOutputHeight;
        protected int _iOutputCount;

        protected float[] _afInput;
        protected float[] _afOutput;
        /// <summary>
        /// _afReData is written by PreparationMath and then changed in place by each later stage;
        /// _afImData is first filled by FiltrationMath.
        /// </summary>
        protected float[] _afReData;
        protected float[] _afImData;

        protected PreparationMath _pPrepareMath;
        protected NormalizationMath _pNormMath;
        protected WaveEliminationMath _pWaveMath;
        protected FiltrationMath _pFilterMath;
        protected TgcMath _pTgcMath;
        protected SaftMath _pSaftMath;
        protected ScreenMath _pScreenMath;

        public MatrixCpuFullProcessingHandler(MiraNeoMatrixCpuConstants constants, IMatrixCpuFullContainer config)
        {
            _pConstants = constants;
            _pConfig = config;

            _iOutputWidth = 0;
            _iOutputHeight = 0;
            _iOutputCount = 0;
        }

        public void Initialize()
        {
            int iSize = _pConstants.INPUT_DATA_SIZE;
            _afInput = new float[iSize];
            _afReData = new float[iSize];
            _afImData = new float[iSize];

            _iOutputWidth = 0;
            _iOutputHeight = 0;
            _iOutputCount = 0;
            _afOutput = null;

            _pPrepareMath = new PreparationMath(_pConstants);
            _pNormMath = new NormalizationMath(_pConstants);
            _pWaveMath = new WaveEliminationMath(_pConstants);
            _pFilterMath = new FiltrationMath(_pConstants);
            _pTgcMath = new TgcMath(_pConstants);
        }

        public void LoadData(float[] data)
        {
            if (data == null)
            {
                Array.Clear(_afInput, 0, _afInput.Length);
                return;
            }

            // BlockCopy counts bytes, hence the factor. Longer data is cut, and shorter data
            // leaves the tail of the previous frame in place.
            Buffer.BlockCopy(data, 0, _afInput, 0, Math.Min(_afInput.Length, data.Length) * sizeof(float));
        }

        public void Do()
        {
            // Output, SaftMath and ScreenMath are rebuilt on the first call, since the sizes start
            // at 0 (unless the configured sizes are also 0), and whenever width, height or count
            // change.
            if (_iOutputWidth != _pConfig.ImageWidth || _iOutputHeight != _pConfig.ImageHeight ||
                _iOutputCount != _pConfig.ImageCount)
            {
                _iOutputWidth = _pConfig.ImageWidth;
                _iOutputHeight = _pConfig.ImageHeight;
                _iOutputCount = _pConfig.ImageCount;
                _afOutput = new float[_iOutputWidth * _iOutputHeight * _iOutputCount];

                _pSaftMath = new SaftMath(_pConstants, _pConfig);
                _pScreenMath = new ScreenMath(_pConstants, _pConfig);
            }

            // The overflow flag is written back into the configuration on every frame.
            _pConfig.InputOverflow = _pPrepareMath.Process(_afInput, _afReData);
            _pNormMath.Process(_afReData);
            _pWaveMath.Process(_afReData, _pConfig);
            _pFilterMath.Process(_afReData, _afImData, _pConfig);
            _pTgcMath.Process(_afReData, _afImData, _pConfig);
            _pSaftMath.Process(_afReData, _afImData, _afOutput, _pConfig);
            _pScreenMath.Process(_afOutput);
        }

        public float[] ReadData()
        {
            // A copy is returned so the caller keeps its frame when the next Do overwrites
            // _afOutput.
            float[] dataOutput = new float[_afOutput.Length];
            Buffer.BlockCopy(_afOutput, 0, dataOutput, 0, _afOutput.Length * sizeof(float));

            return dataOutput;
        }

        public void Dispose()
        {
        }
    }
}
