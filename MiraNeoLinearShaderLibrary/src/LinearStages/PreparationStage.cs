/*
 * Prepares raw input on the GPU in two passes, writing an output buffer and an overflow buffer.
 * Init allocates _sumBuffer with one float per vector and compiles two programs from embedded
 * shader text, with constants prepended as #define lines. Process must come after Init. The first
 * pass runs as a single group of VECTOR_COUNT invocations and fills _sumBuffer from the input. The
 * second pass covers the VECTOR_LENGTH x VECTOR_COUNT grid, reads both the input and _sumBuffer,
 * and writes bindings 2 and 3.
 */
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class PreparationStage : StageBase
    {
        /// <summary>
        /// Passed to the first shader as RANGE. It stays fixed at 1024 whatever VECTOR_LENGTH is.
        /// </summary>
        private const int CONST_RANGE = 1024;

        private MiraNeoLinearConstants _constants;

        protected StorageBufferObject _sumBuffer;

        protected ComputeShaderProgram _program1;
        protected ComputeShaderProgram _program2;
        protected ProcessingWorkGroup2D _pwg;

        public PreparationStage(MiraNeoLinearConstants constants)
        {
            _constants = constants;
        }

        public override void Init()
        {
            base.Init();

            _sumBuffer?.Disable();
            _sumBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);

            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg);

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string shaderSource = "";
            shaderSource += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            shaderSource += $"#define RANGE {CONST_RANGE}\n";
            shaderSource += ShaderSource(currentAssembly, "preparation_1.comp");
            _program1?.Dispose();
            _program1 = ComputeShaderProgram.Create(shaderSource, _constants.VECTOR_COUNT, 1, 1);

            shaderSource = "";
            shaderSource += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            // The input level is compiled into the shader, so a changed INPUT_DATA_LEVEL takes
            // effect only after Init runs again.
            shaderSource += $"#define INPUT_LEVEL {_constants.INPUT_DATA_LEVEL}\n";
            shaderSource += ShaderSource(currentAssembly, "preparation_2.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(shaderSource, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject inputBuffer, StorageBufferObject outputBuffer, StorageBufferObject overflowBuffer)
        {
            _program1.Enable();
            inputBuffer.EnableBinding(0);
            _sumBuffer.EnableBinding(1);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(1, 1, 1);
            // The second pass reads _sumBuffer, so the barrier must separate the two dispatches.
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program1.Disable();


            _program2.Enable();
            // The input stays at binding 0 in both passes, and _sumBuffer stays at binding 1.
            inputBuffer.EnableBinding(0);
            _sumBuffer.EnableBinding(1);
            outputBuffer.EnableBinding(2);
            overflowBuffer.EnableBinding(3);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program2.Disable();
        }

        public void Dispose()
        {
            _sumBuffer?.Dispose();
            _program1?.Dispose();
            _program2?.Dispose();
        }
    }
}
