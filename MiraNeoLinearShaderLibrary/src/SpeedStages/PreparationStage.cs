/*
 * Prepares the input for the speed chain in two dispatches. Pass 1 runs preparation_1.comp as one
 * work group of VECTOR_COUNT invocations, with RANGE compiled in, and writes one float per vector
 * into _sumBuffer. Pass 2 runs preparation_3.comp over the VECTOR_LENGTH * VECTOR_COUNT grid,
 * reading the input and _sumBuffer and writing outputBuffer. The barrier after each pass makes its
 * writes visible to the next reader.
 */
using OpenTK.Graphics.OpenGL;
using System.Reflection;
using ShaderCommonLibrary;
using MiraNeoLinearShaderLibrary;

namespace MiraNeoLinearShaderLibrary.SpeedStages
{
    public class PreparationStage : StageBase
    {
        private MiraNeoLinearConstants _constants;
        protected StorageBufferObject _sumBuffer;
        protected ComputeShaderProgram _program1;
        protected ComputeShaderProgram _program2;
        protected ProcessingWorkGroup2D _pwg;

        public PreparationStage(MiraNeoLinearConstants _constants)
        {
            this._constants = _constants;
        }

        public override void Init()
        {
            base.Init();
            _sumBuffer?.Disable();
            // One float per vector, for example 120 floats with the 16-sensor preset.
            _sumBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);
            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg);

            Assembly asm = Assembly.GetExecutingAssembly();

            // RANGE is SIGNIFCANT_LENGTH itself, which is 1024 in both presets.
            string constantsPart1 =
            $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n" +
            $"#define RANGE {_constants.SIGNIFCANT_LENGTH}\n" +
            ShaderSource(asm, "preparation_1.comp");
            _program1?.Dispose();
            // The local size is VECTOR_COUNT * 1 * 1, matching the single group that Process
            // dispatches, so there is one invocation per vector.
            _program1 = ComputeShaderProgram.Create(constantsPart1, _constants.VECTOR_COUNT, 1, 1);

            string constantsPart2 =
            $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n" +
            ShaderSource(asm, "preparation_3.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(constantsPart2, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject inputBuffer, StorageBufferObject outputBuffer)
        {
            // Pass 1
            _program1.Enable();
            inputBuffer.EnableBinding(0);
            _sumBuffer.EnableBinding(1);
            GL.DispatchCompute(1, 1, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass! (a) #
            _program1.Disable();

            // Pass 2
            _program2.Enable();
            inputBuffer.EnableBinding(0);
            _sumBuffer.EnableBinding(1);
            // Pass 2 reads the input at binding 0 and the per-vector values at binding 1, and
            // writes its result at binding 2.
            outputBuffer.EnableBinding(2);
            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass! (c) #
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
