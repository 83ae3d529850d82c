/*
 * Runs the speed measurement for one frame. Input from LoadData gets the same offset removal and
 * normalization as the imaging path, but without overflow marking. The out-parameter overload of
 * WaveEliminationMath.Process then returns two integers, which Do stores in the config as
 * MeasuredSpeed and MeasuredDelay. Initialize must run before LoadData or Do.
 */
using System;
using System.Linq;
using MiraNeoLinearCpuLibrary.Maths;

namespace MiraNeoLinearCpuLibrary
{
    public class SpeedCpuProcessingHandler
    {
        protected MiraNeoLinearCpuConstants _pConstants;
        protected ISpeedCpuContainer _pConfig;

        protected float[] _afInput;                             // [INPUT_DATA_SIZE]
        protected float[] _afData;                              // [INPUT_DATA_SIZE]

        protected PreparationMath _pPrepareMath;
        protected NormalizationMath _pNormMath;
        protected WaveEliminationMath _pSpeedMath;

        // constructor:
        public SpeedCpuProcessingHandler(MiraNeoLinearCpuConstants constants, ISpeedCpuContainer config)
        {
            _pConstants = constants;
            _pConfig = config;
        }

        public void Initialize()
        {
            int iInDataLen = _pConstants.INPUT_DATA_SIZE;
            _afInput = new float[iInDataLen];
            _afData = new float[iInDataLen];

            _pPrepareMath = new PreparationMath(_pConstants);
            _pNormMath = new NormalizationMath(_pConstants);
            _pSpeedMath = new WaveEliminationMath(_pConstants);
        }

        public void LoadData(float[] data)
        {
            // Null clears the input. A shorter array overwrites only its prefix, and a longer one
            // is cut to INPUT_DATA_SIZE.
            if (data == null) { Array.Clear(_afInput, 0, _afInput.Length); return; }
            Buffer.BlockCopy(data, 0, _afInput, 0, Math.Min(_afInput.Length, data.Length) * sizeof(float));
        }

        public void Do()
        {
            _pPrepareMath.Process(_afInput, _afData);
            _pNormMath.Process(_afData);
            int iItm, iDelay;
            // The cast throws InvalidCastException unless the container also implements
            // IWaveCMathCpuParameters.
            _pSpeedMath.Process(_afData, (IWaveCMathCpuParameters)_pConfig, out iItm, out iDelay);
            _pConfig.MeasuredSpeed = iItm;
            _pConfig.MeasuredDelay = iDelay;
        }

        public void Dispose()
        {
        }
    }
}
