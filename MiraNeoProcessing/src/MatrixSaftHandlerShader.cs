/*
 * Runs matrix SAFT imaging through the shader library for one SaftConfig. Initialize builds the
 * triangle constants, keeps them in m_pConstants and creates the processing handler on a worker
 * thread. The awaited task must finish before any Calculate or Dispose call. Each Calculate call
 * converts raw Int16 data to float and resizes it to INPUT_DATA_SIZE. It then runs the handler and
 * stores the clamped ushort image in m_piMatrixScreenArray.
 */
using MiraNeoMatrixShaderLibrary;
using ShaderCommonLibrary;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MiraNeoProcessing
{
    public class MatrixSaftHandlerShader : SaftHandler
    {
        protected MatrixTriangleProcessingHandler m_pSaft;
        /// <summary>
        /// Kept so each calculation can size its input from INPUT_DATA_SIZE.
        /// </summary>
        protected MiraNeoMatrixConstants m_pConstants;

        public MatrixSaftHandlerShader(SaftConfig pConfig) : base(pConfig)
        {

        }

        public override async Task Initialize_8x4() => await Initialize(MIRANEOConstants.SensorCountX_8x4);

        public override async Task Initialize_16x4() => await Initialize(MIRANEOConstants.SensorCountX_16x4);

        protected async Task Initialize(int sensorCountX)
        {
            MiraNeoMatrixConstants constants = new MiraNeoMatrixTriangleConstants
            {
                SENSOR_COUNT_X = sensorCountX,
                SENSOR_COUNT_Y = MIRANEOConstants.SensorCountY,
                SENSOR_STEP = MIRANEOConstants.SensorStep,
                VECTOR_LENGTH = MIRANEOConstants.VectorLength,
                SIGNIFCANT_LENGTH = MIRANEOConstants.SignificantLength,
                INPUT_DATA_LEVEL = MIRANEOConstants.MaxRawSignalLevel,
                SAFT_SCALE = MIRANEOConstants.SaftScaleMatrix,
                OUTPUT_DATA_LEVEL = MIRANEOConstants.MaxSaftLevel,
                VIEWER_SCALE = MIRANEOConstants.ViewerScale
            };

            // Stored before the await, so it is set even if handler creation later throws.
            m_pConstants = constants;

            await Task.Run(() =>
            {
                Trace.TraceInformation("Starting initializing MatrixProcessingHandler");
                m_pSaft = new MatrixTriangleProcessingHandler(constants, new MatrixContainer(m_pConfig));
                m_pSaft.Initialize();
                Trace.TraceInformation("Initializing MatrixProcessingHandler finished");
            });
        }

        public override void CalculateSaft()
        {
            // Array.Resize keeps the first INPUT_DATA_SIZE values and pads a shorter buffer with
            // zeros.
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);
            // The receiver packs the pairs s1 < s2 row by row at the front: the engine takes those.
            Array.Resize(ref afSignals, m_pConstants.INPUT_DATA_SIZE);

            m_pSaft.LoadData(afSignals);
            m_pSaft.Do();
            afSignals = m_pSaft.ReadData();

            m_pConfig.m_piMatrixScreenArray = ConvertFloatToUshort(afSignals);
        }

        public override void CalculateSaft_Time(out float[] times)
        {
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);
            Array.Resize(ref afSignals, m_pConstants.INPUT_DATA_SIZE);

            m_pSaft.LoadData(afSignals);
            // Do_Time fills TimeLog with per-stage durations, which are read before ReadData.
            m_pSaft.Do_Time();
            var timeLog = m_pSaft.TimeLog;

            afSignals = m_pSaft.ReadData();

            m_pConfig.m_piMatrixScreenArray = ConvertFloatToUshort(afSignals);

            // Same fixed stage order as the linear shader handler: PREP, NORM, WAVE, GAUS, SAFT.
            times = new float[]
            {
                timeLog["PREP"], timeLog["NORM"], timeLog["WAVE"], timeLog["GAUS"], timeLog["SAFT"]
            };
        }

        public override void Dispose()
        {
            // m_pSaft is not null-checked, so Initialize must have created it.
            m_pSaft.Dispose();
        }
    }
}
