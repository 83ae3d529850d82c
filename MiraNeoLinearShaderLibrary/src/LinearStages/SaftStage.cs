/*
 * Builds an ImageWidth x ImageHeight image from the input and overflow buffers into an output
 * buffer, in one compute dispatch with one grid point per pixel. Array geometry and vector sizes
 * are compiled into the shader during Init. The per-frame scan parameters are set as uniforms on
 * every Process call.
 */
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class SaftStage : StageBase
    {
        private MiraNeoLinearConstants _constants;
        protected int _ImageWidth;
        protected int _ImageHeight;
        protected ComputeShaderProgram _program;
        protected ProcessingWorkGroup2D _pwg;

        public SaftStage(MiraNeoLinearConstants constants, ILinearImageParameters settings)
        {
            _constants = constants;
            _ImageWidth = settings.ImageWidth;
            _ImageHeight = settings.ImageHeight;
        }

        public override void Init()
        {
            base.Init();

            _pwg = new ProcessingWorkGroup2D(_ImageWidth, _ImageHeight);
            CalculateWorkGroup(_pwg);

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string shaderSource = "";
            shaderSource += $"#define DATA_WIDTH {_ImageWidth}\n";
            // The appended ".0" turns the value into a GLSL float literal, and OUTPUT_LEVEL below
            // gets the same treatment.
            shaderSource += $"#define SENSOR_STEP {_constants.SENSOR_STEP}.0\n";
            shaderSource += $"#define SENSORS_COUNT {_constants.SENSOR_COUNT}\n";
            shaderSource += $"#define OUTPUT_LEVEL {_constants.OUTPUT_DATA_LEVEL}.0\n";
            shaderSource += $"#define VECTOR_COUNT {_constants.VECTOR_COUNT}\n";
            shaderSource += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            shaderSource += ShaderSource(currentAssembly, "saft.comp");
            _program?.Dispose();
            _program = ComputeShaderProgram.Create(shaderSource, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject inputBuffer, StorageBufferObject overflowBuffer, StorageBufferObject outputBuffer, ISaftStageParameters parameters)
        {
            // This shifts by half the sensor span. For example, SaftLeft_mm 10, SENSOR_STEP 2 and
            // SENSOR_COUNT 5 give -10 - 2*4/2 = -14.
            float pos0 =  -parameters.SaftLeft_mm - _constants.SENSOR_STEP * (_constants.SENSOR_COUNT - 1) / 2.0f;
            _program.Enable();
            // This is the height per pixel row. For example, 40 mm over 400 rows gives 0.1.
            _program.SetUniform("u_resolution", parameters.SaftHeight_mm / _ImageHeight);
            _program.SetUniform("u_pos0", pos0);
            _program.SetUniform("u_freqSpeed", (parameters.SaftADCFrequency_Hz / 1000.0f) / parameters.SaftSpeed);
            // For example, 50,000,000 Hz with SaftDelay 2 gives 50,000,000 * 2 / 1,000,000 = 100.
            _program.SetUniform("u_freqDelay", (parameters.SaftADCFrequency_Hz * parameters.SaftDelay) / 1000000.0f);
            _program.SetUniform("u_signalLength", parameters.SaftSignalLength);
            inputBuffer.EnableBinding(0);
            // The binding order here is input, overflow, output. PreparationStage binds output
            // before overflow, so callers pass the buffers by role, not by position.
            overflowBuffer.EnableBinding(1);
            outputBuffer.EnableBinding(2);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program.Disable();
        }

        public void Dispose()
        {
            _program?.Dispose();
        }
    }
}
