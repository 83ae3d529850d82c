using ShaderCommonLibrary;
using MiraNeoMatrixShaderLibrary.Stages;
using OpenTK.Graphics.OpenGL;

namespace MiraNeoMatrixShaderLibrary
{
    /// <summary>
    /// Полноматричный c4*c4 обработчик
    /// </summary>
    public class MatrixFullProcessingHandler : ProcessingHandlerBase
    {
        #region Fields

        /// <summary>
        /// Настройки матричной 4*4 Миры
        /// </summary>
        private MiraNeoMatrixConstants _constants;
        /// <summary>
        /// Настройки изображения
        /// </summary>
        protected IMatrixFullContainer _config;
        /// <summary>
        /// Признак рассчитанного изображения
        /// </summary>
        protected bool _isReconstructed;
        /// <summary>
        /// Стадия обработки - подготовка данных
        /// </summary>
        protected PreparationStage _prepareStage;
        /// <summary>
        /// Стадия обработки - нормализация
        /// </summary>
        protected NormalizationStage _normStage;
        /// <summary>
        /// Стадия обработки - волновая коррекция
        /// </summary>
        protected WaveEliminationStage _waveStage;
        /// <summary>
        /// Стадия обработки - фильтрация разностей
        /// </summary>
        protected FiltrationStage _filterStage;
        /// <summary>
        /// Стадия обработки - ВРЧ
        /// </summary>
        protected TgcStage _tgcStage;
        /// <summary>
        /// Стадия обработки - алгоритм SAFT
        /// </summary>
        protected SaftStage _saftStage;
        /// <summary>
        /// Стадия обработки - формирование изображения
        /// </summary>
        protected ScreenStage _screenStage;

        /// <summary>
        /// Хранилище входных данных
        /// </summary>
        protected StorageBufferObject _inputBuffer;
        /// <summary>
        /// Хранилище итогового изображения
        /// </summary>
        protected StorageBufferObject _outputBuffer;
        /// <summary>
        /// Буфер промежуточных вычислений разностей сигналов
        /// </summary>
        protected StorageBufferObject _scalarBuffer;
        /// <summary>
        /// Буфер промежуточных фильтрации сигналов
        /// </summary>
        protected StorageBufferObject _complexBuffer;

        /// <summary>
        /// Отслеживание размера выходного изображения - ширина
        /// </summary>
        protected int _outputWidth;
        /// <summary>
        /// Отслеживание размера выходного изображения - высота
        /// </summary>
        protected int _outputHeight;
        /// <summary>
        /// Отслеживание размера выходного изображения - кол-во
        /// </summary>
        protected int _outputCount;

        /// <summary>
        /// Заготовка нулевых данных для сброса буфера
        /// </summary>
        protected float[] _emptyInputData;
        #endregion

        #region MatrixFullProcessingHandler

        /// <summary>
        /// Создать экземпляр класса обработки
        /// </summary>
        /// <param name="constants">настройки матричные 4*4 Мира</param>
        /// <param name="config">конфигурация изображения</param>
        public MatrixFullProcessingHandler(MiraNeoMatrixConstants constants, IMatrixFullContainer config)
        {
            // Constructor only records settings; no GPU objects exist until Initialize, so Do or
            // LoadData before it would use null buffers.
            _constants = constants;
            _config = config;
            _isReconstructed = false;
            _outputWidth = 0;
            _outputHeight = 0;
            _outputCount = 0;

            // Keys are added once here; a second Add of the same key would throw, so TimeLog must
            // start empty for this instance.
            TimeLog.Add("PREP", 0);
            TimeLog.Add("NORM", 0);
            TimeLog.Add("WAVE", 0);
            TimeLog.Add("GAUS", 0);
            TimeLog.Add("SAFT", 0);

            // Zero frame of the exact input size, kept so LoadData(null) can clear the buffer
            // without allocating each call.
            _emptyInputData = new float[_constants.INPUT_DATA_SIZE];
        }

