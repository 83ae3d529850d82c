/*
 * Runs linear SAFT imaging and speed measurement through the shader library for one SaftConfig.
 * Initialize creates the SAFT and speed handlers in parallel on worker threads, with shared
 * constants and containers over the same config. It must finish before any Calculate call. Both
 * SAFT calls convert raw Int16 data to float, run the handler and store the clamped ushort image
 * in m_piLinearScreenArray. The timed variant also returns five stage durations.
 */
using ShaderCommonLibrary;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MiraNeoProcessing
{
    public class LinearSaftHandlerShader : SaftHandler
    {
        protected MiraNeoLinearShaderLibrary.LinearProcessingHandler m_pSaft;
        protected MiraNeoLinearShaderLibrary.SpeedProcessingHandler m_pSpeed;

        public LinearSaftHandlerShader(SaftConfig pConfig) : base(pConfig)
        {

        }

        public override async Task Initialize_8x4() => await Initialize(MIRANEOConstants.SensorCountX_8x4);

        public override async Task Initialize_16x4() => await Initialize(MIRANEOConstants.SensorCountX_16x4);

        protected async Task Initialize(int sensorCountX)
        {
            MiraNeoLinearShaderLibrary.MiraNeoLinearConstants constants = new MiraNeoLinearShaderLibrary.MiraNeoLinearConstants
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

            // The await resumes only after both handlers are initialized; Task.WaitAll blocks a
            // pool thread, not the caller.
            await Task.Run(() =>
            {
                Task task1 = Task.Run(() =>
                {
                    Trace.TraceInformation("Starting initializing LinearProcessingHandler");
                    m_pSaft = new MiraNeoLinearShaderLibrary.LinearProcessingHandler(constants, new LinearContainer(m_pConfig));
                    m_pSaft.Initialize();
                    Trace.TraceInformation("Initializing LinearProcessingHandler finished");
                });

                Task task2 = Task.Run(() =>
                {
                    Trace.TraceInformation("Starting initializing SpeedProcessingHandler");
                    m_pSpeed = new MiraNeoLinearShaderLibrary.SpeedProcessingHandler(constants, new SpeedContainer(m_pConfig));
                    m_pSpeed.Initialize();
                    Trace.TraceInformation("Initializing SpeedProcessingHandler finished");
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
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);

            m_pSaft.LoadData(afSignals);
            // Do_Time runs the pipeline while filling TimeLog, which is read here, before
            // ReadData.
            m_pSaft.Do_Time();
            var timeLog = m_pSaft.TimeLog;

            afSignals = m_pSaft.ReadData();

            m_pConfig.m_piLinearScreenArray = ConvertFloatToUshort(afSignals);

            // Durations come back in the fixed stage order PREP, NORM, WAVE, GAUS, SAFT, five
            // entries like the CPU handlers' zero-filled arrays.
            times = new float[]
            {
                timeLog["PREP"], timeLog["NORM"], timeLog["WAVE"], timeLog["GAUS"], timeLog["SAFT"]
            };
        }

        public override void CalculateSpeed()
        {
            float[] afSignals = ConvertShortToFloat(m_pConfig.m_psRawData);

            m_pSpeed.LoadData(afSignals);
            // Results come back only through SpeedContainer's setters, which write m_MeasuredSpeed
            // and m_MeasuredDelay into the config.
            m_pSpeed.Do();
        }

        public override void Dispose()
        {
            // The null-conditional calls let Dispose run even if Initialize never ran or stopped
            // before creating a handler.
            m_pSaft?.Dispose();
            m_pSpeed?.Dispose();
        }
    }
}
