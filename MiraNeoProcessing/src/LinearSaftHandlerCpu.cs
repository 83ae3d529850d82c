/*
 * Runs linear SAFT imaging and speed measurement on the CPU for one SaftConfig. Initialize builds
 * one constants object for the chosen sensor row width. It then creates the SAFT and speed
 * handlers in parallel, each with its own container over the same config. The returned task must
 * complete before any Calculate or Dispose call, since those use both fields directly.
 * CalculateSaft converts raw Int16 data to float, runs the handler and stores the clamped ushort
 * image in m_piLinearScreenArray.
 */
using ShaderCommonLibrary;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MiraNeoProcessing
{
    public class LinearSaftHandlerCpu : SaftHandler
    {
        protected MiraNeoLinearCpuLibrary.LinearCpuProcessingHandler m_pSaft;
        protected MiraNeoLinearCpuLibrary.SpeedCpuProcessingHandler m_pSpeed;

        public LinearSaftHandlerCpu(SaftConfig pConfig) : base(pConfig)
        {

        }

        public override Task Initialize_8x4() => Initialize(MIRANEOConstants.SensorCountX_8x4);

        public override Task Initialize_16x4() => Initialize(MIRANEOConstants.SensorCountX_16x4);

        protected Task Initialize(int sensorCountX)
        {
            MiraNeoLinearCpuLibrary.MiraNeoLinearCpuConstants constants = new MiraNeoLinearCpuLibrary.MiraNeoLinearCpuConstants
            {
                SENSOR_COUNT = sensorCountX,
                SENSOR_STEP = MIRANEOConstants.SensorStep,
                VECTOR_LENGTH = MIRANEOConstants.VectorLength,
                SIGNIFCANT_LENGTH = MIRANEOConstants.SignificantLength,
                INPUT_DATA_LEVEL = MIRANEOConstants.MaxRawSignalLevel,
                OUTPUT_DATA_LEVEL = MIRANEOConstants.MaxSaftLevel,
                VIEWER_SCALE = MIRANEOConstants.ViewerScale,
                VELOCITY_MIN = MIRANEOConstants.VelocityMin,
                VELOCITY_MAX = MIRANEOConstants.VelocityMax
            };

            // The outer task finishes only after both inner initializations do; an exception in
            // either surfaces through Task.WaitAll as an AggregateException.
            return Task.Run(() =>
            {
                Task task1 = Task.Run(() =>
                {
                    Trace.TraceInformation("Starting initializing LinearCpuProcessingHandler");
                    // Both handlers receive the same constants instance and containers over the
                    // same m_pConfig.
                    m_pSaft = new MiraNeoLinearCpuLibrary.LinearCpuProcessingHandler(constants, new LinearCpuContaner(m_pConfig));
                    m_pSaft.Initialize();
                    Trace.TraceInformation("Initializing LinearCpuProcessingHandler finished");
                });

                Task task2 = Task.Run(() =>
                {
                    Trace.TraceInformation("Starting initializing SpeedCpuProcessingHandler");
                    m_pSpeed = new MiraNeoLinearCpuLibrary.SpeedCpuProcessingHandler(constants, new SpeedCpuContainer(m_pConfig));
                    m_pSpeed.Initialize();
                    Trace.TraceInformation("Initializing SpeedCpuProcessingHandler finished");
                });

                Task.WaitAll(task1, task2);
            });
        }

        public override void CalculateSaft()
        {
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);

            m_pSaft.LoadData(afSignals);
            m_pSaft.Do();
            afSignals = m_pSaft.ReadData();

            m_pConfig.m_piLinearScreenArray = ConvertFloatToUshort(afSignals);
        }

        public override void CalculateSaft_Time(out float[] times)
        {
            // No per-stage timing is collected on this path, so times holds five zeros, the same
            // length as the shader handler's array.
            times = new float[5];

            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);

            m_pSaft.LoadData(afSignals);
            m_pSaft.Do();
            afSignals = m_pSaft.ReadData();

            m_pConfig.m_piLinearScreenArray = ConvertFloatToUshort(afSignals);
        }

        public override void CalculateSpeed()
        {
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);

            // Nothing is read back here; the only channel for results is SpeedCpuContainer, whose
            // setters write m_MeasuredSpeed and m_MeasuredDelay into the config.
            m_pSpeed.LoadData(afSignals);
            m_pSpeed.Do();
        }

        public override void Dispose()
        {
            // Neither field is null-checked, so both handlers must already have been created by
            // Initialize.
            m_pSpeed.Dispose();
            m_pSaft.Dispose();
        }
    }
}
