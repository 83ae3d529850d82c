/*
 * Runs a seven-pass compute-shader pipeline that reads a caller's data buffer, fills intermediate
 * GPU storage buffers and writes the last pass back into that buffer. The constructor precomputes
 * start offsets for numbering sensor pairs as a triangle. Init uses them to build a table that
 * gives, for each grid offset and transmitter, the pair index of each in-grid receiver with a
 * higher sensor number. Init also allocates buffers, sizes each pass's work group and compiles
 * each shader behind #define lines, and it must run before Process. Process turns wave speed, ADC
 * frequency, sensor step and wave delay into sample counts passed as uniforms, then dispatches the
 * passes in order with barriers between dependent ones.
 */
using System;
using System.Reflection;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public class WaveEliminationTriangleStage : StageBase
    {
        /// <summary>
        /// Sets the depth of each za item (ZA_ITEM_SIZE = VECTOR_COUNT * TIME1), the length of
        /// _emptyZaData and the x extent of passes 2 and 7.
        /// </summary>
        private const int TIME1 = 200;
        /// <summary>
        /// The x extent of pass 5 and the depth of each mp item; the mp buffer holds two items of
        /// VECTOR_COUNT * KAIN floats per sensor.
        /// </summary>
        private const int KAIN = 50;

        /// <summary>
        /// Sensor numbers run up to SENSOR_COUNT_X * SENSOR_COUNT_Y, which must not exceed
        /// SENSOR_COUNT.
        /// </summary>
        private readonly MiraNeoMatrixConstants _constants;
        // Массив смещений от начала строки. Смещения хранятся в порядке увеличения, начиная с номера строки 1.
        private readonly int[] BASE_ONE_ASCANS;

        /// <summary>
        /// sh is bound in passes 1, 4, 5 and 7. za is bound in 2, 3 and 5. dza and dus are bound in
        /// 3 or 4 and then 5. mp is bound in 5 and 6, and ka in 6 and 7.
        /// </summary>
        private StorageBufferObject _baseIndBuffer;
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
        /// Each group's Size values become the shader's local size, and its Count values become the
        /// dispatch grid.
        /// </summary>
        protected ProcessingWorkGroup2D _p1pwg;
        protected ProcessingWorkGroup2D _p2pwg;
        protected ProcessingWorkGroup2D _p3pwg;
        protected ProcessingWorkGroup1D _p4pwg;
        protected ProcessingWorkGroup2D _p5pwg;
        protected ProcessingWorkGroup2D _p6pwg;
        protected ProcessingWorkGroup2D _p7pwg;

        /// <summary>
        /// Zeros matching _zaBuffer's length, uploaded at the start of each Process call.
        /// </summary>
        protected float[] _emptyZaData;

        /// <summary>
        /// Element i sums SENSOR_COUNT - k for k = 1..i, which is the number of pairs whose
        /// transmitter number is below i. For SENSOR_COUNT 4 this gives [0, 3, 5]. SENSOR_COUNT
        /// must be at least 2, because with 1 the array is empty and index 0 is out of range.
        /// </summary>
        public WaveEliminationTriangleStage(MiraNeoMatrixConstants constants)
        {
            _constants = constants;
            BASE_ONE_ASCANS = new int[_constants.SENSOR_COUNT - 1];
            BASE_ONE_ASCANS[0] = 0;
            for (int i = 1; i < _constants.SENSOR_COUNT - 1; ++i)
            {
                BASE_ONE_ASCANS[i] = BASE_ONE_ASCANS[i - 1] + _constants.SENSOR_COUNT - i;
            }

            _emptyZaData = new float[_constants.SENSOR_COUNT * _constants.VECTOR_COUNT * TIME1];
        }

        /// <summary>
        /// One block of SENSOR_COUNT * 4 ints per grid offset (bx, by), at block number by *
        /// SENSOR_COUNT_X + bx, with four slots per transmitter. Slots start at 0.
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
                    // With a 3x2 grid and SENSOR_COUNT 6, offset (0, 1) is block 3 and starts at 3
                    // * 6 * 4 = 72.
                    int baseIoffset = (j * sX + i) * sc * 4;
                    CreateBase(baseInd, baseIoffset, i, j);
                }
            }

            return baseInd;
        }

        /// <summary>
        /// Diagonal offsets try four mirrored receivers, axis offsets two, and (0, 0) none, so that
        /// block stays zero.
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
        /// Stores BASE_ONE_ASCANS[tx] + rx - tx. For SENSOR_COUNT 4, transmitter 0 maps receivers
        /// 1..3 to 1..3, transmitter 1 maps receiver 2 to 3 + 1 = 4, and transmitter 2 maps
        /// receiver 3 to 5 + 1 = 6. Indices therefore run from 1 to SENSOR_COUNT * (SENSOR_COUNT -
        /// 1) / 2, and 0 still marks an empty slot.
        /// </summary>
        private void CheckBase(int[] baseInd, int offset, int txX, int txY, int rxX, int rxY, int ind)
        {
            int sX = _constants.SENSOR_COUNT_X;
            int sY = _constants.SENSOR_COUNT_Y;
            if (0 <= rxX && rxX < sX && 0 <= rxY && rxY < sY)
            {
                int txSensorNum = txY * sX + txX;
                int rxSensorNum = rxY * sX + rxX;
                // Only receivers with a higher number are stored, which keeps txSensorNum at most
                // SENSOR_COUNT - 2, within BASE_ONE_ASCANS. For a diagonal offset, slot 1 moves by
                // bx - by * SENSOR_COUNT_X, which is always negative, so slots 1 and 3 are never
                // written. For axis offsets only slot 0 is filled.
                if (txSensorNum < rxSensorNum)
                {
                    baseInd[offset + txSensorNum * 4 + ind] = BASE_ONE_ASCANS[txSensorNum] + rxSensorNum - txSensorNum;
                }
            }
        }

        /// <summary>
        /// Can be called again: the intermediate buffers and the programs from an earlier call are
        /// disposed before being replaced.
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

            // Each source is appended after its #define lines, so the defines precede all shader
            // code. Pass 1 gets its time2 as a uniform at run time instead of a define.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string shaderHeader = "";
            shaderHeader += String.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += String.Format("#define BASE_ITEM_SIZE {0}\n", _constants.SENSOR_COUNT * 4);
            shaderHeader += ShaderSource(assembly, "sw_elim_1.comp");
            _program1?.Dispose();
            _program1 = ComputeShaderProgram.Create(shaderHeader, _p1pwg.SizeX, _p1pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += String.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += String.Format("#define BASE_ITEM_SIZE {0}\n", _constants.SENSOR_COUNT * 4);
            shaderHeader += String.Format("#define TIME1 {0}\n", TIME1);
            shaderHeader += String.Format("#define ZA_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * TIME1);
            shaderHeader += ShaderSource(assembly, "sw_elim_2.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(shaderHeader, _p2pwg.SizeX, _p2pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += String.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += String.Format("#define TIME1 {0}\n", TIME1);
            shaderHeader += String.Format("#define ZA_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * TIME1);
            shaderHeader += ShaderSource(assembly, "sw_elim_3.comp");
            _program3?.Dispose();
            _program3 = ComputeShaderProgram.Create(shaderHeader, _p3pwg.SizeX, _p3pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += String.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += String.Format("#define TIME1 {0}\n", TIME1);
            shaderHeader += ShaderSource(assembly, "sw_elim_4.comp");
            _program4?.Dispose();
            // Pass 4 is one-dimensional, so its local size is Size by 1 by 1.
            _program4 = ComputeShaderProgram.Create(shaderHeader, _p4pwg.Size, 1, 1);

            shaderHeader = "";
            shaderHeader += String.Format("#define TIME1 {0}\n", TIME1);
            shaderHeader += String.Format("#define KAIN {0}\n", KAIN);
            shaderHeader += String.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += String.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += String.Format("#define ZA_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * TIME1);
            shaderHeader += String.Format("#define MP_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * KAIN);
            shaderHeader += ShaderSource(assembly, "sw_elim_5.comp");
            _program5?.Dispose();
            _program5 = ComputeShaderProgram.Create(shaderHeader, _p5pwg.SizeX, _p5pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += String.Format("#define KAIN {0}\n", KAIN);
            shaderHeader += String.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += String.Format("#define MP_ITEM_SIZE {0}\n", _constants.VECTOR_COUNT * KAIN);
            shaderHeader += ShaderSource(assembly, "sw_elim_6.comp");
            _program6?.Dispose();
            _program6 = ComputeShaderProgram.Create(shaderHeader, _p6pwg.SizeX, _p6pwg.SizeY, 1);

            shaderHeader = "";
            shaderHeader += String.Format("#define VECTOR_COUNT {0}\n", _constants.VECTOR_COUNT);
            shaderHeader += String.Format("#define VECTOR_LENGTH {0}\n", _constants.VECTOR_LENGTH);
            shaderHeader += String.Format("#define BASE_ITEM_SIZE {0}\n", _constants.SENSOR_COUNT * 4);
            shaderHeader += ShaderSource(assembly, "sw_elim_7.comp");
            _program7?.Dispose();
            _program7 = ComputeShaderProgram.Create(shaderHeader, _p7pwg.SizeX, _p7pwg.SizeY, 1);
        }

        /// <summary>
        /// Returns without touching dataBuffer when compensation is off. Binding numbers must match
        /// the storage block bindings in each shader.
        /// </summary>
        public void Process(StorageBufferObject dataBuffer, IWaveStageParameters parameters)
        {
            if (!parameters.WaveUseSWCompensation)
            {
                return;
            }

            // Путь звука за один отсчет, мм
            float waveSpeed = parameters.WaveSpeed * 1000.0f / parameters.WaveADCFrequency_Hz;
            // Количество отсчетов, на которое задержан сигнал от соседа
            int diffTime = (int)Math.Round((double)(_constants.SENSOR_STEP / waveSpeed));
            // With WaveSpeed 3000 and 1,000,000 Hz, one sample covers 3 mm, the same unit as
            // SENSOR_STEP. A step of 30 gives diffTime 10, and with VECTOR_LENGTH 512 timeCount is
            // 502. The double cast selects Math.Round's double overload, which rounds halves to
            // even.
            int timeCount = _constants.VECTOR_LENGTH - diffTime;
            // Integer arithmetic: the product is formed first and must fit in an int, then the
            // division drops any remainder. WaveDelay 5 with 10,000,000 Hz gives 50,000,000 /
            // 1,000,000 = 50.
            int steps = parameters.WaveDelay * parameters.WaveADCFrequency_Hz / 1000000;
            // 50 steps give time2 = 99; 0 steps give -1.
            int time2 = 2 * steps - 1;

            // Resets za before pass 2 binds it, so nothing from a previous call remains.
            _zaBuffer.Update(_emptyZaData);

            _program1.Enable();
            _program1.SetUniform("u_timeCount", timeCount);
            _program1.SetUniform("u_time2", time2);
            dataBuffer.EnableBinding(0);
            _baseIndBuffer.EnableBinding(1);
            _shBuffer.EnableBinding(2);
            GL.DispatchCompute(_p1pwg.CountX, _p1pwg.CountY, 1); // Sh(tx, n)

            // Pass 2 does not bind _shBuffer, so it follows pass 1 with no barrier. The barrier
            // after both precedes passes 3 and 4 using za and sh.
            _program2.Enable();
            dataBuffer.EnableBinding(0);
            _baseIndBuffer.EnableBinding(1);
            _zaBuffer.EnableBinding(2);
            GL.DispatchCompute(_p2pwg.CountX, _p2pwg.CountY, _constants.SENSOR_COUNT); // za(tx, n)
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program1.Disable();
            _program2.Disable();

            // Passes 3 and 4 bind disjoint buffers and share one barrier before pass 5 binds sh,
            // za, dza and dus.
            _program3.Enable();
            _zaBuffer.EnableBinding(0);
            _dzaBuffer.EnableBinding(1);
            GL.DispatchCompute(_p3pwg.CountX, _p3pwg.CountY, 1); // первое слагаемое дзета(tx, n)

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

            // dataBuffer is bound at slot 3. The final barrier orders these storage writes before
            // later shader storage reads.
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