        /// <summary>
        /// Инициализация обработки 
        /// </summary>
        public void Initialize()
        {
            // All GL work goes through the worker so it runs on the thread owning the GL context.
            _worker.Execute(() =>
            {
                // HACK: Очень много действий по инициализации и перезагрузке буферов
                // НЕЛЬЗЯ ДЕЛАТЬ ПЕРЕЗАГРУЗОК ПО ОБРАТНОВЫЗОВУ
                // ВСЕ ПЕРЕЗАГРУЗКИ ТОЛЬКО ЧЕРЕЗ ОТСЛЕЖИВАНИЕ ИЗМЕНЕНИЙ В CONFIG
                //
                // Зарождение буферов
                _inputBuffer?.Dispose();
                // Input and scalar buffers share one frame size, so the preparation stage can map
                // them one to one.
                _inputBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);
                _scalarBuffer?.Dispose();
                _scalarBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);
                _complexBuffer?.Dispose();
                // Twice the frame size: the filter writes a complex (two-float) value per sample.
                _complexBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE * 2);
                // Output buffer is only released here; it and the SAFT and screen stages are
                // rebuilt by Configure on the next Do.
                _outputBuffer?.Dispose();

                // Распад старых этапов обработки
                DisposeStages();

                // Создание этапов обработки
                _prepareStage = new PreparationStage(_constants);
                // Each stage compiles its shader in Init, so Init must follow construction before
                // Process is called.
                _prepareStage.Init();
                _normStage = new NormalizationStage(_constants);
                _normStage.Init();
                _waveStage = new WaveEliminationStage(_constants);
                _waveStage.Init();
                _filterStage = new FiltrationStage(_constants);
                _filterStage.Init();
                _tgcStage = new TgcStage(_constants);
                _tgcStage.Init();
            });

            // Zeroing the tracked size forces Configure to rebuild the output buffer and
            // size-dependent stages on the next run.
            _isReconstructed = false;
            _outputWidth = 0;
            _outputHeight = 0;
            _outputCount = 0;
        }

        /// <summary>
        /// Настройка параметров обработки
        /// </summary>
        protected void Configure()
        {
            // Rebuild only on a change of width, height or count, since SAFT and screen stages
            // bake the image size into their shaders.
            _worker.Execute(() =>
            {
                // Перезагрузка выходного буфера и пересоздание алгоритма остова
                if (_outputWidth != _config.ImageWidth ||
                    _outputHeight != _config.ImageHeight ||
                    _outputCount != _config.ImageCount)
                {
                    _outputBuffer?.Dispose();
                    // One float per pixel across all images, e.g. 256 * 256 * 4 = 262144 floats.
                    _outputBuffer = StorageBufferObject.CreateFloat(
                        _config.ImageWidth * _config.ImageHeight * _config.ImageCount);

                    _saftStage?.Dispose();
                    _screenStage?.Dispose();

                    _saftStage = new SaftStage(_constants, _config);
                    _saftStage.Init();
                    _screenStage = new ScreenStage(_constants, _config);
                    _screenStage.Init();

                    _outputWidth = _config.ImageWidth;
                    _outputHeight = _config.ImageHeight;
                    _outputCount = _config.ImageCount;
                }
            });

            // Any configure call invalidates the last image and timings until a run completes.
            ClearTimeLog();
            _isReconstructed = false;
        }

        /// <summary>
        /// Загрузка данных обработки
        /// </summary>
        /// <param name="data">Массив данных. При Null загружает нули</param>
        public void LoadData(float[] data)
        {
            _worker.Execute(() =>
            {
                // Загрузка
                if (data == null)
                {
                    // Null input uploads zeros instead of leaving the previous frame in the
                    // buffer.
                    _inputBuffer.Update(_emptyInputData);
                    return;
                }

                _inputBuffer.Update(data);
            });

            ClearTimeLog();
            _isReconstructed = false;
        }

        protected void DoPrepareStage()
        {
            _prepareStage.Process(_inputBuffer, _scalarBuffer, out bool input_overflow);

            // Overflow flag is reported back through the config each run, so the caller reads it
            // after Do.
            _config.InputOverflow = input_overflow;
        }

        protected void DoNormStage()
        {
            _normStage.Process(_scalarBuffer);
        }

        protected void DoWaveStage()
        {
            _waveStage.Process(_scalarBuffer, _config);
        }

        protected void DoFilterStage()
        {
            _filterStage.Process(_scalarBuffer, _complexBuffer, _config);
        }

        protected void DoTgcStage()
        {
            _tgcStage.Process(_complexBuffer, _config);
        }

        protected void DoSaftStage()
        {
            _saftStage.Process(_complexBuffer, _outputBuffer, _config);
        }

        protected void DoScreenStage()
        {
            _screenStage.Process(_outputBuffer);
        }

        /// <summary>
        /// Выполнить обработку
        /// </summary>
        public void Do()
        {
            // Configure runs first so a changed image size takes effect before SAFT writes the
            // output buffer.
            Configure();
            _worker.Execute(() =>
            {
                // Order matters: each stage reads the buffer the previous one wrote (input to
                // scalar, scalar to complex, complex to output).
                DoPrepareStage();
                DoNormStage();
                DoWaveStage();
                DoFilterStage();
                DoTgcStage();
                DoSaftStage();
                DoScreenStage();
            });

            _isReconstructed = true;
        }

        /// <summary>
        /// Выполнить обработку с измерением времени
        /// </summary>
        public void Do_Time()
        {
            Configure();
            _worker.Execute(() =>
            {
                // Drains earlier GPU work so it is not counted in the first stage time.
                GL.Finish();
                Watcher.Restart();
                DoPrepareStage();
                // Waits for the GPU to finish the stage; without it the stopwatch measures only
                // command submission.
                GL.Finish();
                Watcher.Stop();
                TimeLog["PREP"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoNormStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["NORM"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoWaveStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["WAVE"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                DoFilterStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["GAUS"] = Watcher.ElapsedMilliseconds;

                Watcher.Restart();
                // TGC time is measured but not stored in TimeLog; it has no key of its own.
                DoTgcStage();
                GL.Finish();
                Watcher.Stop();

                Watcher.Restart();
                DoSaftStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["SAFT"] = Watcher.ElapsedMilliseconds;

                // Screen stage runs untimed.
                DoScreenStage();
            });

            _isReconstructed = true;
        }

        /// <summary>
        /// Чтение данных изображения
        /// </summary>
        /// <returns>данные или null, если изображение не было построено после последней перезагрузки</returns>
        public float[] ReadData()
        {
            // Null means no image was built since the last Initialize, Configure or LoadData.
            if (!_isReconstructed)
            {
                return null;
            }

            return ReadFloatData(_outputBuffer);
        }

        private void DisposeStages()
        {
            _prepareStage?.Dispose();
            _normStage?.Dispose();
            _waveStage?.Dispose();
            _filterStage?.Dispose();
            _tgcStage?.Dispose();
            _saftStage?.Dispose();
            _screenStage?.Dispose();
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public override void Dispose()
        {
            // Flag is cleared before GPU release so ReadData returns null rather than reading a
            // freed buffer.
            _isReconstructed = false;
            ClearTimeLog();

            _worker.Execute(() =>
            {
                DisposeStages();
                _inputBuffer?.Dispose();
                _scalarBuffer?.Dispose();
                _complexBuffer?.Dispose();
                _outputBuffer?.Dispose();
            });

            // Base disposal comes last, after the worker has released GL objects.
            base.Dispose();
        }

        #endregion

        #region TEST

        /// <summary>
        /// Выполнить обработку тестового изображения сигналов
        /// </summary>
        public void DoTest()
        {
            // Same pipeline as Do without the TGC stage; the reconstructed flag stays unchanged.
            Configure();
            _worker.Execute(() =>
            {
                DoPrepareStage();
                DoNormStage();
                DoWaveStage();
                DoFilterStage();
                DoSaftStage();
                DoScreenStage();
            });
        }

        /// <summary>
        /// Чтение тестовых данных изображения
        /// </summary>
        /// <returns>данные</returns>
        public float[] ReadTestData()
        {
            // Reads regardless of the reconstructed flag, so it can return stale or zero contents.
            return ReadFloatData(_outputBuffer);
        }

        #endregion
    }
}
