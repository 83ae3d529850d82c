/*
 * Converts an input buffer into an output buffer in two compute passes and reports whether an
 * overflow was flagged. The first pass runs once per vector with the input and a
 * one-float-per-vector _sumBuffer bound. The second runs over all VECTOR_LENGTH by VECTOR_COUNT
 * samples with the input, sums, output and a one-int flag buffer bound to slots 0 to 3. Process
 * resets that flag before the passes and reads it back after them, so each call reports only its
 * own run. Init must run before Process.
 */
using System;
using System.Linq;

using System.Reflection;

using OpenTK.Graphics.OpenGL;

using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public class PreparationStage : StageBase
    {
        /// <summary>
        /// Passed to the first shader as RANGE.
        /// </summary>
        private const int CONST_RANGE = 1024;

        private MiraNeoMatrixConstants _constants = null;

        protected StorageBufferObject _sumBuffer = null;

        protected StorageBufferObject _ovfBuffer = null;

        // shader compute program
        protected ComputeShaderProgram _program1 = null;
        protected ComputeShaderProgram _program2 = null;

        // sizes for work group calculations
        protected ProcessingWorkGroup1D _pwg1 = null;
        protected ProcessingWorkGroup2D _pwg2 = null;

        // this cells are used to clear
        protected int[] _emptyOvfData = null;

        public PreparationStage(MiraNeoMatrixConstants constants)
        {
            _constants = constants;

            // A single zero, since new int arrays start zeroed; it is uploaded before each run to
            // reset the overflow flag.
            _emptyOvfData = new int[1];
        }

        public override void Init()
        {
            base.Init();

            // sum buffer
            _sumBuffer?.Dispose();
            _sumBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);

            // overflow buffer
            _ovfBuffer?.Dispose();
            // One int used as the overflow flag that the second shader can raise.
            _ovfBuffer = StorageBufferObject.CreateInt(1);

            // buffers sizes
            _pwg1 = new ProcessingWorkGroup1D(_constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg1);

            _pwg2 = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg2);

            // create shader source
            Assembly assembly = Assembly.GetExecutingAssembly();

            string header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define RANGE {CONST_RANGE}\n";
            header += ShaderSource(assembly, "preparation_1.comp");

            // create compute program
            _program1?.Dispose();

            _program1 = ComputeShaderProgram.Create(
                header,
                _pwg1.Size,
                1, 1);

            // create shader source
            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            // INPUT_LEVEL is taken from INPUT_DATA_LEVEL at compile time, so changing that
            // constant needs Init again.
            header += $"#define INPUT_LEVEL {_constants.INPUT_DATA_LEVEL}\n";
            header += ShaderSource(assembly, "preparation_2.comp");

            // create compute program
            _program2?.Dispose();

            _program2 = ComputeShaderProgram.Create(
                header,
                _pwg2.SizeX, _pwg2.SizeY,
                1);
        }

        /// <summary>
        /// The caller owns inputBuffer and outputBuffer; this stage only binds them and never
        /// disposes them. bOverflow is set from the flag read back after both passes.
        /// </summary>
        public void Process(StorageBufferObject inputBuffer, StorageBufferObject outputBuffer, out bool bOverflow)
        {
            // clear overflow flag
            _ovfBuffer.Update(_emptyOvfData);

            // calculate sums
            _program1.Enable();

            inputBuffer.EnableBinding(0);
            _sumBuffer.EnableBinding(1);

            GL.DispatchCompute(_pwg1.Count, 1, 1);
            // The sums must be complete before the second pass reads them, which this barrier
            // ensures.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            _program1.Disable();


            // normalize impulse responce
            _program2.Enable();

            inputBuffer.EnableBinding(0);
            _sumBuffer.EnableBinding(1);
            outputBuffer.EnableBinding(2);
            _ovfBuffer.EnableBinding(3);

            GL.DispatchCompute(_pwg2.CountX, _pwg2.CountY, 1);
            // This makes the second pass's writes, including the flag, visible before the
            // read-back below.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            _program2.Disable();

            // read overflow
            int[] ovf = _ovfBuffer.ReadInts(0, 1);
            // Any positive value counts as overflow. A zero, as written by the reset above, means
            // none was flagged.
            bOverflow = ovf[0] > 0;
        }


        public void Dispose()
        {
            _sumBuffer?.Dispose();

            // overflow buffer
            _ovfBuffer?.Dispose();

            // shader compute program
            _program1?.Dispose();
            _program2?.Dispose();
        }
    }
}
