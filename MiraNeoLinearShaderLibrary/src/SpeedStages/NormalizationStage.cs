/*
 * Normalizes the data buffer in two dispatches. Pass 1 runs normalization_1.comp as a single work
 * group of VECTOR_COUNT invocations, with START_INDEX and RANGE compiled in, and writes one float
 * per vector into _stdBuffer. Pass 2 runs normalization_2.comp over the VECTOR_LENGTH *
 * VECTOR_COUNT grid, reading _stdBuffer and the data buffer. The barrier between the passes makes
 * the pass 1 results visible to pass 2.
 */
using OpenTK.Graphics.OpenGL;
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.SpeedStages
{
    public class NormalizationStage : StageBase
    {
        private MiraNeoLinearConstants _constants;
        private const int START_INDEX = 499; // constant
        private StorageBufferObject _stdBuffer;
        protected ComputeShaderProgram _program1;
        protected ComputeShaderProgram _program2;
        protected ProcessingWorkGroup2D _pwg;

        public NormalizationStage(MiraNeoLinearConstants _constants)
        {
            this._constants = _constants;
        }

        public override void Init()
        {
            base.Init();
            _stdBuffer?.Disable();
            // One float per vector, for example 28 floats with the 8-sensor preset.
            _stdBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);
            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg);

            Assembly asm = Assembly.GetExecutingAssembly();

            // With the presets, RANGE evaluates to 1024 - 499 = 525.
            string constantsPart1 =
            $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n" +
            $"#define START_INDEX {START_INDEX}\n" +
            $"#define RANGE {_constants.SIGNIFCANT_LENGTH - START_INDEX}\n" +
            ShaderSource(asm, "normalization_1.comp");
            _program1?.Dispose();
            // The local size is VECTOR_COUNT * 1 * 1, and Process dispatches exactly one group, so
            // there is one invocation per vector.
            _program1 = ComputeShaderProgram.Create(constantsPart1, _constants.VECTOR_COUNT, 1, 1);

            string constantsPart2 =
            $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n" +
            ShaderSource(asm, "normalization_2.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(constantsPart2, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject dataBuffer)
        {
            // Pass 1
            _program1.Enable();
            dataBuffer.EnableBinding(0);
            _stdBuffer.EnableBinding(1);
            GL.DispatchCompute(1, 1, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass! (b) #
            _program1.Disable();

            // Pass 2
            _program2.Enable();
            // The binding points differ from pass 1: _stdBuffer moves to 0 and the data buffer to
            // 1.
            _stdBuffer.EnableBinding(0);
            dataBuffer.EnableBinding(1);
            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass! (c) #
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
