using ShaderCommonLibrary;

namespace FundamentalFunctionShaderLabrary.FFT
{
    /// <summary>
    /// FFT in compute shaders on its own GL context: count transforms of length samples each
    /// (a power of two). Data are loaded as reals or as interleaved complex values (re, im), and
    /// ReadData returns the interleaved complex result of the last DoFFT or DoIFFT; the inverse
    /// is not divided by the length.
    /// </summary>
    public class FFTHandler : ProcessingHandlerBase
    {
        private readonly int _count;
        private readonly int _length;

        private FFTStage _stage;
        private StorageBufferObject _bufferA;
        private StorageBufferObject _bufferB;
        private StorageBufferObject _result;

        public FFTHandler(int count, int length)
        {
            _count = count;
            _length = length;
        }

        public void Init()
        {
            _worker.Execute(() =>
            {
                DisposeResources();

                _bufferA = StorageBufferObject.CreateFloat(2 * _count * _length);
                _bufferB = StorageBufferObject.CreateFloat(2 * _count * _length);
                _result = _bufferA;

                _stage = new FFTStage(_count, _length);
                _stage.Init();
            });
        }

        /// <summary>
        /// Loads count * length real samples; the imaginary parts are zero.
        /// </summary>
        public void LoadScalarData(float[] data)
        {
            float[] complex = new float[2 * _count * _length];
            for (int i = 0; i < data.Length && i < _count * _length; i++)
            {
                complex[2 * i] = data[i];
            }

            LoadComplexData(complex);
        }

        /// <summary>
        /// Loads count * length complex samples as (re, im) pairs.
        /// </summary>
        public void LoadComplexData(float[] data)
        {
            _worker.Execute(() =>
            {
                _bufferA.Update(data);
                _result = _bufferA;
            });
        }

        public void DoFFT()
        {
            _worker.Execute(() => { _result = _stage.Process(_bufferA, _bufferB, false); });
        }

        public void DoIFFT()
        {
            _worker.Execute(() => { _result = _stage.Process(_bufferA, _bufferB, true); });
        }

        public float[] ReadData()
        {
            return ReadFloatData(_result);
        }

        private void DisposeResources()
        {
            _stage?.Dispose();
            _bufferA?.Dispose();
            _bufferB?.Dispose();
        }

        public override void Dispose()
        {
            _worker.Execute(DisposeResources);
            base.Dispose();
        }
    }
}
