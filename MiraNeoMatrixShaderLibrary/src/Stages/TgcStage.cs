/*
 * Applies tgc.comp across every sample of VECTOR_COUNT vectors of VECTOR_LENGTH samples. The one
 * buffer is bound alone at slot 0, with no separate output. Init compiles the program with
 * VECTOR_LENGTH defined; Process sets three uniforms from the parameters and dispatches a single
 * pass.
 */
using System.Reflection;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public class TgcStage : StageBase
    {
        private MiraNeoMatrixConstants _constants = null;

        // shader compute program
        private ComputeShaderProgram _program = null;

        // size of work group calculations
        protected ProcessingWorkGroup2D _pwg = null;

        public TgcStage(MiraNeoMatrixConstants constants)
        {
            _constants = constants;
        }

        public override void Init()
        {
            base.Init();

            // work group sizes
            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            // The 2D grid of VECTOR_LENGTH by VECTOR_COUNT gives one cell per sample.
            CalculateWorkGroup(_pwg);

            // create common shader source
            Assembly assembly = Assembly.GetExecutingAssembly();
            string header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";

            string text = "";
            text += header;
            text += ShaderSource(assembly, "tgc.comp");

            // create compute program
            _program?.Dispose();

            _program = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);
        }

        public void Process(
            StorageBufferObject inputBuffer,
            ITgcStageParameters parameters)
        {
            _program.Enable();

            // tgc parameters
            _program.SetUniform("u_sample2mus", 1000000.0f / parameters.TGCAdcFrequency_Hz);
            _program.SetUniform("u_tgc", parameters.TGC);
            _program.SetUniform("u_tgcDelay", parameters.TGCDelay);

            // The only buffer bound, since Process has no separate output buffer.
            inputBuffer.EnableBinding(0);

            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            // The barrier makes this pass's storage writes visible to whichever stage reads the
            // buffer next.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            _program.Disable();
        }

        public void Dispose()
        {
            // shader compute program
            _program?.Dispose();
        }
    }
}
