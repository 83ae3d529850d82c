/*
 * Runs a two-pass GPU normalization over a data buffer holding VECTOR_COUNT vectors of
 * VECTOR_LENGTH samples. Init allocates a per-vector float buffer and compiles two compute
 * programs, putting the constants as #define lines ahead of each embedded shader text. Process
 * must not run before Init. The first pass reads the data and writes the per-vector buffer. The
 * second pass reads that buffer back and updates the data in place over a 2D grid.
 */
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class NormalizationStage : StageBase
    {
        /// <summary>
        /// The sample window goes to the first shader as START_INDEX and RANGE = END_INDEX -
        /// START_INDEX, here 1024 - 499 = 525.
        /// </summary>
        private const int START_INDEX = 499;
        private const int END_INDEX = 1024;

        private MiraNeoLinearConstants _constants;

        /// <summary>
        /// Holds one float per vector and is rebuilt on every Init, so it always matches the
        /// current VECTOR_COUNT.
        /// </summary>
        private StorageBufferObject _stdBuffer;

        protected ComputeShaderProgram _program1;
        protected ComputeShaderProgram _program2;
        protected ProcessingWorkGroup2D _pwg;

        public NormalizationStage(MiraNeoLinearConstants constants)
        {
            _constants = constants;
        }

        public override void Init()
        {
            base.Init();

            _stdBuffer?.Disable();
            _stdBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);

            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg);

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string shaderSource = "";
            shaderSource += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            shaderSource += $"#define START_INDEX {START_INDEX}\n";
            shaderSource += $"#define RANGE {END_INDEX - START_INDEX}\n";
            shaderSource += ShaderSource(currentAssembly, "normalization_1.comp");
            _program1?.Dispose();
            // The local size is VECTOR_COUNT x 1 x 1 and Process dispatches a single group, so
            // exactly one invocation runs per vector.
            _program1 = ComputeShaderProgram.Create(shaderSource, _constants.VECTOR_COUNT, 1, 1);

            shaderSource = "";
            shaderSource += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            shaderSource += ShaderSource(currentAssembly, "normalization_2.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(shaderSource, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject dataBuffer)
        {
            _program1.Enable();
            // In this pass the data buffer is at binding 0 and the per-vector buffer at binding 1.
            dataBuffer.EnableBinding(0);
            _stdBuffer.EnableBinding(1);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(1, 1, 1);
            // The barrier makes the per-vector results visible before the second pass reads them.
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program1.Disable();

            _program2.Enable();
            // The bindings swap for the second program: the per-vector buffer moves to 0 and the
            // data buffer to 1.
            _stdBuffer.EnableBinding(0);
            dataBuffer.EnableBinding(1);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program2.Disable();
        }

        public void Dispose()
        {
            _stdBuffer?.Dispose();
            _program1?.Dispose();
            _program2?.Dispose();
        }
    }
}
