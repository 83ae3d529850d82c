using ShaderCommonLibrary;
using MiraNeoMatrixShaderLibrary.Stages;
using OpenTK.Graphics.OpenGL;

namespace MiraNeoMatrixShaderLibrary
{
    /// <summary>
    /// Треугольно-матричный обработчик
    /// </summary>
    public class MatrixTriangleProcessingHandler : ProcessingHandlerBase
    {
        #region Fields

        /// <summary>
        /// Настройки матричной 4*4 Миры
        /// </summary>
        private MiraNeoMatrixConstants _constants;
        /// <summary>
        /// Настройки изображения
        /// </summary>
        protected IMatrixTriangleContainer _config;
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
        protected WaveEliminationTriangleStage _waveStage;
        /// <summary>
        /// Стадия обработки - фильтрация разностей
        /// </summary>
        protected FiltrationStage _filterStage;
        /// <summary>
        /// Стадия обработки - ВРЧ
        /// </summary>
        protected TgcStage _tgcStage;
        /// <summary>
        /// Стадия обработки - алгоритм SAFT1Triangle
        /// </summary>
        protected SaftTriangle1Stage _saft1Stage;
        /// <summary>
        /// Стадия обработки - алгоритм SAFT2Triangle
        /// </summary>
        protected SaftTriangle2Stage _saft2Stage;
        /// <summary>
        /// Стадия обработки - алгоритм SAFT4Triangle
        /// </summary>
        protected SaftTriangle4Stage _saft4Stage;
        /// <summary>
        /// Стадия обработки - алгоритм билинейной интерполяции
        /// </summary>
        protected Interpolation2Stage _interp2Stage;
        /// <summary>
        /// Стадия обработки - алгоритм билинейной интерполяции
        /// </summary>
        protected Interpolation4Stage _interp4Stage;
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

        #region MatrixTriangleProcessingHandler

        /// <summary>
        /// Создать экземпляр класса обработки
        /// </summary>
        /// <param name="constants">настройки матричные 4*4 Мира</param>
        /// <param name="config">конфигурация изображения</param>
        public MatrixTriangleProcessingHandler(MiraNeoMatrixConstants constants, IMatrixTriangleContainer config)
        {
            // Constructor only records settings; GPU objects appear in Initialize.
            _constants = constants;
            _config = config;
            _isReconstructed = false;
            _outputWidth = 0;
            _outputHeight = 0;
            _outputCount = 0;

            // Keys are added once; repeated Add of the same key would throw.
            TimeLog.Add("PREP", 0);
            TimeLog.Add("NORM", 0);
            TimeLog.Add("WAVE", 0);
            TimeLog.Add("GAUS", 0);
            TimeLog.Add("SAFT", 0);

            // Zero frame sized to the triangular pair count, used for LoadData(null).
            _emptyInputData = new float[_constants.INPUT_DATA_SIZE];
        }

        /// <summary>
        /// Инициализация обработки 
        /// </summary>
        public void Initialize()
        {
            // All GL work runs through the worker on the context thread.
            _worker.Execute(() =>
            {
                // HACK: Очень много действий по инициализации и перезагрузке буферов
                // НЕЛЬЗЯ ДЕЛАТЬ ПЕРЕЗАГРУЗОК ПО ОБРАТНОВЫЗОВУ
                // ВСЕ ПЕРЕЗАГРУЗКИ ТОЛЬКО ЧЕРЕЗ ОТСЛЕЖИВАНИЕ ИЗМЕНЕНИЙ В CONFIG
                //
                // Зарождение буферов
                _inputBuffer?.Dispose();
                _inputBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);
                _scalarBuffer?.Dispose();
                _scalarBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE);
                _complexBuffer?.Dispose();
                // Twice the frame size to hold a complex value per sample after filtering.
                _complexBuffer = StorageBufferObject.CreateFloat(_constants.INPUT_DATA_SIZE * 2);
                // Output is released here and recreated by Configure on the next run.
                _outputBuffer?.Dispose();

                // Распад старых этапов обработки
                DisposeStages();

                // Создание этапов обработки
                _prepareStage = new PreparationStage(_constants);
                _prepareStage.Init();
                _normStage = new NormalizationStage(_constants);
                _normStage.Init();
                // Triangular layout uses its own wave stage, since pair indexing differs from the
                // full layout.
                _waveStage = new WaveEliminationTriangleStage(_constants);
                _waveStage.Init();
                _filterStage = new FiltrationStage(_constants);
                _filterStage.Init();
                _tgcStage = new TgcStage(_constants);
                _tgcStage.Init();
            });

