using OpenTK.Graphics.OpenGL;
using System;
using System.Reflection;
using MiraNeoMatrixShaderLibrary;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    /// <summary>
    /// Этап обработки - фильтрации сигналов
    /// </summary>
    public class FiltrationStage : StageBase
    {
        #region Constants

        /// <summary>
        /// Number of complex taps; the transfer function holds FILTER_LENGTH * 2 floats.
        /// </summary>
        const int FILTER_LENGTH = 128;

        #endregion

        #region Fields

        /// <summary>
        /// Настройки матричные 8*4 Миры
        /// </summary>
        private MiraNeoMatrixConstants _constants;
        /// <summary>
        /// Хранилище входных данных
        /// </summary>
        private StorageBufferObject _gptfBuffer;

        /// <summary>
        /// GLSL программа предварительной фильтрации
        /// </summary>
        private ComputeShaderProgram _program;
        /// <summary>
        /// Вектора вычислительного потока
        /// </summary>
        protected ProcessingWorkGroup2D _pwg;

        #endregion

        #region FiltrationStage

        /// <summary>
        /// Создать экземпляр класса
        /// </summary>
        /// <param name="constants">настройки матричные 8*4 Миры</param>
        public FiltrationStage(MiraNeoMatrixConstants constants)
        {
            _constants = constants;
        }

        /// <summary>
        /// Инициализация шейдерной программы
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Зарождение буфера
            _gptfBuffer?.Dispose();
            // 256 floats, matching the 128 complex taps written by CalculateTransferFunction.
            _gptfBuffer = StorageBufferObject.CreateFloat(64 * 4);

            // Создание параметров вычислений. На один вектор 1 поток
            _pwg = new ProcessingWorkGroup2D(_constants.VECTOR_LENGTH, _constants.VECTOR_COUNT);
            CalculateWorkGroup(_pwg);

            // Сборка параметров и исходного кода
            Assembly assembly = Assembly.GetExecutingAssembly();
            string source = "";
            source += $"#define VECTOR_LENGTH {_constants.VECTOR_LENGTH}\n";
            source += $"#define FILTER_LENGTH {FILTER_LENGTH}\n";
            // With 128 taps this defines -62.
            source += $"#define FILTER_SHIFT {-(FILTER_LENGTH / 2 - 2 /* теперь не сдвиг а корректировка*/)}\n";
            source += ShaderSource(assembly, "gauss.comp");

            // Создание программы
            _program?.Dispose();
            // Shader is compiled with the workgroup size built in, so Init must be rerun if
            // constants change.
            _program = ComputeShaderProgram.Create(source, _pwg.SizeX, _pwg.SizeY, 1);
        }

        /// <summary>
        /// Обработать изображение
        /// </summary>
        /// <param name="inputBuffer">Входной буфер данных</param>
        /// <param name="outputBuffer">Выходной буфер данных</param>
        public void Process(StorageBufferObject inputBuffer, StorageBufferObject outputBuffer,
            IFiltrationStageParameters parameters)
        {
            // Формирование нового массива ПФ
            float[] transferFunction = CalculateTransferFunction(parameters);

            // Загрузка ПФ
            _gptfBuffer.Update<float>(transferFunction);

            // Активация программы (в линейном порядке)
            _program.Enable();
            // Связывание ключевых буферов
            inputBuffer.EnableBinding(0);
            // Binding slots 0, 1, 2 must match the layout in the shader source.
            _gptfBuffer.EnableBinding(1);
            outputBuffer.EnableBinding(2);
            // Вызов шейдера
            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, 1);
            // Синхронизация по записи в хранилище ссбо
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            // Деактивация программы
            _program.Disable();
        }

        /// <summary>
        /// Вычислить коэффициенты фильтрации
        /// </summary>
        /// <param name="parameters">Параметры обработки</param>
        /// <returns>массив коэффициентов</returns>
        protected float[] CalculateTransferFunction(IFiltrationStageParameters parameters)
        {
            // Расчетные параметры
            float[] transferFunction = new float[FILTER_LENGTH * 2];
            float fadc = parameters.GaussFilterAdcFrequency_Hz;
            float fus = parameters.GaussFilterUsFrequency_Hz;
            float bandwidth = parameters.GaussFilterBandwidth_Hz;
            // Bandwidth is clamped to the center frequency so the relative width fw never exceeds
            // 1.
            if (bandwidth > fus)
            {
                bandwidth = fus;
            }

            // Задан в дБ
            float db = -3.0f;

            // Расчетные константы пересчетов в Гц
            float fi = fus / fadc;
            float fw = bandwidth / fus;
            // -3 dB as an amplitude ratio, about 0.708; its log is negative, so a comes out
            // positive.
            float fdb = (float)Math.Pow(10.0f, db / 20.0f);
            float a = -(fw * fw * fi * fi) / (8.0f * (float)Math.Log(fdb));
            // Gaussian variance in samples; zero fi or fw makes a zero and ar infinite.
            float ar = 1.0F / (float)(Math.PI * Math.PI * 4.0 * a);

            // Формирование коэффициентов фильтра Гаусса с полосой пропускания
            int width = -(FILTER_LENGTH / 2 - 1);
            for (int i = 0; i < FILTER_LENGTH; i++)
            {
                int p = width + i;
                float y = (float)Math.Exp(-(p * p) / (2.0f * ar));
                float x = 2.0f * (float)Math.PI * fi * p;
                // Interleaved complex tap: real part at even index, imaginary at odd.
                transferFunction[2 * i] = y * (float)Math.Cos(x);
                transferFunction[2 * i + 1] = y * (float)Math.Sin(x);
            }

            return transferFunction;
        }

        /// <summary>
        /// Освобождение всех ресурсов
        /// </summary>
        public void Dispose()
        {
            _gptfBuffer?.Dispose();
            _program?.Dispose();
        }

        #endregion
    }
}
