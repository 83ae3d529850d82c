/*
 * Applies a complex Gaussian-windowed sinusoid filter to every vector on the GPU. Init compiles
 * gauss.comp with VECTOR_LENGTH, FILTER_LENGTH and FILTER_SHIFT prepended, and sizes the work
 * group over VECTOR_LENGTH * VECTOR_COUNT. Each Process recomputes the taps from the current
 * parameters and uploads them. It then dispatches once, reading the input at binding 0 and the
 * taps at binding 1, and writing the output at binding 3.
 */
using MiraNeoLinearShaderLibrary;
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;
using System;
using System.Reflection;

namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public class FiltrationStage : StageBase
    {
        private const int FILTER_LENGTH = 128;

        private MiraNeoLinearConstants _constants;

        // Gaussin pulse transfer function buffer
        private StorageBufferObject _gptfBuffer;

        // Gaussian filter program
        private ComputeShaderProgram _program;
        
        // data processing magic
        protected ProcessingWorkGroup2D _pwg;

        public FiltrationStage(MiraNeoLinearConstants constants)
        {
            this._constants = constants;
        }

        public override void Init()
        {
            base.Init();

            _gptfBuffer?.Dispose();
            // Taps are stored as interleaved re/im pairs: 128 taps take 256 floats.
            _gptfBuffer = StorageBufferObject.CreateFloat(FILTER_LENGTH * 2);

            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg);

            Assembly asm = Assembly.GetExecutingAssembly();
            // FILTER_SHIFT evaluates to -128 / 2 + 2 = -62, while the CPU taps start at ix = -63.
            string constants =
                $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n" +
                $"#define FILTER_LENGTH {FILTER_LENGTH}\n" +
                $"#define FILTER_SHIFT {-FILTER_LENGTH / 2 + 2}\n" +
                ShaderSource(asm, "gauss.comp");
            _program?.Dispose();
            _program = ComputeShaderProgram.Create(constants, _pwg.SizeX, _pwg.SizeY, 1);
        }

        public void Process(StorageBufferObject inputBuffer, StorageBufferObject outputBuffer, IFiltrationStageParameters parameters)
        {
            float[] filterComplex = CalculateTransferFunction(parameters);
            _gptfBuffer.Update(filterComplex);

            _program.Enable();
            inputBuffer.EnableBinding(0);
            _gptfBuffer.EnableBinding(1);
            outputBuffer.EnableBinding(3);

            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            // Makes the shader's writes to the output buffer visible to the shader reads of the
            // next stage.
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit); // # MemoryBarrier # Pass #
            _program.Disable();
        }

        protected float[] CalculateTransferFunction(IFiltrationStageParameters parameters)
        {
            float[] gptf = new float[FILTER_LENGTH * 2];
            float fs = parameters.GaussFilterAdcFrequency_Hz;
            float f0 = parameters.GaussFilterUsFrequency_Hz;
            float fb = parameters.GaussFilterBandwidth_Hz;
            // Clamping keeps relbw at or below 1.
            if (fb > f0) fb = f0; // Must be [0, f0]
            float cf = f0 / fs; // Center frequency
            float relbw = fb / f0; // Relative band width
            float attLev = -3; // [-infinity, 0]
            // Converts -3 as a decibel amplitude: 10^(-3/20) ≈ 0.708, and its natural log is ≈
            // -0.345, so a comes out positive.
            float attLevV = (float)Math.Pow(10, attLev / 20); // [0, 1]
            float a = -relbw * relbw * cf * cf / (8 * (float)Math.Log(attLevV));
            // Worked example: with cf = 0.1 and relbw = 1, a ≈ 0.01 / 2.76 ≈ 0.00362 and sigma ≈
            // 7.0, so the amplitude at ix = 7 is exp(-3.5) ≈ 0.03. A bandwidth of 0 gives a = 0
            // and an infinite sigma, so every amplitude becomes 1.
            float sigma = 1 / (float)(4 * Math.PI * Math.PI * a);
            // ix runs from -63 to 64, and tap i fills gptf[2i] and gptf[2i + 1].
            int lowerBoundTemporal = -FILTER_LENGTH / 2 + 1;
            for (int i = 0; i < FILTER_LENGTH; ++i)
            {
                int ix = lowerBoundTemporal + i;
                float amp = (float)Math.Exp(-ix * ix / (2 * sigma));
                float phase = 2 * (float)Math.PI * cf * ix;
                gptf[2 * i] = amp * (float)Math.Cos(phase);
                gptf[2 * i + 1] = amp * (float)Math.Sin(phase);
            }
            return gptf;
        }

        public void Dispose()
        {
            _gptfBuffer?.Dispose();
            _program?.Dispose();
        }
    }
}
