/*
 * Runs one frame of triangle-layout data through the same chain as the full handler. It uses
 * WaveEliminationTriangleMath for the wave stage and chooses the SAFT stage each frame by
 * MatrixQuality. Initialize must precede LoadData and Do, and ReadData is valid only after a Do.
 */
using System;
using MiraNeoMatrixCpuLibrary.Maths;

namespace MiraNeoMatrixCpuLibrary
{
    public class MatrixCpuTriangleProcessingHandler
    {
        protected MiraNeoMatrixCpuConstants _pConstants;
        protected IMatrixCpuTriangleContainer _pConfig;

        protected int _iOutputWidth;
        protected int _iOutputHeight;
        protected int _iOutputCount;

        protected float[] _afInput;
        protected float[] _afOutput;
        protected float[] _afReData;
        protected float[] _afImData;

        protected PreparationMath _pPrepareMath;
        protected NormalizationMath _pNormMath;
        protected WaveEliminationTriangleMath _pWaveMath;
        protected FiltrationMath _pFilterMath;
        protected TgcMath _pTgcMath;
        /// <summary>
        /// All three SAFT variants and both interpolators are built together whenever the image
        /// size changes, so MatrixQuality can switch between frames without a rebuild.
        /// </summary>
        protected SaftTriangle1Math _pSaft1Math;
        protected SaftTriangle2Math _pSaft2Math;
        protected SaftTriangle4Math _pSaft4Math;
        protected Interpolation2Math _pInterp2Math;
        protected Interpolation4Math _pInterp4Math;
        protected ScreenMath _pScreenMath;

        public MatrixCpuTriangleProcessingHandler(MiraNeoMatrixCpuConstants constants, IMatrixCpuTriangleContainer config)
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
            // Input and working buffers hold VECTOR_COUNT blocks of VECTOR_LENGTH floats each.
            _afImData = new float[iSize];

            _iOutputWidth = 0;
            _iOutputHeight = 0;
            _iOutputCount = 0;
            _afOutput = null;

            _pPrepareMath = new PreparationMath(_pConstants);
            _pNormMath = new NormalizationMath(_pConstants);
            _pWaveMath = new WaveEliminationTriangleMath(_pConstants);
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

            // BlockCopy takes a byte count. Longer data is cut, and shorter data leaves the tail
            // of the previous frame.
            Buffer.BlockCopy(data, 0, _afInput, 0, Math.Min(_afInput.Length, data.Length) * sizeof(float));
        }

        public void Do()
        {
            // Output and all size-dependent stages are rebuilt on the first call and after any
            // change in width, height or count.
            if (_iOutputWidth != _pConfig.ImageWidth || _iOutputHeight != _pConfig.ImageHeight ||
                _iOutputCount != _pConfig.ImageCount)
            {
                _iOutputWidth = _pConfig.ImageWidth;
                _iOutputHeight = _pConfig.ImageHeight;
                _iOutputCount = _pConfig.ImageCount;
                _afOutput = new float[_iOutputWidth * _iOutputHeight * _iOutputCount];

                _pSaft1Math = new SaftTriangle1Math(_pConstants, _pConfig);
                _pSaft2Math = new SaftTriangle2Math(_pConstants, _pConfig);
                _pSaft4Math = new SaftTriangle4Math(_pConstants, _pConfig);
                _pInterp2Math = new Interpolation2Math(_pConstants, _pConfig);
                _pInterp4Math = new Interpolation4Math(_pConstants, _pConfig);
                _pScreenMath = new ScreenMath(_pConstants, _pConfig);
            }

            _pConfig.InputOverflow = _pPrepareMath.Process(_afInput, _afReData);
            _pNormMath.Process(_afReData);
            _pWaveMath.Process(_afReData, _pConfig);
            _pFilterMath.Process(_afReData, _afImData, _pConfig);
            _pTgcMath.Process(_afReData, _afImData, _pConfig);
            // Quality 2 and 4 run a SAFT variant, then an interpolator that fills, in place on
            // _afOutput, the samples between those 2 or 4 apart. Any other value, 1 included, uses
            // SaftTriangle1Math with no interpolation.
            if (_pConfig.MatrixQuality == 2)
            {
                _pSaft2Math.Process(_afReData, _afImData, _afOutput, _pConfig);
                _pInterp2Math.Process(_afOutput);
            }
            else if (_pConfig.MatrixQuality == 4)
            {
                _pSaft4Math.Process(_afReData, _afImData, _afOutput, _pConfig);
                _pInterp4Math.Process(_afOutput);
            }
            else
            {
                _pSaft1Math.Process(_afReData, _afImData, _afOutput, _pConfig);
            }

            // ScreenMath runs last on every path.
            _pScreenMath.Process(_afOutput);
        }

        public float[] ReadData()
        {
            // A copy is returned so a later Do can reuse _afOutput.
            float[] dataOutput = new float[_afOutput.Length];
            Buffer.BlockCopy(_afOutput, 0, dataOutput, 0, _afOutput.Length * sizeof(float));

            return dataOutput;
        }

        public void Dispose()
        {
        }
    }
}
