/*
 * Holds the setup shared by the triangle SAFT variants, which differ only in their work-group grid
 * and an IMAGE_QUALITY define. The abstract base uploads centred sensor positions and a packed
 * pair flag table, provides the common #define header, and implements Process. Each subclass
 * overrides Init, calls the base first, then sets _pwg and compiles saft_q.comp twice, with and
 * without CRACK. Process must run only after a subclass Init, because _pwg and both programs stay
 * null until then. The pair table stores each unordered sensor pair once.
 */
using System.Reflection;
using System.Globalization;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public abstract class SaftTriangleNStage : StageBase
    {
        protected MiraNeoMatrixConstants _constants = null;

        protected int _ImageWidth;
        protected int _ImageHeight;

        protected int _ImageCount;

        // coordinates buffer for SAFT
        private StorageBufferObject _coordBuffer = null;

        // crack buffer for SAFT crack detection
        private StorageBufferObject _crackBuffer = null;

        // shader compute program
        protected ComputeShaderProgram _programRegular = null;
        protected ComputeShaderProgram _programCrack = null;

        // size of work group calculations
        protected ProcessingWorkGroup2D _pwg = null;

        public SaftTriangleNStage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings)
        {
            _constants = constants;

            _ImageWidth = settings.ImageWidth;
            _ImageHeight = settings.ImageHeight;

            _ImageCount = settings.ImageCount;
        }

        /// <summary>
        /// Generates sensor coordinates for constant memory
        /// </summary>
        protected float[] GenerateMatrixSensorCoordinates()
        {
            int width = _constants.SENSOR_COUNT_X;
            int height = _constants.SENSOR_COUNT_Y;

            int count = _constants.SENSOR_COUNT;

            int step = _constants.SENSOR_STEP;

            // Subtracting half the span centres the grid. For example, 3 sensors across at a step
            // of 4 give halfX = 2 * 4 / 2 = 4 and x positions -4, 0 and 4.
            float halfX = (width - 1) * step / 2.0f;
            float halfY = (height - 1) * step / 2.0f;

            // Interleaved x,y pairs in row-major sensor order, so sensor i sits at 2i and 2i+1.
            float[] data = new float[2 * count];

            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    int index = y * width + x;

                    data[2 * index] = step * x - halfX;
                    data[2 * index + 1] = step * y - halfY;
                }
            }

            return data;
        }

        /// <summary>
        /// Generates crack bit flags fro constant memory
        /// </summary>
        protected int[] GenerateCrackHits()
        {
            /// NOTE: this method is for triangle SAFT
            int width = _constants.SENSOR_COUNT_X;
            int height = _constants.SENSOR_COUNT_Y;

            int count = _constants.SENSOR_COUNT;

            int halfWidth = width / 2;

            // indexes
            int[] counts = new int[count - 1];
            // counts[n] is the packed position where row n of the upper triangle starts, and row n
            // holds the count - n - 1 pairs (n, m) with m > n. With count = 4, counts = 0, 3, 5.
            // count must be at least 2, otherwise the array is empty and this write throws.
            counts[0] = 0;

            for (int n = 1; n < count - 1; ++n)
            {
                counts[n] = counts[n - 1] + count - n;
            }

            // Holds count * (count - 1) / 2 flags, which is 6 for 4 sensors, so VECTOR_COUNT must
            // be at least that.
            int[] data = new int[_constants.VECTOR_COUNT];

            for (int y11 = 0; y11 < height; ++y11)
            {
                for (int x11 = 0; x11 < width; ++x11)
                {
                    int index = y11 * width + x11;

                    for (int y12 = 0; y12 < height; ++y12)
                    {
                        for (int x12 = 0; x12 < width; ++x12)
                        {
                            int index2 = y12 * width + x12;

                            // Only pairs where the first index is smaller are stored; the diagonal
                            // and the mirrored half are skipped.
                            if (index < index2)
                            {
                                // Packed position is the row start plus the offset past the
                                // diagonal. With count 4, pair (1, 3) gives 3 + 3 - 1 - 1 = 4, and
                                // pair (2, 3) lands on 5, the last slot.
                                int indexx = counts[index] + index2 - index - 1;
                                // The flag is 1 when the two sensors lie on opposite sides of
                                // column width / 2, and 0 otherwise.
                                data[indexx] = ((x11 < halfWidth && x12 >= halfWidth) || (x11 >= halfWidth && x12 < halfWidth)) ? 1 : 0;
                            }
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Builds only the two constant tables. Work groups and programs are left to the subclass
        /// override, which must call this first.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // coordinates buffer
            _coordBuffer?.Dispose();
            _coordBuffer = StorageBufferObject.CreateConstantFloat(GenerateMatrixSensorCoordinates());

            // crack buffer
            _crackBuffer?.Dispose();
            _crackBuffer = StorageBufferObject.CreateConstantInt(GenerateCrackHits());
        }

        /// <summary>
        /// Returns the #define block shared by every quality variant, with no shader code.
        /// SAFT_SCALE uses invariant culture so the decimal separator stays a dot, and OUTPUT_LEVEL
        /// gets .0 appended to form a float literal.
        /// </summary>
        protected string CreateCommonShaderSource()
        {
            // create common header
            string header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define VECTOR_COUNT {_constants.VECTOR_COUNT}\n";
            header += $"#define SENSOR_COUNT {_constants.SENSOR_COUNT}\n";
            header += $"#define IMAGE_WIDTH {_ImageWidth}\n";
            header += $"#define IMAGE_SIZE {_ImageWidth * _ImageHeight}\n";
            header += "#define SAFT_SCALE " + _constants.SAFT_SCALE.ToString(CultureInfo.InvariantCulture) + "\n";
            header += $"#define OUTPUT_LEVEL {_constants.OUTPUT_DATA_LEVEL}.0\n";

            return header;
        }

        public void Process(
            StorageBufferObject inputBuffer,
            StorageBufferObject outputBuffer,
            ISaftStageParameters parameters)
        {
            // slice step limited by half of sensor matrix width
            float sliceStep_mm = (_ImageCount == 1) ?
                0.0f : _constants.SENSOR_SIZE_Y / (_ImageCount - 1);

            // activate saft process
            ComputeShaderProgram program = parameters.SaftCrackDetection ? _programCrack : _programRegular;

            program.Enable();

            // input parameters
            program.SetUniform("u_resolution", parameters.SaftHeight_mm / _ImageHeight);

            program.SetUniform("u_sliceStep", sliceStep_mm);
            // Float division gives half the total slice span: 2 steps with 5 images and 1.5 steps
            // with 4.
            program.SetUniform("u_sliceOffset", ((_ImageCount - 1) / 2.0f) * sliceStep_mm);
            program.SetUniform("u_left", parameters.SaftLeft_mm);
            // Example: 20,000,000 Hz at a speed of 5 gives 20,000,000 / 1000 / 5 = 4000.
            program.SetUniform("u_freqSpeed", parameters.SaftADCFrequency_Hz / 1000.0f / parameters.SaftSpeed);
            program.SetUniform("u_freqDelay", parameters.SaftADCFrequency_Hz * parameters.SaftDelay / 1000000.0f); // SAFT_TIMEGAIN
            // Only the triangle variants set this uniform.
            program.SetUniform("u_signalLength", parameters.SaftSignalLength);

            // bind buffers
            inputBuffer.EnableBinding(0);
            _coordBuffer.EnableBinding(1);

            // The crack table is bound only when the crack program is the one enabled.
            if (parameters.SaftCrackDetection)
            {
                _crackBuffer.EnableBinding(2);
            }

            // final image is output
            outputBuffer.EnableBinding(3);

            // it uses Z axis for image number
            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, _ImageCount);
            // The barrier after the per-image Z dispatch makes the output writes visible to later
            // reads.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

            program.Disable();
        }

        public void Dispose()
        {
            // coordinates buffer
            _coordBuffer?.Dispose();

            // crack buffer
            _crackBuffer?.Dispose();

            // shader compute program
            _programRegular?.Dispose();
            _programCrack?.Dispose();
        }
    }

    /// <summary>
    /// Full-resolution variant, with one grid cell per pixel and IMAGE_QUALITY 1.
    /// </summary>
    public class SaftTriangle1Stage : SaftTriangleNStage
    {
        public SaftTriangle1Stage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings)
            : base(constants, settings)
        {
        }

        public override void Init()
        {
            base.Init();

            // work group sizes
            _pwg = new ProcessingWorkGroup2D(_ImageWidth, _ImageHeight);
            CalculateWorkGroup(_pwg);

            // create common shader source
            Assembly assembly = Assembly.GetExecutingAssembly();
            string header = CreateCommonShaderSource();

            // create shader source
            string text = "";
            text += header;
            // IMAGE_QUALITY must agree with the divisor used for _pwg above, since the shader
            // learns the factor only through this define.
            text += "#define IMAGE_QUALITY 1\n";
            text += ShaderSource(assembly, "saft_q.comp");

            // create compute program
            _programRegular?.Dispose();

            _programRegular = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);

            // create shader source for crack detection
            text = "";
            text += header;
            text += "#define IMAGE_QUALITY 1\n";
            text += "#define CRACK\n";
            text += ShaderSource(assembly, "saft_q.comp");

            // create compute program
            _programCrack?.Dispose();

            _programCrack = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);
        }
    }
    /// <summary>
    /// Variant whose work grid is half the image size in each direction, paired with IMAGE_QUALITY
    /// 2.
    /// </summary>
    public class SaftTriangle2Stage : SaftTriangleNStage
    {
        public SaftTriangle2Stage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings)
            : base(constants, settings)
        {
        }

        public override void Init()
        {
            base.Init();

            // work group sizes
            _pwg = new ProcessingWorkGroup2D((_ImageWidth + 1) / 2, (_ImageHeight + 1) / 2);
            // (W + 1) / 2 rounds up, so a width of 501 gives 251 rather than 250.
            CalculateWorkGroup(_pwg);

            // create common shader source
            Assembly assembly = Assembly.GetExecutingAssembly();
            string header = CreateCommonShaderSource();

            // create shader source
            string text = "";
            text += header;
            text += "#define IMAGE_QUALITY 2\n";
            text += ShaderSource(assembly, "saft_q.comp");

            // create compute program
            _programRegular?.Dispose();

            _programRegular = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);

            // create shader source for crack detection
            text = "";
            text += header;
            text += "#define IMAGE_QUALITY 2\n";
            text += "#define CRACK\n";
            text += ShaderSource(assembly, "saft_q.comp");

            // create compute program
            _programCrack?.Dispose();

            _programCrack = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);
        }
    }
    /// <summary>
    /// Variant whose work grid is a quarter of the image size in each direction, paired with
    /// IMAGE_QUALITY 4.
    /// </summary>
    public class SaftTriangle4Stage : SaftTriangleNStage
    {
        public SaftTriangle4Stage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings)
            : base(constants, settings)
        {
        }

        public override void Init()
        {
            base.Init();

            // work group sizes
            _pwg = new ProcessingWorkGroup2D((_ImageWidth + 3) / 4, (_ImageHeight + 3) / 4);
            // (W + 3) / 4 rounds up, so a width of 501 gives 126.
            CalculateWorkGroup(_pwg);

            // create common shader source
            Assembly assembly = Assembly.GetExecutingAssembly();
            string header = CreateCommonShaderSource();

            // create shader source
            string text = "";
            text += header;
            text += "#define IMAGE_QUALITY 4\n";
            text += ShaderSource(assembly, "saft_q.comp");

            // create compute program
            _programRegular?.Dispose();

            _programRegular = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);

            // create shader source for crack detection
            text = "";
            text += header;
            text += "#define IMAGE_QUALITY 4\n";
            text += "#define CRACK\n";
            text += ShaderSource(assembly, "saft_q.comp");

            // create compute program
            _programCrack?.Dispose();

            _programCrack = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);
        }
    }
}
