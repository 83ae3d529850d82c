/*
 * Runs screen.comp over every pixel of every image in one data buffer. Init compiles the program
 * with the image size and VIEWER_SCALE prepended as defines, on a work grid of width by height.
 * Process binds the single buffer at slot 0 and dispatches one Z layer per image. Image dimensions
 * and count are fixed at construction, and Init must run before Process.
 */
using System.Reflection;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    public class ScreenStage : StageBase
    {
        private MiraNeoMatrixConstants _constants = null;

        protected int _ImageWidth;
        protected int _ImageHeight;

        protected int _ImageCount;

        // shader compute program
        protected ComputeShaderProgram _program = null;

        // size of work group calculations
        protected ProcessingWorkGroup2D _pwg = null;

        public ScreenStage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings)
        {
            _constants = constants;

            _ImageWidth = settings.ImageWidth;
            _ImageHeight = settings.ImageHeight;

            _ImageCount = settings.ImageCount;
        }

        public override void Init()
        {
            base.Init();

            // work group sizes
            _pwg = new ProcessingWorkGroup2D(_ImageWidth, _ImageHeight);
            CalculateWorkGroup(_pwg);

            // create common shader source
            Assembly assembly = Assembly.GetExecutingAssembly();

            string header = "";
            header += $"#define IMAGE_WIDTH {_ImageWidth}\n";
            header += $"#define IMAGE_SIZE {_ImageWidth * _ImageHeight}\n";
            // VIEWER_SCALE gets .0 appended so the shader sees a float, which compiles only while
            // the constant prints as an integer.
            header += $"#define VIEWER_SCALE {_constants.VIEWER_SCALE}.0\n";

            // create shader source
            string text = "";
            text += header;
            text += ShaderSource(assembly, "screen.comp");

            // create compute program
            _program?.Dispose();

            _program = ComputeShaderProgram.Create(
                text,
                _pwg.SizeX, _pwg.SizeY,
                1);
        }

        public void Process(StorageBufferObject dataBuffer)
        {
            _program.Enable();

            dataBuffer.EnableBinding(0);

            // A Z count of ImageCount covers all images in one dispatch. The barrier makes any
            // storage writes visible to later shader reads.
            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, _ImageCount);
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            
            _program.Disable();
        }

        public void Dispose()
        {
            // shader compute program
            _program?.Dispose();
        }
    }
}
