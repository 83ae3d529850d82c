/*
 * Builds a set of SAFT images on the GPU from an input buffer into an output buffer. Init uploads
 * two constant tables derived from the sensor grid: the centred sensor positions and a square
 * pairwise flag matrix. It also compiles saft.comp twice, once plain and once with CRACK defined.
 * Process picks one of the two programs from the parameters, sets its scan uniforms, binds the
 * buffers and dispatches one layer of work groups per image. Image size and count are copied at
 * construction, so later changes to the settings object are not seen.
 */
using System.Reflection;
using System.Globalization;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public class SaftStage : StageBase
    {
        private MiraNeoMatrixConstants _constants = null;

        protected int _ImageWidth;
        protected int _ImageHeight;

        protected int _ImageCount;

        // coordinates buffer for constant memory
        private StorageBufferObject _coordBuffer = null;

        // crack buffer for constant memory
        private StorageBufferObject _crackBuffer = null;

        // shader compute program
        protected ComputeShaderProgram _programRegular = null;
        protected ComputeShaderProgram _programCrack = null;

        // size of work group calculations
        protected ProcessingWorkGroup2D _pwg = null;

        public SaftStage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings)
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

            // Subtracting half the span centres the grid on the origin. For example, with 4
            // sensors across and a step of 2, halfX = 3 * 2 / 2 = 3, giving x positions -3, -1, 1
            // and 3.
            float halfX = (width - 1) * step / 2.0f;
            float halfY = (height - 1) * step / 2.0f;

            // Values are stored as interleaved x,y pairs in row-major sensor order, so sensor i
            // sits at 2i and 2i+1. SENSOR_COUNT must be at least SENSOR_COUNT_X times
            // SENSOR_COUNT_Y for the writes to fit.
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
            int width = _constants.SENSOR_COUNT_X;
            int height = _constants.SENSOR_COUNT_Y;

            int count = _constants.SENSOR_COUNT;

            // Columns below halfWidth form the left half and the rest the right. With an odd width
            // such as 5, halfWidth is 2 and the middle column counts as right.
            int halfWidth = width / 2;

            // A full SENSOR_COUNT by SENSOR_COUNT matrix, with the row chosen by the first sensor
            // and the column by the second.
            int[] data = new int[count * count];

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

                            // The entry is 1 only when the two sensors lie in opposite halves.
                            // Pairs in the same half, including a sensor paired with itself, get
                            // 0, so the matrix is symmetric.
                            data[index * count + index2] = ((x11 < halfWidth && x12 >= halfWidth) || (x11 >= halfWidth && x12 < halfWidth)) ? 1 : 0;
                        }
                    }
                }
            }

            return data;
        }

        public override void Init()
        {
            base.Init();

            // coordinates buffer
            _coordBuffer?.Dispose();
            _coordBuffer = StorageBufferObject.CreateConstantFloat(GenerateMatrixSensorCoordinates());

            // crack buffer
            _crackBuffer?.Dispose();
            _crackBuffer = StorageBufferObject.CreateConstantInt(GenerateCrackHits());

            // work group sizes
            _pwg = new ProcessingWorkGroup2D(_ImageWidth, _ImageHeight);
            // The work grid covers the full image width by height; the image number is supplied
            // later as the Z dispatch count.
            CalculateWorkGroup(_pwg);

            // create common shader source
            Assembly assembly = Assembly.GetExecutingAssembly();

            // These defines are shared by both program variants, and the shader source is appended
            // after them.
            string header = "";
            header += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            header += $"#define VECTOR_COUNT {_constants.VECTOR_COUNT}\n";
            header += $"#define SENSOR_COUNT {_constants.SENSOR_COUNT}\n";
            header += $"#define IMAGE_WIDTH {_ImageWidth}\n";
            header += $"#define IMAGE_SIZE {_ImageWidth * _ImageHeight}\n";
            // Invariant culture keeps a dot as the decimal separator regardless of system locale,
            // because GLSL will not parse a comma.
            header += "#define SAFT_SCALE " + _constants.SAFT_SCALE.ToString(CultureInfo.InvariantCulture) +"\n";
            // Appending .0 turns OUTPUT_DATA_LEVEL into a float literal, which compiles only while
            // that value prints as an integer.
            header += $"#define OUTPUT_LEVEL {_constants.OUTPUT_DATA_LEVEL}.0\n";

            // create shader source
            string text = "";
            text += header;
            text += ShaderSource(assembly, "saft.comp");

            // create compute program
            _programRegular?.Dispose();

            _programRegular = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);

            // create shader source for crack detection
            text = "";
            text += header;
            // This define is the only difference between the two programs. Both are compiled up
            // front so Process can switch per call without recompiling.
            text += "#define CRACK\n";
            text += ShaderSource(assembly, "saft.comp");

            // create compute program
            _programCrack?.Dispose();

            _programCrack = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);
        }

        /// <summary>
        /// With a single image the slice step is 0, which avoids a division by zero. Otherwise
        /// SENSOR_SIZE_Y is split into ImageCount - 1 steps between slices.
        /// </summary>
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

            // The distance between neighbouring images, which occupy the Z layers of the dispatch.
            program.SetUniform("u_sliceStep", sliceStep_mm);
            program.SetUniform("u_sliceOffset", ((_ImageCount - 1) / 2) * sliceStep_mm);
            program.SetUniform("u_left", parameters.SaftLeft_mm);
            // Samples per unit distance and the delay in samples, as in the triangle variants.
            program.SetUniform("u_freqSpeed", parameters.SaftADCFrequency_Hz / 1000.0f / parameters.SaftSpeed);
            // Example: a 20,000,000 Hz ADC with a delay of 5 gives 20,000,000 * 5 / 1,000,000 =
            // 100.
            program.SetUniform("u_freqDelay", parameters.SaftADCFrequency_Hz * parameters.SaftDelay / 1000000.0f); // SAFT_TIMEGAIN

            // bind buffers
            inputBuffer.EnableBinding(0);
            _coordBuffer.EnableBinding(1);

            // The crack table is bound only for the crack program; in the regular case slot 2
            // keeps whatever was bound before.
            if (parameters.SaftCrackDetection)
            {
                _crackBuffer.EnableBinding(2);
            }

            // final image is output
            outputBuffer.EnableBinding(3);

            // it uses Z axis for image number
            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, _ImageCount);
            // The barrier makes the storage writes of all image layers visible to whatever reads
            // the output next.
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
}
