/*
 * Runs a chain of GPU compute passes over the caller's data buffer when WaveUseSWCompensation is
 * on. Init allocates scratch storage buffers and builds eleven compute programs, writing sizes and
 * a block-offset table into each shader header. Process runs program0 once, then gives bases 1 to
 * 3 each their own program1, program2, ComputeProgram3 and program4 pass. Bases 4 to SENSOR_COUNT
 * - 1 are handled together by the m variants, with one shared ComputeProgram3 pass. The passes
 * exchange results only through the shared buffers and binding indices, so Init must run before
 * Process.
 */
using System;
using System.Linq;
using ShaderCommonLibrary;
using OpenTK.Graphics.OpenGL;
using System.Reflection;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class WaveElimitationStage : StageBase
    {
        /// <summary>
        /// TIME1 is passed to _timepwg and sets the stride of _zaBuffer (VECTOR_COUNT * TIME1
        /// floats); it also goes into several shader headers, so changing it changes all of these
        /// together.
        /// </summary>
        const int TIME1 = 200;
        /// <summary>
        /// KAIN is the X extent of _kaipwg and sizes _kaiBuffer at two floats per (KAIN, vector)
        /// cell.
        /// </summary>
        const int KAIN = 50;

        private readonly MiraNeoLinearConstants _constants;

        /// <summary>
        /// Scratch buffers shared between passes; each pass attaches them by binding index, so the
        /// indices used in Process must agree with the shader sources.
        /// </summary>
        private StorageBufferObject _variableParamsBuffer;
        private StorageBufferObject _sBuffer;
        private StorageBufferObject _shBuffer;
        private StorageBufferObject _zaBuffer;
        private StorageBufferObject _zaStdBuffer;
        private StorageBufferObject _kaiBuffer;
        private StorageBufferObject _kaBuffer;

        /// <summary>
        /// The m variants serve bases 4 and up in batched dispatches, the plain ones serve bases 1
        /// to 3 one at a time, and programs 31 to 34 are shared by both.
        /// </summary>
        private ComputeShaderProgram _program0;
        private ComputeShaderProgram _program1;
        private ComputeShaderProgram _program1m;
        private ComputeShaderProgram _program2;
        private ComputeShaderProgram _program2m;
        private ComputeShaderProgram _program31;
        private ComputeShaderProgram _program32;
        private ComputeShaderProgram _program33;
        private ComputeShaderProgram _program34;
        private ComputeShaderProgram _program4;
        private ComputeShaderProgram _program4m;

        protected ProcessingWorkGroup1D _samplpwg;
        protected ProcessingWorkGroup1D _timepwg;
        protected ProcessingWorkGroup2D _kaipwg;

        /// <summary>
        /// Start offsets of consecutive blocks, one block per base, where the block for base b
        /// holds SENSOR_COUNT - b entries.
        /// </summary>
        private readonly int[] BASE_ONE_ASCANS;

        public WaveElimitationStage(MiraNeoLinearConstants constants)
        {
            _constants = constants;

            // Example with SENSOR_COUNT 5: the length is 4 and the entries are 0, 4 (0+5-1), 7
            // (4+5-2), 9 (7+5-3). SENSOR_COUNT must be at least 2, or the allocation or the write
            // to index 0 throws.
            BASE_ONE_ASCANS = new int[_constants.SENSOR_COUNT - 1];
            BASE_ONE_ASCANS[0] = 0;
            for (int i = 1; i < _constants.SENSOR_COUNT - 1; i++)
            {
                BASE_ONE_ASCANS[i] = BASE_ONE_ASCANS[i - 1] + _constants.SENSOR_COUNT - i;
            }
        }

        public override void Init()
        {
            // Runs the StageBase setup first, before any buffer or program is created.
            base.Init();

            // Each object is disposed before it is replaced, so a second Init does not keep the
            // previous GPU objects alive.
            _variableParamsBuffer?.Dispose();
            // A single float, bound alongside _shBuffer in program31 and again in program33.
            _variableParamsBuffer = StorageBufferObject.CreateFloat(1);

            _sBuffer?.Dispose();
            // One VECTOR_LENGTH row for each of the SENSOR_COUNT - 1 rows that program0 dispatches
            // along Y.
            _sBuffer = StorageBufferObject.CreateFloat((_constants.SENSOR_COUNT - 1) * _constants.VECTOR_LENGTH);

            _shBuffer?.Dispose();
            _shBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_LENGTH);

            _zaBuffer?.Dispose();
            // _zaStdBuffer and _kaBuffer hold one float per vector, matching the VECTOR_COUNT size
            // given to programs 32 and 34.
            _zaBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT * TIME1);

            _zaStdBuffer?.Dispose();
            _zaStdBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);

            _kaiBuffer?.Dispose();
            _kaiBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT * KAIN * 2);

            _kaBuffer?.Dispose();
            _kaBuffer = StorageBufferObject.CreateFloat(_constants.VECTOR_COUNT);





            // Size is what Create receives and Count is the number of groups passed to
            // DispatchCompute, so both are fixed here from the constants.
            _samplpwg = new ProcessingWorkGroup1D(_constants.VECTOR_LENGTH);
            CalculateWorkGroup(_samplpwg);

            _timepwg = new ProcessingWorkGroup1D(TIME1);
            CalculateWorkGroup(_timepwg);

            _kaipwg = new ProcessingWorkGroup2D(KAIN, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_kaipwg);



            // Shader text is read from the assembly running this code, and the defines are
            // prepended so that they come before the shader body.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string header;
            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define SENSOR_COUNT {_constants.SENSOR_COUNT}\n";
            // With SENSOR_COUNT 5 this line reads int ASCAN_OFFSET[4] = int[](0, 4, 7, 9); the
            // same table appears below under the name BASE_ONE_ASCANS.
            header += $"int ASCAN_OFFSET[{BASE_ONE_ASCANS.Length}] = int[]({string.Join(", ", BASE_ONE_ASCANS)});\n";
            header += ShaderSource(assembly, "sw_elim_0.comp");
            _program0?.Dispose();
            _program0 = ComputeShaderProgram.Create(header, _samplpwg.Size, 1, 1);

            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            // The appended .0 turns an integer SENSOR_STEP into a GLSL float literal, for example
            // 5 becomes 5.0.
            header += $"#define SENSOR_STEP {_constants.SENSOR_STEP}.0\n";
            header += ShaderSource(assembly, "sw_elim_1.comp");
            _program1?.Dispose();
            _program1 = ComputeShaderProgram.Create(header, _samplpwg.Size, 1, 1);

            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define SENSOR_STEP {_constants.SENSOR_STEP}.0\n";
            header += ShaderSource(assembly, "sw_elim_1m.comp");
            _program1m?.Dispose();
            _program1m = ComputeShaderProgram.Create(header, _samplpwg.Size, 1, 1);

            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define TIME1 {TIME1}\n";
            header += $"int BASE_ONE_ASCANS[{BASE_ONE_ASCANS.Length}] = int[]({string.Join(", ", BASE_ONE_ASCANS)});\n";
            header += ShaderSource(assembly, "sw_elim_2.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(header, _timepwg.Size, 1, 1);

            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define SENSOR_STEP {_constants.SENSOR_STEP}.0\n";
            header += $"#define TIME1 {TIME1}\n";
            header += $"int BASE_ONE_ASCANS[{BASE_ONE_ASCANS.Length}] = int[]({string.Join(", ", BASE_ONE_ASCANS)});\n";
            header += ShaderSource(assembly, "sw_elim_2m.comp");
            _program2m?.Dispose();
            _program2m = ComputeShaderProgram.Create(header, _timepwg.Size, 1, 1);



            // Defines shared by the four programs of ComputeProgram3.
            string common = "";
            common += $"#define TIME1 {TIME1}\n";
            common += $"#define KAIN {KAIN}\n";

            header = "";
            header += common;
            header += ShaderSource(assembly, "sw_elim_3_1.comp");
            _program31?.Dispose();
            // Created with 1, 1, 1 and later dispatched as a single group.
            _program31 = ComputeShaderProgram.Create(header, 1, 1, 1);

            header = "";
            header += common;
            header += ShaderSource(assembly, "sw_elim_3_2.comp");
            _program32?.Dispose();
            // One group whose size is VECTOR_COUNT, so VECTOR_COUNT must fit within the device's
            // compute work-group size limit; program34 relies on the same condition.
            _program32 = ComputeShaderProgram.Create(header, _constants.VECTOR_COUNT, 1, 1);

            header = "";
            header += common;
            header += ShaderSource(assembly, "sw_elim_3_3.comp");
            _program33?.Dispose();
            // Takes its shape from _kaipwg, which covers KAIN by VECTOR_COUNT.
            _program33 = ComputeShaderProgram.Create(header, _kaipwg.SizeX, _kaipwg.SizeY, 1);

            header = "";
            header += common;
            header += ShaderSource(assembly, "sw_elim_3_4.comp");
            _program34?.Dispose();
            _program34 = ComputeShaderProgram.Create(header, _constants.VECTOR_COUNT, 1, 1);



            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"int BASE_ONE_ASCANS[{BASE_ONE_ASCANS.Length}] = int[]({string.Join(", ", BASE_ONE_ASCANS)});\n";
            header += ShaderSource(assembly, "sw_elim_4.comp");
            _program4?.Dispose();
            _program4 = ComputeShaderProgram.Create(header, _timepwg.Size, 1, 1);

            header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define SENSOR_STEP {_constants.SENSOR_STEP}.0\n";
            header += $"int BASE_ONE_ASCANS[{BASE_ONE_ASCANS.Length}] = int[]({string.Join(", ", BASE_ONE_ASCANS)});\n";
            header += ShaderSource(assembly, "sw_elim_4m.comp");
            _program4m?.Dispose();
            _program4m = ComputeShaderProgram.Create(header, _timepwg.Size, 1, 1);
        }

        public void Process(StorageBufferObject dataBuffer, IWaveEStageParameters parameters)
        {
            // When compensation is off, nothing is dispatched and dataBuffer is left as it was.
            if (!parameters.WaveUseSWCompensation)
                return;

            // Float division: WaveSpeed 1500 and ADC 50,000,000 give 1,500,000 / 50,000,000 =
            // 0.03. An ADC frequency of zero yields infinity or NaN here instead of an exception.
            float speed = parameters.WaveSpeed * 1000.0f / parameters.WaveADCFrequency_Hz;
            // Integer arithmetic, multiplied before dividing: WaveDelay 10 at 50,000,000 Hz gives
            // 500,000,000 / 1,000,000 = 500. The product must fit in int.
            int delay = parameters.WaveDelay * parameters.WaveADCFrequency_Hz / 1000000;

            _program0.Enable();
            dataBuffer.EnableBinding(0);
            _sBuffer.EnableBinding(1);
            // Y spans the SENSOR_COUNT - 1 rows of _sBuffer.
            GL.DispatchCompute(_samplpwg.Count, _constants.SENSOR_COUNT - 1, 1);
            // program1 reads _sBuffer in every later pass, so program0's writes must complete
            // first.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program0.Disable();

            for (int BASE = 1; BASE <= 3; BASE++)
            {
                _program1.Enable();
                _program1.SetUniform("u_base", BASE);
                _program1.SetUniform("u_speed", speed);
                _program1.SetUniform("u_delay", delay);
                _sBuffer.EnableBinding(0);
                _shBuffer.EnableBinding(2);
                // Each BASE rewrites _shBuffer from _sBuffer.
                GL.DispatchCompute(_samplpwg.Count, 1, 1);

                _program2.Enable();
                _program2.SetUniform("u_base", BASE);
                dataBuffer.EnableBinding(0);
                _zaBuffer.EnableBinding(1);
                // program2 binds buffers that are disjoint from program1's, so one barrier after
                // both is enough. The Y count SENSOR_COUNT - BASE matches the size of this base's
                // block in the offset table.
                GL.DispatchCompute(_timepwg.Count, _constants.SENSOR_COUNT - 1 - (BASE - 1), 1);
                GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

                _program1.Disable();
                _program2.Disable();

                // Consumes the _shBuffer and _zaBuffer filled for this BASE and leaves the result
                // in _kaBuffer for program4.
                ComputeProgram3();

                _program4.Enable();
                _program4.SetUniform("u_base", BASE);
                _shBuffer.EnableBinding(0);
                _kaBuffer.EnableBinding(1);
                // program4 is the only pass in the loop that binds dataBuffer at index 2.
                dataBuffer.EnableBinding(2);
                GL.DispatchCompute(_timepwg.Count, _constants.SENSOR_COUNT - 1 - (BASE - 1), 1);
                GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
                _program4.Disable();
            }

            _program1m.Enable();
            _program1m.SetUniform("u_baseStart", 4);
            // The range 4 to SENSOR_COUNT - 1 is the same one that the two loops below walk one
            // base at a time.
            _program1m.SetUniform("u_baseEnd", _constants.SENSOR_COUNT - 1);
            _program1m.SetUniform("u_speed", speed);
            _program1m.SetUniform("u_delay", delay);
            _sBuffer.EnableBinding(0);
            _shBuffer.EnableBinding(2);
            GL.DispatchCompute(_samplpwg.Count, 1, 1);

            _program2m.Enable();
            _program2m.SetUniform("u_speed", speed);
            dataBuffer.EnableBinding(0);
            _zaBuffer.EnableBinding(1);
            // Example with SENSOR_COUNT 8: BASE takes the values 4 to 7 with Y counts 4, 3, 2, 1.
            // When SENSOR_COUNT is 4 or less, no dispatch occurs here, but program1m and
            // ComputeProgram3 still run.
            for (int BASE = 4; BASE < _constants.SENSOR_COUNT; BASE++)
            {
                _program2m.SetUniform("u_base", BASE);
                GL.DispatchCompute(_timepwg.Count, _constants.SENSOR_COUNT - 1 - (BASE - 1), 1);
            }
            // A single barrier after the loop covers every program1m and program2m dispatch before
            // ComputeProgram3 reads their buffers.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            _program1m.Disable();
            _program2m.Disable();

            // One ComputeProgram3 pass serves all batched bases together, unlike the per-base
            // calls above.
            ComputeProgram3();

            _program4m.Enable();
            _program4m.SetUniform("u_speed", speed);
            _shBuffer.EnableBinding(0);
            _kaBuffer.EnableBinding(1);
            dataBuffer.EnableBinding(2);
            for (int BASE = 4; BASE < _constants.SENSOR_COUNT; BASE++)
            {
                _program4m.SetUniform("u_base", BASE);
                GL.DispatchCompute(_timepwg.Count, _constants.SENSOR_COUNT - 1 - (BASE - 1), 1);
            }
            // Waits for every program4m dispatch before the method returns.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program4m.Disable();
        }

        /// <summary>
        /// Reduces _shBuffer and _zaBuffer into _kaBuffer in three barrier-separated steps.
        /// Programs 31 and 32 run first, then program33 binds all of their outputs together with
        /// _kaiBuffer, and finally program34 goes from _kaiBuffer to _kaBuffer. Reordering the
        /// steps or dropping a barrier lets a later step read results that are still being written.
        /// </summary>
        protected void ComputeProgram3()
        {
            _program31.Enable();
            _shBuffer.EnableBinding(0);
            _variableParamsBuffer.EnableBinding(1);
            GL.DispatchCompute(1, 1, 1);

            // program32 binds buffers that are disjoint from program31's, so both can be
            // dispatched before one shared barrier.
            _program32.Enable();
            _zaBuffer.EnableBinding(0);
            _zaStdBuffer.EnableBinding(1);
            GL.DispatchCompute(1, 1, 1);

            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            _program31.Disable();
            _program32.Disable();


            _program33.Enable();
            _zaBuffer.EnableBinding(0);
            _zaStdBuffer.EnableBinding(1);
            _shBuffer.EnableBinding(2);
            _variableParamsBuffer.EnableBinding(3);
            _kaiBuffer.EnableBinding(4);
            // One invocation per (KAIN, vector) cell of the _kaipwg grid.
            GL.DispatchCompute(_kaipwg.CountX, _kaipwg.CountY, 1);

            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program33.Disable();

            _program34.Enable();
            _kaiBuffer.EnableBinding(0);
            _kaBuffer.EnableBinding(1);
            // A single group of VECTOR_COUNT size, one invocation per entry of _kaBuffer.
            GL.DispatchCompute(1, 1, 1);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program34.Disable();
        }

        /// <summary>
        /// Every field is null-checked, so Dispose can be called before Init has run.
        /// </summary>
        public void Dispose()
        {
            _variableParamsBuffer?.Dispose();
            _sBuffer?.Dispose();
            _shBuffer?.Dispose();
            _zaBuffer?.Dispose();
            _zaStdBuffer?.Dispose();
            _kaiBuffer?.Dispose();
            _kaBuffer?.Dispose();

            _program0?.Dispose();
            _program1?.Dispose();
            _program1m?.Dispose();
            _program2?.Dispose();
            _program2m?.Dispose();
            _program31?.Dispose();
            _program32?.Dispose();
            _program33?.Dispose();
            _program34?.Dispose();
            _program4?.Dispose();
            _program4m?.Dispose();
        }
    }
}
