/*
 * Runs matrix SAFT imaging on the CPU for one SaftConfig. Initialize builds the matrix constants
 * for the chosen row width and creates a single processing handler on a worker thread. There is no
 * speed handler, so CalculateSpeed stays the base no-op. CalculateSaft converts raw Int16 data to
 * float, runs the handler and stores the clamped ushort result in m_piMatrixScreenArray.
 */
using MiraNeoMatrixCpuLibrary;
using ShaderCommonLibrary;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MiraNeoProcessing
{
    public class MatrixSaftHandlerCpu : SaftHandler
    {
        protected MatrixCpuFullProcessingHandler m_pSaft;

        public MatrixSaftHandlerCpu(SaftConfig pConfig) : base(pConfig)
        {

        }

        public override Task Initialize_8x4() => Initialize(MIRANEOConstants.SensorCountX_8x4);

        public override Task Initialize_16x4() => Initialize(MIRANEOConstants.SensorCountX_16x4);

        /// <summary>
        /// The matrix constants add the Y sensor count and a SAFT scale, but take no velocity limits.
        /// </summary>
        protected Task Initialize(int sensorCountX)
        {
            // Declared as the base constants type but built as the full variant that the handler
            // below receives.
            MiraNeoMatrixCpuConstants constants = new MiraNeoMatrixCpuFullConstants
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

            // The returned task must complete before CalculateSaft or Dispose, which use m_pSaft
            // directly.
            return Task.Run(() =>
            {
                Trace.TraceInformation("Starting initializing MatrixCpuProcessingHandler");
                m_pSaft = new MatrixCpuFullProcessingHandler(constants, new MatrixCpuContainer(m_pConfig));
                m_pSaft.Initialize();
                Trace.TraceInformation("Initializing MatrixCpuProcessingHandler finished");
            });
        }

        public override void CalculateSaft()
        {
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);

            // The whole raw buffer is loaded unchanged, unlike the matrix shader handler, which
            // resizes it first.
            m_pSaft.LoadData(afSignals);
            m_pSaft.Do();
            afSignals = m_pSaft.ReadData();

            m_pConfig.m_piMatrixScreenArray = ConvertFloatToUshort(afSignals);
        }

        public override void CalculateSaft_Time(out float[] times)
        {
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);

            m_pSaft.LoadData(afSignals);
            m_pSaft.Do();
            afSignals = m_pSaft.ReadData();

            m_pConfig.m_piMatrixScreenArray = ConvertFloatToUshort(afSignals);
            // No stage timing is collected on this path, so times holds five zeros, the shape of
            // the shader handlers' array.
            times = new float[5];
        }

        public override void Dispose()
        {
            m_pSaft.Dispose();
        }
    }
}
