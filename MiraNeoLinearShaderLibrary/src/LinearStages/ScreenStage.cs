/*
 * Runs one compute pass over an ImageWidth x ImageHeight grid on a single buffer bound at 0. The
 * image width and VIEWER_SCALE are compiled into the shader, so changing either needs a new Init
 * before Process.
 */
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class ScreenStage : StageBase
    {
        private MiraNeoLinearConstants _constants;
        protected int _ImageWidth;
        protected int _ImageHeight;
        protected ComputeShaderProgram _program;
        protected ProcessingWorkGroup2D _pwg;

        public ScreenStage(MiraNeoLinearConstants constants, ILinearImageParameters settings)
        {
            _constants = constants;
            _ImageWidth = settings.ImageWidth;
            _ImageHeight = settings.ImageHeight;
        }

        public override void Init()
        {
            base.Init();

            _pwg = new ProcessingWorkGroup2D(_ImageWidth, _ImageHeight);
            CalculateWorkGroup(_pwg);

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string shaderSource = "";
            shaderSource += $"#define DATA_WIDTH {_ImageWidth}\n";
            // The ".0" suffix makes the scale a GLSL float literal.
            shaderSource += $"#define VIEWER_SCALE {_constants.VIEWER_SCALE}.0\n";
            shaderSource += ShaderSource(currentAssembly, "screen.comp");
            _program?.Dispose();
            _program = ComputeShaderProgram.Create(shaderSource, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject dataBuffer)
        {
            _program.Enable();
            dataBuffer.EnableBinding(0);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            // The barrier makes the writes visible to later shader storage reads of the same
            // buffer.
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program.Disable();
        }

        public void Dispose()
        {
            _program?.Dispose();
        }
    }
}
