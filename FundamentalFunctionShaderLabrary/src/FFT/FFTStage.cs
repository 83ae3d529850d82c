using System.Reflection;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace FundamentalFunctionShaderLabrary.FFT
{
    /// <summary>
    /// Radix-2 FFT of count transforms of length complex samples, ping-ponging between two
    /// buffers; length must be a power of two.
    /// </summary>
    public class FFTStage : StageBase
    {
        private readonly int _count;
        private readonly int _length;

        private ComputeShaderProgram _program;
        private ProcessingWorkGroup2D _pwg;

        public FFTStage(int count, int length)
        {
            _count = count;
            _length = length;
        }

        public override void Init()
        {
            base.Init();

            _pwg = new ProcessingWorkGroup2D(_length / 2, _count);
            CalculateWorkGroup(_pwg);

            string source = "";
            source += $"#define LENGTH {_length}\n";
            source += ShaderSource(Assembly.GetExecutingAssembly(), "fft.comp");

            _program?.Dispose();
            _program = ComputeShaderProgram.Create(source, _pwg.SizeX, _pwg.SizeY, 1);
        }

        /// <summary>
        /// Transforms the data of buffer a; returns the buffer (a or b) that holds the result.
        /// </summary>
        public StorageBufferObject Process(StorageBufferObject a, StorageBufferObject b, bool inverse)
        {
            _program.Enable();
            _program.SetUniform("u_sign", inverse ? 1.0f : -1.0f);

            for (int span = 1; span < _length; span *= 2)
            {
                _program.SetUniform("u_span", span);
                a.EnableBinding(0);
                b.EnableBinding(1);
                GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
                GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);

                StorageBufferObject swap = a;
                a = b;
                b = swap;
            }

            _program.Disable();

            return a;
        }

        public void Dispose()
        {
            _program?.Dispose();
        }
    }
}
