/*
 * Runs one frame of linear-array CPU processing. Samples copied in by LoadData pass through offset
 * removal with overflow marking, normalization, WaveEliminationMath, Gauss filtering into real and
 * imaginary parts, time gain, SAFT imaging, smoothing and screen scaling, and ReadData hands out a
 * copy of the image. Initialize must run before LoadData or Do, because it allocates the
 * per-vector buffers and the size-independent math objects. The SAFT, smoothing and screen objects
 * depend on image size, so Do creates them on first use and recreates them whenever the configured
 * width or height changes.
 */
using System;
using System.Linq;
using MiraNeoLinearCpuLibrary.Maths;

namespace MiraNeoLinearCpuLibrary
{
    public class LinearCpuProcessingHandler
    {
        protected MiraNeoLinearCpuConstants _pConstants;
        protected ILinearCpuContainer _pConfig;
        
        protected int _iOutputWidth;
        protected int _iOutputHeight;

        protected float[] _afInput;                             // [INPUT_DATA_SIZE]
        protected bool[] _abInputOvf;                           // [INPUT_DATA_SIZE]
        protected float[] _afOutput;                            // [ImageWidth * ImageHeight]
        protected float[] _afReData;                            // [INPUT_DATA_SIZE]
        protected float[] _afImData;                            // [INPUT_DATA_SIZE]

        protected PreparationMath _pPrepareMath;
        protected NormalizationMath _pNormMath;
        protected WaveEliminationMath _pWaveMath;
        protected FiltrationMath _pFilterMath;
        protected TgcMath _pTgcMath;
        protected SaftMath _pSaftMath;
        protected SmoothMath _pSmoothMath;
        protected ScreenMath _pScreenMath;

        // constructor:
        public LinearCpuProcessingHandler(MiraNeoLinearCpuConstants constants, ILinearCpuContainer config)
        {
            _pConstants = constants;
            _pConfig = config;

            _iOutputWidth = 0;
            _iOutputHeight = 0;
        }

        public void Initialize()
        {
            int iInDataLen = _pConstants.INPUT_DATA_SIZE;
            _afInput = new float[iInDataLen];
            _abInputOvf = new bool[iInDataLen];
            _afReData = new float[iInDataLen];
            _afImData = new float[iInDataLen];

            // A zero size forces the next Do to rebuild the output buffer and the size-dependent
            // math objects.
            _iOutputWidth = 0;
            _iOutputHeight = 0;
            _afOutput = null;

            _pPrepareMath = new PreparationMath(_pConstants);
            _pNormMath = new NormalizationMath(_pConstants);
            _pWaveMath = new WaveEliminationMath(_pConstants);
            _pFilterMath = new FiltrationMath(_pConstants);
            _pTgcMath = new TgcMath(_pConstants);
        }

        public void LoadData(float[] data)
        {
            // Null clears the input. A shorter array replaces only its prefix and leaves later
            // samples from the previous frame. BlockCopy counts bytes, hence the sizeof(float)
            // factor.
            if (data == null) { Array.Clear(_afInput, 0, _afInput.Length); return; }
            Buffer.BlockCopy(data, 0, _afInput, 0, Math.Min(_afInput.Length, data.Length) * sizeof(float));
        }

        public void Do()
        {
            if (_iOutputWidth != _pConfig.ImageWidth || _iOutputHeight != _pConfig.ImageHeight)
            {
                _iOutputWidth = _pConfig.ImageWidth;
                _iOutputHeight = _pConfig.ImageHeight;
                _afOutput = new float[_iOutputWidth * _iOutputHeight];

                _pSaftMath = new SaftMath(_pConstants, _pConfig);
                _pSmoothMath = new SmoothMath(_pConstants, _pConfig);
                _pScreenMath = new ScreenMath(_pConstants, _pConfig);
            }

            Array.Clear(_abInputOvf, 0, _abInputOvf.Length);

            // Overflow flags are judged on the raw input, before normalization, and the summary
            // flag is reported back through the config.
            _pConfig.InputOverflow = _pPrepareMath.Process(_afInput, _afReData, _abInputOvf);
            _pNormMath.Process(_afReData);
            // The cast throws InvalidCastException unless the container also implements
            // IWaveEMathCpuParameters.
            _pWaveMath.Process(_afReData, (IWaveEMathCpuParameters)_pConfig);
            _pFilterMath.Process(_afReData, _afImData, _pConfig);
            _pTgcMath.Process(_afReData, _afImData, _pConfig);
            _pSaftMath.Process(_afReData, _afImData, _abInputOvf, _afOutput, _pConfig);
            _pSmoothMath.Process(_afOutput, _pConfig);
            _pScreenMath.Process(_afOutput);
        }

        public float[] ReadData()
        {
            // Do must have run at least once, or _afOutput is still null. The copy keeps callers
            // from seeing the next frame written into the reused buffer.
            float[] res = new float[_afOutput.Length];
            Buffer.BlockCopy(_afOutput, 0, res, 0, _afOutput.Length * sizeof(float));
            return res;
        }

        public void Dispose()
        {
        }
    }
}
