/*
 * Runs a two-pass compute pipeline over a data buffer holding VECTOR_COUNT vectors of
 * VECTOR_LENGTH samples each. Init allocates one float per vector in _stdBuffer and compiles two
 * programs from embedded shader sources, with the constants prepended as #define lines. Process
 * then dispatches the first program once per vector with the data and _stdBuffer bound, and the
 * second over every sample with the two buffers bound in swapped slots. Init must run before
 * Process. Calling Init again disposes and rebuilds the buffer and both programs.
 */
using System;
using System.Linq;

using System.Reflection;

using OpenTK.Graphics.OpenGL;

using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public class NormalizationStage : StageBase
    {
        /// <summary>
        /// The first shader receives START_INDEX and RANGE = END_INDEX - START_INDEX, here 1024 -
        /// 499 = 525.
        /// </summary>
        private const int START_INDEX = 499;
        private const int END_INDEX = 1024;

        private MiraNeoMatrixConstants _constants = null;

        private StorageBufferObject _stdBuffer = null;

        // shader compute program
        protected ComputeShaderProgram _program1 = null;

        protected ComputeShaderProgram _program2 = null;

        // sizes for work group calculations
        protected ProcessingWorkGroup1D _pwg1 = null;

        protected ProcessingWorkGroup2D _pwg2 = null;

        public NormalizationStage(MiraNeoMatrixConstants constants)
        {
            _constants = constants;
        }

        public override void Init()
        {
            base.Init();

            // std buffer
            _stdBuffer?.Dispose();
            // One float per vector, filled by the first dispatch in Process and bound again for
            // the second.
            _stdBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);

            // buffers sizes
            _pwg1 = new ProcessingWorkGroup1D(_constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg1);

            _pwg2 = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            // A 2D grid of VECTOR_LENGTH by VECTOR_COUNT covers every sample of every vector in
            // the second pass.
            CalculateWorkGroup(_pwg2);

            // create shader source
            Assembly assembly = Assembly.GetExecutingAssembly();

            string header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define START_INDEX {START_INDEX}\n";
            header += $"#define RANGE {END_INDEX - START_INDEX}\n";
            header += ShaderSource(assembly, "normalization_1.comp");

            // create compute program
            _program1?.Dispose();

            // The local size compiled here and the _pwg1.Count used by Process both come from
            // _pwg1. They therefore stay consistent only while both are rebuilt together, as Init
            // does.
            _program1 = ComputeShaderProgram.Create(
                header,
                _pwg1.Size,
                1, 1);


            // create shader source
            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += ShaderSource(assembly, "normalization_2.comp");

            // create compute program
            _program2?.Dispose();

            _program2 = ComputeShaderProgram.Create(
                header,
                _pwg2.SizeX, _pwg2.SizeY,
                1);
        }

        public void Process(StorageBufferObject dataBuffer)
        {
            // calculate std
            _program1.Enable();

            dataBuffer.EnableBinding(0);
            _stdBuffer.EnableBinding(1);

            GL.DispatchCompute(_pwg1.Count, 1, 1);
            // The barrier makes the first pass's storage writes visible before the second pass
            // runs; without it the second dispatch could read stale per-vector values.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            _program1.Disable();


            // normalize impulse responce
            _program2.Enable();

            // Slots are swapped relative to the first pass, with the per-vector buffer at 0 and
            // the data at 1. Any change here must match the binding declarations in
            // normalization_2.comp.
            _stdBuffer.EnableBinding(0);
            dataBuffer.EnableBinding(1);

            GL.DispatchCompute(_pwg2.CountX, _pwg2.CountY, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            _program2.Disable();
            
        }

        public void Dispose()
        {
            // Releases the GPU objects this stage created; dataBuffer belongs to the caller and is
            // not touched.
            _stdBuffer?.Dispose();

            // shader compute program
            _program1?.Dispose();
            _program2?.Dispose();
        }
    }
}
