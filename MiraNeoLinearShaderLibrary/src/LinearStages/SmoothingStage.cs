/*
 * Smooths an ImageWidth x ImageHeight float buffer in place with two 1D compute passes.
 * _convBuffer is a scratch buffer of the same size between them. The first pass uses a grid sized
 * to ImageHeight and writes from the data into _convBuffer. The second pass uses a grid sized to
 * ImageWidth, reads _convBuffer and writes the scaled result back into the data. Init must run
 * before Process, and it rebuilds both the buffer and the programs.
 */
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class SmoothingStage : StageBase
    {
        protected int _ImageWidth;
        protected int _ImageHeight;
        protected StorageBufferObject _convBuffer;
        protected ComputeShaderProgram _program1;
        protected ComputeShaderProgram _program2;
        protected ProcessingWorkGroup1D _p1pwg;
        protected ProcessingWorkGroup1D _p2pwg;

        public SmoothingStage(ILinearImageParameters settings)
        {
            _ImageWidth = settings.ImageWidth;
            _ImageHeight = settings.ImageHeight;
        }

        public override void Init()
        {
            base.Init();

            _convBuffer?.Disable();
            // The scratch buffer holds the full image, ImageWidth * ImageHeight floats, so the
            // first pass can finish before the second begins.
            _convBuffer = StorageBufferObject.CreateFloat(_ImageWidth * _ImageHeight);

            _p1pwg = new ProcessingWorkGroup1D(_ImageHeight);
            CalculateWorkGroup(_p1pwg);
            _p2pwg = new ProcessingWorkGroup1D(_ImageWidth);
            CalculateWorkGroup(_p2pwg);

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string shaderSource = "";
            shaderSource += $"#define DATA_WIDTH {_ImageWidth}\n";
            shaderSource += ShaderSource(currentAssembly, "smooth_1.comp");
            _program1?.Dispose();
            _program1 = ComputeShaderProgram.Create(shaderSource, _p1pwg.Size, 1, 1);

            shaderSource = "";
            shaderSource += $"#define DATA_WIDTH {_ImageWidth}\n";
            shaderSource += $"#define DATA_HEIGHT {_ImageHeight}\n";
            shaderSource += ShaderSource(currentAssembly, "smooth_2.comp");
            _program2?.Dispose();
            _program2 = ComputeShaderProgram.Create(shaderSource, _p2pwg.Size, 1, 1);
        }

        public void Process(StorageBufferObject dataBuffer, ISmoothingStageParameters parameters)
        {
            int size = parameters.SmoothingKernelSize;
            // A kernel size of 0 returns at once and leaves the data untouched.
            if (size == 0) return;
            // Size 5 gives halfSize 2 and factor 1/25 = 0.04. An even size such as 4 also gives
            // halfSize 2, but factor 1/16.
            int halfSize = size / 2;
            // The factor goes only to the second pass, so the whole size x size normalisation is
            // applied once.
            float factor = 1.0f / (size * size);
            _program1.Enable();
            _program1.SetUniform("u_halfSize", halfSize);
            dataBuffer.EnableBinding(0);
            _convBuffer.EnableBinding(1);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(_p1pwg.Count, 1, 1);
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program1.Disable();

            _program2.Enable();
            _program2.SetUniform("u_halfSize", halfSize);
            _program2.SetUniform("u_factor", factor);
            // Bindings swap: the scratch buffer becomes the source at 0, and the data buffer is
            // the destination at 1.
            _convBuffer.EnableBinding(0);
            dataBuffer.EnableBinding(1);
            OpenTK.Graphics.OpenGL.GL.DispatchCompute(_p2pwg.Count, 1, 1);
            OpenTK.Graphics.OpenGL.GL.MemoryBarrier(OpenTK.Graphics.OpenGL.MemoryBarrierFlags.ShaderStorageBarrierBit);
            _program2.Disable();
        }

        public void Dispose()
        {
            _convBuffer?.Dispose();
            _program1?.Dispose();
            _program2?.Dispose();
        }
    }
}
