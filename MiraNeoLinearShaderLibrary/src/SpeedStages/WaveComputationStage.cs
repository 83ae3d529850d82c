/*
 * Derives a speed and a delay from the normalized data in three GPU passes and a CPU finish. Pass
 * 1 (sw_elim_0.comp, with the ASCAN_OFFSET table compiled in) writes SENSOR_COUNT - 1 rows of
 * VECTOR_LENGTH floats into _sBuffer. Pass 2 (sw_comp_1.comp) writes one int per row into
 * _nBuffer. Pass 3 (sw_comp_2.comp) writes SENSOR_COUNT - 2 floats into _vBuffer from _nBuffer.
 * Compute then takes the median of the _vBuffer values, clamps it, and combines it with the first
 * _nBuffer entry to produce integer results.
 */
using System;
using OpenTK.Graphics.OpenGL;
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.SpeedStages
{
    public class WaveComputationStage : StageBase
    {
        private MiraNeoLinearConstants _constants;

        // buffers
        private StorageBufferObject _sBuffer;
        private StorageBufferObject _nBuffer;
        private StorageBufferObject _vBuffer;

        // programs
        private ComputeShaderProgram _program1;
        private ComputeShaderProgram _program2;
        private ComputeShaderProgram _program3;
        protected ProcessingWorkGroup1D _samplpwg;

        /// <summary>
        /// Start offsets of successive vector groups whose sizes shrink by one, from SENSOR_COUNT -
        /// 1 downward. The last offset equals VECTOR_COUNT - 1.
        /// </summary>
        readonly int[] BASE_ONE_ASCANS;
        readonly int TIME = 256;

        public WaveComputationStage(MiraNeoLinearConstants _constants)
        {
            this._constants = _constants;

            // SENSOR_COUNT must be at least 2, or this allocation or the write to index 0 throws.
            // For 8 sensors, the loop adds 7, 6, 5, 4, 3 and 2, giving [0, 7, 13, 18, 22, 25, 27].
            BASE_ONE_ASCANS = new int[_constants.SENSOR_COUNT - 1];
            BASE_ONE_ASCANS[0] = 0;
            for (int i = 1; i < _constants.SENSOR_COUNT - 1; ++i)
            {
                BASE_ONE_ASCANS[i] = BASE_ONE_ASCANS[i - 1] + _constants.SENSOR_COUNT - i;
            }
        }

        public override void Init()
        {
            base.Init();

            _sBuffer?.Dispose();
            _sBuffer = StorageBufferObject.CreateFloat((_constants.SENSOR_COUNT - 1) * _constants.VECTOR_LENGTH);
            _nBuffer?.Dispose();
            _nBuffer = StorageBufferObject.CreateInt(_constants.SENSOR_COUNT - 1);
            _vBuffer?.Dispose();
            _vBuffer = StorageBufferObject.CreateFloat(_constants.SENSOR_COUNT - 2);
            
            _samplpwg = new ProcessingWorkGroup1D(_constants.VECTOR_LENGTH);
            CalculateWorkGroup(_samplpwg);

            Assembly asm = Assembly.GetExecutingAssembly();

            // For 8 sensors, the table is emitted as the GLSL line int ASCAN_OFFSET[7] = int[](0,
            // 7, 13, 18, 22, 25, 27);
            string constantsPart1 =
            $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n" +
            $"#define SENSOR_COUNT {_constants.SENSOR_COUNT}\n" +
            $"int ASCAN_OFFSET[{BASE_ONE_ASCANS.Length}] = int[]({string.Join(", ", BASE_ONE_ASCANS)});\n" +
            ShaderSource(asm, "sw_elim_0.comp");
            _program1?.Dispose();
            _program1 = ComputeShaderProgram.Create(constantsPart1, _samplpwg.Size, 1, 1);

            string constantsPart2 =
            $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n" +
            $"#define TIME {TIME}\n" +
            ShaderSource(asm, "sw_comp_1.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(constantsPart2, 1, 1, 1);

            // The ".0" suffix makes the value a float literal in GLSL, for example 25.0.
            string constantsPart3 =
            $"#define SENSOR_STEP {_constants.SENSOR_STEP}.0\n" +
            ShaderSource(asm, "sw_comp_2.comp");
            _program3?.Dispose();
            _program3 = ComputeShaderProgram.Create(constantsPart3, 1, 1, 1);
        }

        public void Process(StorageBufferObject inputBuffer, IWaveCStageParameters parameters, out int measuredSpeed, out int measuredDelay)
        {
            // Pass 1
            _program1.Enable();
            inputBuffer.EnableBinding(0);
            _sBuffer.EnableBinding(1);
            // The x dimension covers the sample groups of one vector, and y gives one row per
            // ASCAN_OFFSET entry.
            GL.DispatchCompute(_samplpwg.Count, _constants.SENSOR_COUNT - 1, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass! (a) #
            _program1.Disable();

            // Pass 2
            _program2.Enable();
            _sBuffer.EnableBinding(0);
            _nBuffer.EnableBinding(1);
            GL.DispatchCompute(_constants.SENSOR_COUNT - 1, 1, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass! (b) #
            _program2.Disable();

            // Pass 3
            _program3.Enable();
            _nBuffer.EnableBinding(0);
            _vBuffer.EnableBinding(1);
            GL.DispatchCompute(_constants.SENSOR_COUNT - 2, 1, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass! (c) #
            _program3.Disable();

            // Complete on CPU
            float[] V = _vBuffer.ReadFloats();
            // Only the first int is read, and it becomes n0 in Compute.
            int[] N = _nBuffer.ReadInts(0, 1);
            
            Compute(V, N[0], parameters.WaveADCFrequency_Hz, out measuredSpeed, out measuredDelay);
        }

        protected void Compute(float[] V, int n0, float adcFrequency, out int measuredSpeed, out int measuredDelay)
        {
            // Sorts V in place so the median can be taken by index.
            Array.Sort(V);

            float median = 0;
            // The count comes from SENSOR_COUNT - 2, the size of _vBuffer. For 8 sensors, 6 is
            // even, so the median is (V[2] + V[3]) / 2. An odd count of 7 would use V[3].
            // SENSOR_COUNT must be at least 3.
            int len = _constants.SENSOR_COUNT - 2;
            if (len % 2 == 0)
            {
                len /= 2;
                median = (V[len - 1] + V[len]) / 2;
            }
            else
            {
                len = (len - 1) / 2;
                median = V[len];
            }

            // Rounds to two decimals; for example, 2.3456 becomes (int)(234.56 + 0.5) / 100 =
            // 2.35.
            median = (int)(median * 100 + 0.5f) / 100.0f;

            // ---------------
            // Clamping
            // ---------------
            float velocity = median;
            // Converts the bounds to the same per-sample scale as the median. The int product is
            // divided by a float, so with adcFrequency = 50,000,000 the bounds are 0.02 and 0.2.
            float velocityMin = _constants.VELOCITY_MIN * 1000 / adcFrequency;
            float velocityMax = _constants.VELOCITY_MAX * 1000 / adcFrequency;
            if (velocity < velocityMin)
            {
                velocity = velocityMin;
            }

            if (velocity > velocityMax)
            {
                velocity = velocityMax;
            }

            // Rounding
            float n = n0 - _constants.SENSOR_STEP / velocity;
            float v = velocity * adcFrequency / 1000;
            float t = n / adcFrequency * 1000000;

            // Adding 0.5 before the int cast rounds non-negative values to the nearest integer.
            measuredSpeed = (int)(v + 0.5f);
            measuredDelay = (int)(t + 0.5f);
        }

        public void Dispose()
        {
            _sBuffer?.Dispose();
            _nBuffer?.Dispose();
            _vBuffer?.Dispose();
            _program1?.Dispose();
            _program2?.Dispose();
            _program3?.Dispose();
        }
    }
}
