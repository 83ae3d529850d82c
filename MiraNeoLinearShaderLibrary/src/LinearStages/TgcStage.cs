/*
 * Applies gain to the VECTOR_LENGTH x VECTOR_COUNT sample buffer in place with one compute
 * dispatch on binding 0. Only VECTOR_LENGTH is compiled in. The sample period, gain and delay are
 * set as uniforms on each Process call, so they can change between frames without a new Init.
 */
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class TgcStage : StageBase
    {
        MiraNeoLinearConstants _constants;
        private ComputeShaderProgram _program;
        protected ProcessingWorkGroup2D _pwg;

        public TgcStage(MiraNeoLinearConstants constants)
        {
            _constants = constants;
        }

        public override void Init()
        {
            base.Init();

            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg);

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string shaderSource = "";
            shaderSource += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            shaderSource += ShaderSource(currentAssembly, "tgc.comp");
            _program?.Dispose();
            _program = ComputeShaderProgram.Create(shaderSource, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject inputBuffer, ITgcStageParameters parameters)
        {
            _program.Enable();
            // This is 1,000,000 divided by the frequency. For example, 40,000,000 Hz gives 0.025.
            // A frequency of 0 gives infinity in float.
            _program.SetUniform("u_sample2mus", 1000000.0f / parameters.TGCAdcFrequency_Hz);
            _program.SetUniform("u_tgc", parameters.TGC);
            _program.SetUniform("u_tgcDelay", parameters.TGCDelay);
            inputBuffer.EnableBinding(0);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program.Disable();

        }

        public void Dispose()
        {
            // This stage owns no buffers. The input buffer belongs to the caller and is not
            // disposed here.
            _program?.Dispose();
        }
    }
}