            // Zeroing the tracked size forces a rebuild of size-dependent stages on the next
            // Configure.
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
            // Rebuild only when width, height or count changes; those values are baked into the
            // shaders.
            _worker.Execute(() =>
            {
                // Перезагрузка выходного буфера и пересоздание алгоритма остова
                if (_outputWidth != _config.ImageWidth ||
                    _outputHeight != _config.ImageHeight ||
                    _outputCount != _config.ImageCount)
                {
                    _outputBuffer?.Dispose();
                    // One float per pixel across all images.
                    _outputBuffer = StorageBufferObject.CreateFloat(
                        _config.ImageWidth * _config.ImageHeight * _config.ImageCount);

                    // All three SAFT variants and both interpolations are rebuilt together, so
                    // MatrixQuality can change between runs without a new Configure rebuild.
                    _saft1Stage?.Dispose();
                    _saft2Stage?.Dispose();
                    _saft4Stage?.Dispose();
                    _interp2Stage?.Dispose();
                    _interp4Stage?.Dispose();
                    _screenStage?.Dispose();

                    _saft1Stage = new SaftTriangle1Stage(_constants, _config);
                    _saft1Stage.Init();
                    _saft2Stage = new SaftTriangle2Stage(_constants, _config);
                    _saft2Stage.Init();
                    _saft4Stage = new SaftTriangle4Stage(_constants, _config);
                    _saft4Stage.Init();
                    _interp2Stage = new Interpolation2Stage(_constants, _config);
                    _interp2Stage.Init();
                    _interp4Stage = new Interpolation4Stage(_constants, _config);
                    _interp4Stage.Init();

                    _screenStage = new ScreenStage(_constants, _config);
                    _screenStage.Init();

                    _outputWidth = _config.ImageWidth;
                    _outputHeight = _config.ImageHeight;
                    _outputCount = _config.ImageCount;
                }
            });

            // Configuring invalidates the last image and timings.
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
                    // Null input uploads zeros so no earlier frame leaks into the next run.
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

            // Overflow is reported back through the config after each run.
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
            // Quality 2 or 4 reconstructs a sparser grid, then interpolation fills the rest of the
            // full-size buffer in place; any other value uses the full-resolution SAFT with no
            // interpolation.
            if (_config.MatrixQuality == 2)
            {
                // SAFT ССС
                _saft2Stage.Process(_complexBuffer, _outputBuffer, _config);
                // Интерполяция
                _interp2Stage.Process(_outputBuffer);
            }
            else if (_config.MatrixQuality == 4)
            {
                // SAFT ССС
                _saft4Stage.Process(_complexBuffer, _outputBuffer, _config);
                // Интерполяция
                _interp4Stage.Process(_outputBuffer);
            }
            else
            {
                // SAFT ССС
                _saft1Stage.Process(_complexBuffer, _outputBuffer, _config);
            }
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
            // Configure first so the output buffer and SAFT stages match the current image size.
            Configure();
            _worker.Execute(() =>
            {
                // Each stage consumes the buffer written by the one before, so the order cannot
                // change.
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
                // Drains earlier GPU work so it is not billed to the first stage.
                GL.Finish();
                Watcher.Restart();
                DoPrepareStage();
                // Waits for GPU completion; otherwise only submission time is measured.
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
                // TGC is timed but its value is not stored.
                DoTgcStage();
                GL.Finish();
                Watcher.Stop();

                Watcher.Restart();
                // SAFT time includes interpolation when quality is 2 or 4.
                DoSaftStage();
                GL.Finish();
                Watcher.Stop();
                TimeLog["SAFT"] = Watcher.ElapsedMilliseconds;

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
            // Null until a run completes after the last Initialize, Configure or LoadData.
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
            _saft1Stage?.Dispose();
            _saft2Stage?.Dispose();
            _saft4Stage?.Dispose();
            _interp2Stage?.Dispose();
            _interp4Stage?.Dispose();
            _screenStage?.Dispose();
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public override void Dispose()
        {
            // Flag is cleared first so ReadData cannot read the freed output buffer.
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

            base.Dispose();
        }

        #endregion

        #region TEST

        /// <summary>
        /// Выполнить обработку тестового изображения сигналов
        /// </summary>
        public void DoTest()
        {
            // Pipeline without TGC; the reconstructed flag is not set.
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
            // Ignores the reconstructed flag, so contents may be stale.
            return ReadFloatData(_outputBuffer);
        }

        #endregion
    }
}
