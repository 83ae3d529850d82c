/*
 * Runs a seven-pass compute-shader pipeline. It reads a caller's data buffer, fills intermediate
 * GPU storage buffers, and lets the last pass write back into that same buffer. Init must run
 * first. It uploads a table that maps each grid offset and transmitter sensor to the indices of
 * in-grid receivers at that offset. It also allocates the intermediate buffers, sizes a work group
 * for each pass and compiles each shader with its sizes prepended as #define lines. Process turns
 * wave speed, ADC frequency and sensor step into a sample count, binds each pass's buffers and
 * dispatches the passes in order, with barriers where one pass depends on another.
 */
using System;
using System.Linq;
using System.Reflection;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public class WaveEliminationStage : StageBase
    {
        /// <summary>
        /// Sets the depth of each za item (ZA_ITEM_SIZE = VECTOR_COUNT * TIME1), the length of
        /// _emptyZaData and the x extent of passes 2 and 7, so one change here resizes buffers and
        /// shader defines together.
        /// </summary>
        private const int TIME1 = 200;
        /// <summary>
        /// The x extent of pass 5 and the depth of each mp item; the mp buffer holds two items of
        /// VECTOR_COUNT * KAIN floats per sensor.
        /// </summary>
        private const int KAIN = 50;
        private const int DELAY = 50;
        /// <summary>
        /// Reaches pass 1 only, as a compile-time #define, so a new value takes effect only after
        /// Init recompiles the shaders.
        /// </summary>
        private const int TIME2 = 99;

        /// <summary>
        /// The index arithmetic numbers sensors up to SENSOR_COUNT_X * SENSOR_COUNT_Y, so
        /// SENSOR_COUNT must be at least that product for the table and buffers to be large enough.
        /// </summary>
        private readonly MiraNeoMatrixConstants _constants;

        /// <summary>
        /// Integer table from GenerateBaseIndices, bound in passes 1, 2 and 7.
        /// </summary>
        private StorageBufferObject _baseIndBuffer;
        /// <summary>
        /// sh is bound in pass 1 and again in passes 4, 5 and 7. za is bound in 2, then 3 and 5.
        /// dza and dus are bound in 3 and 4, then 5. mp is bound in 5, then 6. ka is bound in 6,
        /// then 7.
        /// </summary>
        private StorageBufferObject _shBuffer;
        private StorageBufferObject _zaBuffer;
        private StorageBufferObject _dzaBuffer;
        private StorageBufferObject _dusBuffer;
        private StorageBufferObject _mpBuffer;
        private StorageBufferObject _kaBuffer;

        private ComputeShaderProgram _program1;
        private ComputeShaderProgram _program2;
        private ComputeShaderProgram _program3;
        private ComputeShaderProgram _program4;
        private ComputeShaderProgram _program5;
        private ComputeShaderProgram _program6;
        private ComputeShaderProgram _program7;

        /// <summary>
        /// One group per pass: its Size values become the shader's local size in Create, and its
        /// Count values become the DispatchCompute grid.
        /// </summary>
        protected ProcessingWorkGroup2D _p1pwg;
        protected ProcessingWorkGroup2D _p2pwg;
        protected ProcessingWorkGroup2D _p3pwg;
        protected ProcessingWorkGroup1D _p4pwg;
        protected ProcessingWorkGroup2D _p5pwg;
        protected ProcessingWorkGroup2D _p6pwg;
        protected ProcessingWorkGroup2D _p7pwg;

        /// <summary>
        /// Zeros with exactly the length of _zaBuffer; allocated once and uploaded at the start of
        /// every Process call.
        /// </summary>
        protected float[] _emptyZaData;

        /// <summary>
        /// Creates no GPU objects; those appear only when Init runs.
        /// </summary>
        public WaveEliminationStage(MiraNeoMatrixConstants constants)
        {
            _constants = constants;
            _emptyZaData = new float[_constants.SENSOR_COUNT * _constants.VECTOR_COUNT * TIME1];
        }

        /// <summary>
        /// Lays out one block of SENSOR_COUNT * 4 ints per grid offset (bx, by), as block number by
        /// * SENSOR_COUNT_X + bx. Each block holds four slots per transmitter sensor. Every slot
        /// starts at 0 and is filled only for a receiver inside the grid.
        /// </summary>
        protected int[] GenerateBaseIndices()
        {
            int sX = _constants.SENSOR_COUNT_X;
            int sY = _constants.SENSOR_COUNT_Y;
            int sc = _constants.SENSOR_COUNT;
            int[] baseInd = new int[sc * sc * 4];
            for (int j = 0; j < sY; j++)
            {
                for (int i = 0; i < sX; i++)
                {
                    // With a 3x2 grid and SENSOR_COUNT 6, offset (1, 0) is block 1, starting at 1
                    // * 6 * 4 = 24.
                    int baseIoffset = (j * sX + i) * sc * 4;
                    CreateBase(baseInd, baseIoffset, i, j);
                }
            }

            return baseInd;
        }

        /// <summary>
        /// Tries the mirrored receivers of every transmitter. Both components non-zero gives four
        /// diagonal directions; one non-zero gives two; the (0, 0) block stays all zero.
        /// </summary>
        private void CreateBase(int[] baseInd, int baseIoffset, int bx, int by)
        {
            for (int tx = 0; tx < _constants.SENSOR_COUNT_X; tx++)
            {
                for (int ty = 0; ty < _constants.SENSOR_COUNT_Y; ty++)
                {
                    if (bx != 0 && by != 0)
                    {
                        CheckBase(baseInd, baseIoffset, tx, ty, tx + bx, ty + by, 0);
                        CheckBase(baseInd, baseIoffset, tx, ty, tx + bx, ty - by, 1);
                        CheckBase(baseInd, baseIoffset, tx, ty, tx - bx, ty + by, 2);
                        CheckBase(baseInd, baseIoffset, tx, ty, tx - bx, ty - by, 3);
                    }
                    else if (by != 0)
                    {
                        // Axis offsets fill only slots 0 and 1, so slots 2 and 3 of these blocks
                        // stay 0.
                        CheckBase(baseInd, baseIoffset, tx, ty, tx, ty + by, 0);
                        CheckBase(baseInd, baseIoffset, tx, ty, tx, ty - by, 1);
                    }
                    else if (bx != 0)
                    {
                        CheckBase(baseInd, baseIoffset, tx, ty, tx + bx, ty, 0);
                        CheckBase(baseInd, baseIoffset, tx, ty, tx - bx, ty, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Writes txSensorNum * SENSOR_COUNT + rxSensorNum + 1, so a real pair never stores 0 and
        /// untouched slots keep meaning "no receiver". In the 3x2 example, transmitter (0, 0) with
        /// receiver (1, 0) in slot 0 writes 0 * 6 + 1 + 1 = 2 at index 24. Its slot 1 target (-1,
        /// 0) is outside the grid, so that slot stays 0.
        /// </summary>
        private void CheckBase(int[] baseInd, int offset, int txX, int txY, int rxX, int rxY, int ind)
        {
            int sX = _constants.SENSOR_COUNT_X;
            int sY = _constants.SENSOR_COUNT_Y;
            int sc = _constants.SENSOR_COUNT;
            if (0 <= rxX && rxX < sX && 0 <= rxY && rxY < sY)
            {
                // Sensors are numbered row by row, x fastest.
                int txSensorNum = txY * sX + txX;
                int rxSensorNum = rxY * sX + rxX;
                baseInd[offset + txSensorNum * 4 + ind] = txSensorNum * sc + rxSensorNum + 1;
            }
        }

        /// <summary>
        /// Can be called again: the intermediate buffers and the programs from an earlier call are
        /// disposed before being replaced. Process uses every object created here.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _baseIndBuffer?.Disable();
            _baseIndBuffer = StorageBufferObject.CreateConstantInt(GenerateBaseIndices());

            _shBuffer?.Dispose();
            _shBuffer = StorageBufferObject.CreateFloat(_constants.SENSOR_COUNT * _constants.VECTOR_LENGTH);
            _zaBuffer?.Dispose();
            _zaBuffer = StorageBufferObject.CreateFloat(_constants.SENSOR_COUNT * _constants.VECTOR_COUNT * TIME1);
            _dzaBuffer?.Dispose();
            _dzaBuffer = StorageBufferObject.CreateFloat(_constants.SENSOR_COUNT * _constants.VECTOR_COUNT);
            _dusBuffer?.Dispose();
            _dusBuffer = StorageBufferObject.CreateFloat(_constants.SENSOR_COUNT);
            _mpBuffer?.Dispose();
            _mpBuffer = StorageBufferObject.CreateFloat(_constants.SENSOR_COUNT * _constants.VECTOR_COUNT * KAIN * 2);
            _kaBuffer?.Dispose();
            _kaBuffer = StorageBufferObject.CreateFloat(_constants.SENSOR_COUNT * _constants.VECTOR_COUNT);

            // Pass 1 covers VECTOR_LENGTH by SENSOR_COUNT. Passes 2 and 7 cover TIME1 by
            // SENSOR_COUNT * 4, and passes 3 and 6 cover VECTOR_COUNT by SENSOR_COUNT. Pass 5
            // covers KAIN by VECTOR_COUNT. Passes 2, 5 and 7 add SENSOR_COUNT in z at dispatch.
            _p1pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.SENSOR_COUNT);
            CalculateWorkGroup(_p1pwg);

            _p2pwg = new ProcessingWorkGroup2D(TIME1, _constants.SENSOR_COUNT * 4);
            CalculateWorkGroup(_p2pwg);

            _p3pwg = new ProcessingWorkGroup2D(_constants.VECTOR_COUNT, _constants.SENSOR_COUNT);
            CalculateWorkGroup(_p3pwg);

            _p4pwg = new ProcessingWorkGroup1D(_constants.SENSOR_COUNT);
            CalculateWorkGroup(_p4pwg);

            _p5pwg = new ProcessingWorkGroup2D(KAIN, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_p5pwg);

            _p6pwg = new ProcessingWorkGroup2D(_constants.VECTOR_COUNT, _constants.SENSOR_COUNT);
            CalculateWorkGroup(_p6pwg);

            _p7pwg = new ProcessingWorkGroup2D(TIME1, _constants.SENSOR_COUNT * 4);
            CalculateWorkGroup(_p7pwg);

            // Sources come from this assembly, each behind the defines it indexes with;
            // BASE_ITEM_SIZE = SENSOR_COUNT * 4 equals the block length of the base index table.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string shaderHeader = "";
            shaderHeader += string.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += string.Format("#define BASE_ITEM_SIZE {0}\n", _constants.SENSOR_COUNT * 4);
            shaderHeader += string.Format("#define TIME2 {0}\n", TIME2);
            _program1?.Dispose();
            _program1 = ComputeShaderProgram.Create(shaderHeader + ShaderSource(assembly, "sw_elim_1.comp"), _p1pwg.SizeX, _p1pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += string.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += string.Format("#define BASE_ITEM_SIZE {0}\n", _constants.SENSOR_COUNT * 4);
            shaderHeader += string.Format("#define TIME1 {0}\n", TIME1);
            shaderHeader += string.Format("#define ZA_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * TIME1);
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(shaderHeader + ShaderSource(assembly, "sw_elim_2.comp"), _p2pwg.SizeX, _p2pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += string.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += string.Format("#define TIME1 {0}\n", TIME1);
            shaderHeader += string.Format("#define ZA_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * TIME1);
            _program3?.Dispose();
            _program3 = ComputeShaderProgram.Create(shaderHeader + ShaderSource(assembly, "sw_elim_3.comp"), _p3pwg.SizeX, _p3pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += string.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += string.Format("#define TIME1 {0}\n", TIME1);
            _program4?.Dispose();
            // Pass 4 is one-dimensional, so its local size is Size by 1 by 1.
            _program4 = ComputeShaderProgram.Create(shaderHeader + ShaderSource(assembly, "sw_elim_4.comp"), _p4pwg.Size, 1, 1);

            shaderHeader = "";
            shaderHeader += string.Format("#define TIME1 {0}\n", TIME1);
            shaderHeader += string.Format("#define KAIN {0}\n", KAIN);
            shaderHeader += string.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += string.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += string.Format("#define ZA_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * TIME1);
            shaderHeader += string.Format("#define MP_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * KAIN);
            _program5?.Dispose();
            _program5 = ComputeShaderProgram.Create(shaderHeader + ShaderSource(assembly, "sw_elim_5.comp"), _p5pwg.SizeX, _p5pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += string.Format("#define KAIN {0}\n", KAIN);
            shaderHeader += string.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += string.Format("#define MP_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * KAIN);
            _program6?.Dispose();
            _program6 = ComputeShaderProgram.Create(shaderHeader + ShaderSource(assembly, "sw_elim_6.comp"), _p6pwg.SizeX, _p6pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += string.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += string.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += string.Format("#define BASE_ITEM_SIZE {0}\n", _constants.SENSOR_COUNT * 4);
            _program7?.Dispose();
            _program7 = ComputeShaderProgram.Create(shaderHeader + ShaderSource(assembly, "sw_elim_7.comp"), _p7pwg.SizeX, _p7pwg.SizeY, 1);
        }

        /// <summary>
        /// Leaves dataBuffer untouched when compensation is off. Otherwise each pass uses the
        /// bindings set just before its dispatch, and those binding numbers must match the storage
        /// block bindings in its shader.
        /// </summary>
        public void Process(StorageBufferObject dataBuffer, IWaveStageParameters parameters)
        {
            if (!parameters.WaveUseSWCompensation)
            {
                return;
            }

            // Путь звука за один отсчет, м
            float waveSpeed = (float)parameters.WaveSpeed / parameters.WaveADCFrequency_Hz;
            // Расстояние между соседними сенсорами, м
            float distance = _constants.SENSOR_STEP / 1000.0f;
            // Delay, in samples, of the wave reaching the neighbour, rounded to the nearest whole
            // sample.
            int diffTime = (int)Math.Round(distance / waveSpeed);
            // With WaveSpeed 3000 and 1,000,000 Hz, each sample covers 0.003 m. A SENSOR_STEP of
            // 30 is 0.03 m, so diffTime is 10, and with VECTOR_LENGTH 512 timeCount is 502.
            // Math.Round sends halves to even, so 2.5 becomes 2.
            int timeCount = _constants.VECTOR_LENGTH - diffTime;

            // Resets za before pass 2 binds it, so nothing from a previous call remains.
            _zaBuffer.Update(_emptyZaData);

            _program1.Enable();
            _program1.SetUniform("u_timeCount", timeCount);
            dataBuffer.EnableBinding(0);
            _baseIndBuffer.EnableBinding(1);
            _shBuffer.EnableBinding(2);
            GL.DispatchCompute(_p1pwg.CountX, _p1pwg.CountY, 1); // Sh(tx, n)

            // Pass 2 does not bind _shBuffer, so it follows pass 1 with no barrier. The one
            // barrier after both comes before passes 3 and 4 use za and sh.
            _program2.Enable();
            dataBuffer.EnableBinding(0);
            _baseIndBuffer.EnableBinding(1);
            _zaBuffer.EnableBinding(2);
            // The z dimension repeats the TIME1 by SENSOR_COUNT * 4 grid once per sensor.
            GL.DispatchCompute(_p2pwg.CountX, _p2pwg.CountY, _constants.SENSOR_COUNT); // za(tx, n)
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program1.Disable();
            _program2.Disable();

            _program3.Enable();
            _zaBuffer.EnableBinding(0);
            _dzaBuffer.EnableBinding(1);
            GL.DispatchCompute(_p3pwg.CountX, _p3pwg.CountY, 1); // первое слагаемое дзета(tx, n)

            // Passes 3 and 4 bind disjoint buffers and share one barrier before pass 5 binds sh,
            // za, dza and dus together.
            _program4.Enable();
            _shBuffer.EnableBinding(0);
            _dusBuffer.EnableBinding(1);
            GL.DispatchCompute(_p4pwg.Count, 1, 1); // дус(tx)
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program3.Disable();
            _program4.Disable();

            _program5.Enable();
            _shBuffer.EnableBinding(0);
            _zaBuffer.EnableBinding(1);
            _dzaBuffer.EnableBinding(2);
            _dusBuffer.EnableBinding(3);

            _mpBuffer.EnableBinding(4);
            GL.DispatchCompute(_p5pwg.CountX, _p5pwg.CountY, _constants.SENSOR_COUNT); // второе слагаемое дзета(tx, n)
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program5.Disable();

            // Binds only mp and ka, so it relies on the barrier after pass 5.
            _program6.Enable();
            _mpBuffer.EnableBinding(0);
            _kaBuffer.EnableBinding(1);
            GL.DispatchCompute(_p6pwg.CountX, _p6pwg.CountY, 1); // сумма второго слагаемого до каина
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program6.Disable();

            // dataBuffer is bound at slot 3 here. The final barrier orders this pass's storage
            // writes before later shader storage reads.
            _program7.Enable();
            _shBuffer.EnableBinding(0);
            _kaBuffer.EnableBinding(1);
            _baseIndBuffer.EnableBinding(2);
            dataBuffer.EnableBinding(3);
            GL.DispatchCompute(_p7pwg.CountX, _p7pwg.CountY, _constants.SENSOR_COUNT); // данные
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program7.Disable();
        }

        /// <summary>
        /// The null-conditional calls let this run even if Init never did.
        /// </summary>
        public void Dispose()
        {
            _baseIndBuffer?.Dispose();
            _shBuffer?.Dispose();
            _zaBuffer?.Dispose();
            _dzaBuffer?.Dispose();
            _dusBuffer?.Dispose();
            _mpBuffer?.Dispose();
            _kaBuffer?.Dispose();

            _program1?.Dispose();
            _program2?.Dispose();
            _program3?.Dispose();
            _program4?.Dispose();
            _program5?.Dispose();
            _program6?.Dispose();
            _program7?.Dispose();
        }
    }
}
