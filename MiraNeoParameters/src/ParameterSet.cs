using LicensingEngine;

namespace MiraNeoParameters
{
  /// <summary>
  /// Основной класс - набор параметров
  /// </summary>
  public class ParameterSet
  {
    /// <summary>
    /// Класс с информацией о лицензии и доступности различных функций/опций
    /// </summary>
    public FeaturesContainer FeaturesContainer { get; set; }

    /// <summary>
    /// Язык
    /// </summary>
    public LanguageItem Language;

    /// <summary>
    /// Единицы измерения
    /// </summary>
    public MeasureUnitItem MeasureUnit;

    /// <summary>
    /// Макет основного экрана
    /// </summary>
    public LayoutItem Layout;

    /// <summary>
    /// Лазер
    /// </summary>
    public LaserItem Laser;

    /// <summary>
    /// Звуковой сигнал в приемнике DAQ
    /// </summary>
    public SoundDaqItem SoundDaq;

    /// <summary>
    /// Звуковой сигнал в ручной панели управления
    /// </summary>
    public SoundToolbarItem SoundToolbar;

    /// <summary>
    /// Сохранение скриншотов с главного экрана
    /// </summary>
    public SaveScreenshotItem SaveScreenshot;

    //Wi-Fi

    /// <summary>
    /// Папка для сохранения измерений
    /// </summary>
    public DataFolderItem DataFolder;

    /// <summary>
    /// Индикатор точки доступа
    /// </summary>
    public AccessPointTypeItem AccessPointType;

    /// <summary>
    /// IP адрес точки доступа
    /// </summary>
    public AccessPointSubnetItem AccessPointSubnet;

    /// <summary>
    /// Debug мерения
    /// </summary>
    public DebugMeasurementItem DebugMeasurement;

    /// <summary>
    /// Benchmark
    /// </summary>
    public BenchmarkItem Benchmark;

    /// <summary>
    /// Измерение времени
    /// </summary>
    public TimeEstimationContainer TimeContainer;

    /// <summary>
    /// Сохранение данных после реконструкции
    /// </summary>
    public SaveReconstructedDataItem SaveReconstructedData;

    /// <summary>
    /// Внутренний параметр, который управляет включением непрерывных измерений
    /// </summary>
    public ContinuousMeasurementItem ContinuousMeasurement;

    /// <summary>
    /// Информация об активной точке доступа Wi-Fi
    /// </summary>
    public SSIDParameterItem SSIDParameters;

    /// <summary>
    /// Текущая конфигурация подключения к дефектоскопу
    /// </summary>
    public ConnectionConfigurationItem ConnectionConfiguration;

    /// <summary>
    /// Режим просмотра главного экрана
    /// </summary>
    public MainViewModeItem MainViewMode;

    /// <summary>
    /// Информация о батарее
    /// </summary>
    public BatteryInfoItem BatteryInfo;

    /// <summary>
    /// Коэффициент усиления цвета
    /// </summary>
    public ColorGainItem ColorGain;

    /// <summary>
    /// Длина прямоугольника вводимого сигнала
    /// </summary>
    public VectorLengthCombinedItem VectorLength;

    /// <summary>
    /// Коэффициент усиления
    /// </summary>
    public AmplificationItem Amplification;

    /// <summary>
    /// Аналоговое усиление
    /// </summary>
    public AnalogGainItem AnalogGain;

    /// <summary>
    /// TGC
    /// </summary>
    public HardwareTGCItem HardwareTGC;

    /// <summary>
    /// Задержка TGC
    /// </summary>
    public HardwareTGCDelayItem HardwareTGCDelay;

    /// <summary>
    /// Частота
    /// </summary>
    public OperatingFrequencyItem OperatingFrequency;

    /// <summary>
    /// Количество периодов
    /// </summary>
    public PeriodsCountItem PeriodCount;

    /// <summary>
    /// Режим измерения: 1 х 8
    /// </summary>
    public ArrayModeItem ArrayMode;

    /// <summary>
    /// Линейное усреднение
    /// </summary>
    public LinearAveragingItem LinearAveraging;

    /// <summary>
    /// Увеличение энергии для толстых объектов
    /// </summary>
    public EnergyBoostingItem EnergyBoosting;

    /// <summary>
    /// Программный TGC
    /// </summary>
    public SoftwareTGCItem SoftwareTGC;

    /// <summary>
    /// Задержка программного TGC
    /// </summary>
    public SoftwareTGCDelayItem SoftwareTGCDelay;

    /// <summary>
    /// Ограничиватель с целью уменьшения поверхностной волны
    /// </summary>
    public SWfilteringItem SWfiltering;

    /// <summary>
    /// Автоматический расчет скорости
    /// </summary>
    public UseComputedVelocityItem UseComputedVelocity;

    /// <summary>
    /// Скорость звука
    /// </summary>
    public MaterialVelocityItem MaterialVelocity;

    /// <summary>
    /// Задержка призмы
    /// </summary>
    public DPYDelayItem DPYDelay;

    /// <summary>
    /// Ширина полосы фильтра
    /// </summary>
    public FilterBandwidthItem FilterBandwidth;

    /// <summary>
    /// Качество изображения
    /// </summary>
    public ImageQualityItem ImageQuality;

    /// <summary>
    /// Сглаживание
    /// </summary>
    public ImageSmothingItem ImageSmoothing;

    /// <summary>
    /// Шаг обновления изображения в режиме 2D или 3D
    /// </summary>
    public MatrixSliceStepItem MatrixStep;

    /// <summary>
    /// Масштаб в режиме секторного изображения
    /// </summary>
    public SectorZoomItem SectorZoom;

    /// <summary>
    /// Выбор отображения части сектора
    /// </summary>
    public SectorPanItem SectorPan;

    //A-scan

    /// <summary>
    /// Видимость в А-скане огибающей чувствительности
    /// </summary>
    public AscanTgcVisibilityItem AscanTGCVisibility;

    /// <summary>
    /// Параметры вида А-скана
    /// </summary>
    public AscanViewItem AscanView;

    /// <summary>
    /// Параметры осей
    /// </summary>
    public AxisPositionItem AxisPosition;

    /// <summary>
    /// Частота повторения импульсов
    /// </summary>
    public PulseRepetitionRateItem PulseRepetitionRate;

    /// <summary>
    /// Кол-во усреднений А-скана
    /// </summary>
    public AscanAveragingItem AscanAveraging;

    /// <summary>
    /// Начало диапазона развертки
    /// </summary>
    public AscanInitRangeItem AscanInitRange;

    /// <summary>
    /// Передатчик 8х4 раздельный разъем
    /// </summary>
    public Single8x4TransmitterItem Single8x4Transmitter;

    /// <summary>
    /// Приемник 8х4 раздельный разъем
    /// </summary>
    public Single8x4ReceiverItem Single8x4Receiver;

    /// <summary>
    /// Передатчик 8х4 четверной разъем
    /// </summary>
    public Quadro8x4TransmitterItem Quadro8x4Transmitter;

    /// <summary>
    /// Передатчик 16х4 раздельный разъем
    /// </summary>
    public Single16x4TransmitterItem Single16x4Transmitter;

    /// <summary>
    /// Приемник 16х4 раздельный разъем
    /// </summary>
    public Single16x4ReceiverItem Single16x4Receiver;

    /// <summary>
    /// Передатчик 16х4 четверной разъем
    /// </summary>
    public Quadro16x4TransmitterItem Quadro16x4Transmitter;

    /// <summary>
    /// Выбор датчика для массива с количество каналов больше 8х4
    /// </summary>
    public FarmSwitcherItem FarmSwitcher;

    /// <summary>
    /// Вид А-скана
    /// </summary>
    public AscanRepresentationItem AscanRepresentation;

    /// <summary>
    /// Режим работы А-скана
    /// </summary>
    public AscanAlgorithmItem AscanAlgorithm;

    /// <summary>
    /// Способ взаимодействия строб-ворот
    /// </summary>
    public GateInteractionItem AscanGateInteraction;

    /// <summary>
    /// Строб-ворота 1
    /// </summary>
    public GateDescriptionItem AscanGateFirst;

    /// <summary>
    /// Строб-ворота 2
    /// </summary>
    public GateDescriptionItem AscanGateSecond;

    /// <summary>
    /// Перегрузка А-скана
    /// </summary>
    public OverflowResultItem AnalysisOverflowResult;

    /// <summary>
    /// Амплитуда сигнала А
    /// </summary>
    public AnalysisAmplitudeFirstResultItem AscanAmplitudeFirstResult;
    /// <summary>
    /// Время сигнала А
    /// </summary>
    public AnalysisTimeFirstResultItem AscanTimeFirstResult;

    /// <summary>
    /// Амплитуда сигнала В
    /// </summary>
    public AnalysisAmplitudeSecondResultItem AscanAmplitudeSecondResult;
    /// <summary>
    /// Время сигнала В
    /// </summary>
    public AnalysisTimeSecondResultItem AscanTimeSecondResult;

    /// <summary>
    /// Разность амплитуд
    /// </summary>
    public AnalysisAmplitudeDeltaResultItem AscanAmplitudeDeltaResult;
    /// <summary>
    /// Разница во времени прихода эхо-сигналов
    /// </summary>
    public AnalysisTimeDeltaResultItem AscanTimeDeltaResult;

    /// <summary>
    /// Значения в А-скане для датчика 8х4
    /// </summary>
    public Pair8x4SensorItem Pair8x4Sensor;

    //Metrology

    /// <summary>
    /// Начало окна Metrology
    /// </summary>
    public MetrologyWindowBeginItem MetrologyWindowBegin;

    /// <summary>
    /// Длина окна Metrology
    /// </summary>
    public MetrologyWindowLengthItem MetrologyWindowLength;

    /// <summary>
    /// Базовое усиление в режиме Metrology
    /// </summary>
    public MetrologyBaseGainItem MetrologyBaseGain;

    /// <summary>
    /// Допуск в режиме Metrology
    /// </summary>
    public MetrologyToleranceItem MetrologyTolerance;

    /// <summary>
    /// Алгоритм метрологии
    /// </summary>
    public AscanAlgorithmItem MetrologyAlgorithm;

    /// <summary>
    /// Способ взаимодействия строб-ворот метрологии
    /// </summary>
    public MetrologyGateInteractionItem MetrologyGateInteraction;

    /// <summary>
    /// Строб-ворота метрологии эхо
    /// </summary>
    public GateDescriptionItem MetrologyForwardGate;

    /// <summary>
    /// Строб-ворота метрологии ЗЭ
    /// </summary>
    public GateDescriptionItem MetrologyBackwardGate;

    /// <summary>
    /// Амплитуда эхо-сигнала
    /// </summary>
    public AnalysisAmplitudeFirstResultItem MetrologyForwardAmplitudeResult;
    /// <summary>
    /// Время прихода эхо-сигнала
    /// </summary>
    public AnalysisTimeFirstResultItem MetrologyForwardTimeResult;

    /// <summary>
    /// Амплитуда задней стенки эхо-сигнала
    /// </summary>
    public AnalysisAmplitudeSecondResultItem MetrologyBackwardAmplitudeResult;
    /// <summary>
    /// Время прихода задней стенки эхо-сигнала
    /// </summary>
    public AnalysisTimeSecondResultItem MetrologyBackwardTimeResult;

    /// <summary>
    /// Разность амплитуд между задней стенкой и эхом
    /// </summary>
    public AnalysisAmplitudeDeltaResultItem MetrologyAmplitudeDeltaResult;
    /// <summary>
    /// Разность времени между задней стенкой и эхом
    /// </summary>
    public AnalysisTimeDeltaResultItem MetrologyTimeDeltaResult;

    /// <summary>
    /// Перегрузка
    /// </summary>
    public OverflowResultItem ProcessingOverflow;

    /// <summary>
    /// Скорость звука
    /// </summary>
    public VelocityResultItem ProcessingVelocity;

    /// <summary>
    /// Результат измерения задержки
    /// </summary>
    public DelayResultItem ProcessingDelay;

    /// <summary>
    /// Амплитуда сигнала секторного изображения
    /// </summary>
    public SectorAmplitudeResultItem CursorAmplitude;

    /// <summary>
    /// Суммарная задержка
    /// </summary>
    public DPYDelayCombinedItem CombinedDelay;

    /// <summary>
    /// Тип курсора В-скана
    /// </summary>
    public CursorTypeItem CursorType;

    /// <summary>
    /// Вид 3D В-скана
    /// </summary>
    public RenderingTypeItem BscanRenderingType;

    /// <summary>
    /// Вид проекции В-скана
    /// </summary>
    public VolumeViewItem BscanVolumeView;

    /// <summary>
    /// Дополнительный вид В-скана
    /// </summary>
    public VolumeHelpedViewItem BscanVolumeHelpedView;

    /// <summary>
    /// Настройки проекции В-скана
    /// </summary>
    public ProjectionScalingItem BscanProjectionScaling;

    /// <summary>
    /// Видимость коробки, ограничивающей изображение
    /// </summary>
    public BoundingBoxVisibilityItem BscanBoundingBoxVisibility;

    /// <summary>
    /// Видимость окна навигатора
    /// </summary>
    public NavigatorVisibilityItem BscanNavigatorVisibility;

    /// <summary>
    /// Порог В-скана
    /// </summary>
    public MipThresholdItem BscanThreshold;

    /// <summary>
    /// Непрозрачность в В-скане
    /// </summary>
    public TextureOpacityItem BscanOpacity;

    /// <summary>
    /// Уровень изоповерхности
    /// </summary>
    public IsoLevelItem BscanIsoLevel;

    /// <summary>
    /// Обрезка изображения В-скана
    /// </summary>
    public TruncateProjectionItem BscanTruncateProjection;

    /// <summary>
    /// Положение X курсоров В-скана
    /// </summary>
    public XCrossCursorItem BscanCrossCursorX;

    /// <summary>
    /// Положение Y курсоров В-скана
    /// </summary>
    public YCrossCursorItem BscanCrossCursorY;

    /// <summary>
    /// Положение Z курсоров В-скана
    /// </summary>
    public ZCrossCursorItem BscanCrossCursorZ;

    /// <summary>
    /// Размер курсора X В-скана
    /// </summary>
    public CursorSizeItem BscanCursorSizeX;

    /// <summary>
    /// Размер курсора Y В-скана
    /// </summary>
    public CursorSizeItem BscanCursorSizeY;

    /// <summary>
    /// Размер курсора Z В-скана
    /// </summary>
    public CursorSizeItem BscanCursorSizeZ;

    /// <summary>
    /// Х координата В-скана
    /// </summary>
    public PositionResultItem BscanFoundPositionX;

    /// <summary>
    /// Y координата В-скана
    /// </summary>
    public PositionResultItem BscanFoundPositionY;

    /// <summary>
    /// Z координата В-скана
    /// </summary>
    public PositionResultItem BscanFoundPositionZ;

    /// <summary>
    /// Положение проекции Y В-скана в пикселях
    /// </summary>
    public SliceIndexYItem BscanSliceY;

    /// <summary>
    /// Положение проекции X В-скана в пикселях
    /// </summary>
    public SliceIndexXItem BscanSliceX;

    /// <summary>
    /// Положение проекции Z В-скана в пикселях
    /// </summary>
    public SliceIndexZItem BscanSliceZ;

    /// <summary>
    /// Положение начала выбранной области в вокселях для Y В-скана
    /// </summary>
    public GateBeginIndexYItem BscanGateYBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для Y В-скана
    /// </summary>
    public GateEndIndexYItem BscanGateYEnd;

    /// <summary>
    /// Положение начала выбранной области в вокселях для X В-скана
    /// </summary>
    public GateBeginIndexXItem BscanGateXBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для X В-скана
    /// </summary>
    public GateEndIndexXItem BscanGateXEnd;

    /// <summary>
    /// Положение начала выбранной области в вокселях для Z В-скана
    /// </summary>
    public GateBeginIndexZItem BscanGateZBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для Z В-скана
    /// </summary>
    public GateEndIndexZItem BscanGateZEnd;

    //Внутренние параметры трещин

    /// <summary>
    /// Вид 3D трещин
    /// </summary>
    public RenderingTypeItem CrackRenderingType;

    /// <summary>
    /// Вид проекции трещин
    /// </summary>
    public VolumeViewItem CrackVolumeView;

    /// <summary>
    /// Дополнительный вид трещин
    /// </summary>
    public VolumeHelpedViewItem CrackVolumeHelpedView;

    /// <summary>
    /// Настройки проекции трещин
    /// </summary>
    public ProjectionScalingItem CrackProjectionScaling;

    /// <summary>
    /// Видимость коробки, ограничивающей изображение трещин
    /// </summary>
    public BoundingBoxVisibilityItem CrackBoundingBoxVisibility;

    /// <summary>
    /// Видимость окна навигатора трещин
    /// </summary>
    public NavigatorVisibilityItem CrackNavigatorVisibility;

    /// <summary>
    /// Порог трещин
    /// </summary>
    public MipThresholdItem CrackThreshold;

    /// <summary>
    /// Непрозрачность в трещинах
    /// </summary>
    public TextureOpacityItem CrackOpacity;

    /// <summary>
    /// Уровень изоповерхности проекции трещин
    /// </summary>
    public IsoLevelItem CrackIsoLevel;

    /// <summary>
    /// Обрезка изображения трещин
    /// </summary>
    public TruncateProjectionItem CrackTruncateProjection;

    /// <summary>
    /// Положение X курсоров трещин
    /// </summary>
    public XCrossCursorItem CrackCrossCursorX;

    /// <summary>
    /// Положение Y курсоров трещин
    /// </summary>
    public YCrossCursorItem CrackCrossCursorY;

    /// <summary>
    /// Положение Z курсоров трещин
    /// </summary>
    public ZCrossCursorItem CrackCrossCursorZ;

    /// <summary>
    /// Размер курсора X трещин
    /// </summary>
    public CursorSizeItem CrackCursorSizeX;

    /// <summary>
    /// Размер курсора Y трещин
    /// </summary>
    public CursorSizeItem CrackCursorSizeY;

    /// <summary>
    /// Размер курсора Z трещин
    /// </summary>
    public CursorSizeItem CrackCursorSizeZ;

    /// <summary>
    /// Найденное положение X трещины
    /// </summary>
    public PositionResultItem CrackFoundPositionX;

    /// <summary>
    /// Найденное положение Y трещины
    /// </summary>
    public PositionResultItem CrackFoundPositionY;

    /// <summary>
    /// Найденное положение Z трещины
    /// </summary>
    public PositionResultItem CrackFoundPositionZ;

    /// <summary>
    /// Положение проекции Y трещин в пикселях
    /// </summary>
    public SliceIndexYItem CrackSliceY;

    /// <summary>
    /// Положение проекции X трещин в пикселях
    /// </summary>
    public SliceIndexXItem CrackSliceX;

    /// <summary>
    /// Положение проекции Z трещин в пикселях
    /// </summary>
    public SliceIndexZItem CrackSliceZ;

    /// <summary>
    /// Положение начала выбранной области в вокселях для Y трещин
    /// </summary>
    public GateBeginIndexYItem CrackGateYBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для Y трещин
    /// </summary>
    public GateEndIndexYItem CrackGateYEnd;

    /// <summary>
    /// Положение начала выбранной области в вокселях для X трещин
    /// </summary>
    public GateBeginIndexXItem CrackGateXBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для X трещин
    /// </summary>
    public GateEndIndexXItem CrackGateXEnd;

    /// <summary>
    /// Положение начала выбранной области в вокселях для Z трещин
    /// </summary>
    public GateBeginIndexZItem CrackGateZBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для Z трещин
    /// </summary>
    public GateEndIndexZItem CrackGateZEnd;

    //Map

    /// <summary>
    /// Начало карты в глобальной системе координат: x
    /// </summary>
    public MapOriginXItem MapOriginX;

    /// <summary>
    /// Начало карты  в глобальной системе координат: y
    /// </summary>
    public MapOriginYItem MapOriginY;

    /// <summary>
    /// Шаг карты: x
    /// </summary>
    public MapStepXItem MapStepX;

    /// <summary>
    /// Шаг карты: y
    /// </summary>
    public MapStepYItem MapStepY;


    /// <summary>
    /// Размер карты: x
    /// </summary>
    public MapSizeXItem MapSizeX;

    /// <summary>
    /// Размер карты: y
    /// </summary>
    public MapSizeYItem MapSizeY;

    /// <summary>
    /// Положение курсора на карте
    /// </summary>
    public MapCursorPositionItem MapCursorPosition;

    /// <summary>
    /// Количество импульсов
    /// </summary>
    public MapShotsItem MapShots;


    /// <summary>
    /// Ориентация карты
    /// </summary>
    public MapScanDirectionItem MapDirection;

    /// <summary>
    /// Способ совмещения карт
    /// </summary>
    public MapCompoundItem MapCompound;

    /// <summary>
    /// Вид 3D карты
    /// </summary>
    public RenderingTypeItem MapRenderingType;

    /// <summary>
    /// Вид проекции карты
    /// </summary>
    public VolumeViewItem MapVolumeView;

    /// <summary>
    /// Дополнительный вид карты
    /// </summary>
    public VolumeHelpedViewItem MapVolumeHelpedView;

    /// <summary>
    /// Настройки проекции карты
    /// </summary>
    public ProjectionScalingItem MapProjectionScaling;

    /// <summary>
    /// Видимость коробки, ограничивающей изображение карты
    /// </summary>
    public BoundingBoxVisibilityItem MapBoundingBoxVisibility;

    /// <summary>
    /// Видимость окна навигатора карты
    /// </summary>
    public NavigatorVisibilityItem MapNavigatorVisibility;

    /// <summary>
    /// Порог карты zmin, zmax
    /// </summary>
    public MipThresholdItem MapThreshold;

    /// <summary>
    /// Непрозрачность в карте
    /// </summary>
    public TextureOpacityItem MapOpacity;

    /// <summary>
    /// Уровень изоповерхности проекции карты
    /// </summary>
    public IsoLevelItem MapIsoLevel;

    /// <summary>
    /// Обрезка изображения карты
    /// </summary>
    public TruncateProjectionItem MapTruncateProjection;

    /// <summary>
    /// Положение X курсоров карты
    /// </summary>
    public XCrossCursorItem MapCrossCursorX;

    /// <summary>
    /// Положение Y курсоров карты
    /// </summary>
    public YCrossCursorItem MapCrossCursorY;

    /// <summary>
    /// Положение Z курсоров карты
    /// </summary>
    public ZCrossCursorItem MapCrossCursorZ;

    /// <summary>
    /// Размер курсора X карты
    /// </summary>
    public CursorSizeItem MapCursorSizeX;

    /// <summary>
    /// Размер курсора Y карты
    /// </summary>
    public CursorSizeItem MapCursorSizeY;

    /// <summary>
    /// Размер курсора Z карты
    /// </summary>
    public CursorSizeItem MapCursorSizeZ;

    /// <summary>
    /// Найденное положение X карты
    /// </summary>
    public PositionResultItem MapFoundPositionX;

    /// <summary>
    /// Найденное положение Y карты
    /// </summary>
    public PositionResultItem MapFoundPositionY;

    /// <summary>
    /// Найденное положение Z карты
    /// </summary>
    public PositionResultItem MapFoundPositionZ;

    /// <summary>
    /// Положение проекции Y карты в пикселях
    /// </summary>
    public SliceIndexYItem MapSliceY;

    /// <summary>
    /// Положение проекции X карты в пикселях
    /// </summary>
    public SliceIndexXItem MapSliceX;

    /// <summary>
    /// Положение проекции Z карты в пикселях
    /// </summary>
    public SliceIndexZItem MapSliceZ;

    /// <summary>
    /// Положение начала выбранной области в вокселях для Y карты
    /// </summary>
    public GateBeginIndexYItem MapGateYBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для Y карты
    /// </summary>
    public GateEndIndexYItem MapGateYEnd;

    /// <summary>
    /// Положение начала выбранной области в вокселях для X карты
    /// </summary>
    public GateBeginIndexXItem MapGateXBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для X карты
    /// </summary>
    public GateEndIndexXItem MapGateXEnd;

    /// <summary>
    /// Положение начала выбранной области в вокселях для Z карты
    /// </summary>
    public GateBeginIndexZItem MapGateZBegin;

    /// <summary>
    /// Положение окончания выбранной области в вокселях для Z карты
    /// </summary>
    public GateEndIndexZItem MapGateZEnd;

    /// <summary>
    /// Создание набора параметров
    /// </summary>
    public void CreateParameters()
    {
      // Every item here is created fresh, so calling this again replaces all previous instances,
      // and any handlers or references held elsewhere to the old ones stop seeing changes.
      Language = new LanguageItem();
      // Units are created locked, so the operator cannot change them through this item.
      MeasureUnit = new MeasureUnitItem() { IsChangable = false };
      Layout = new LayoutItem();
      Laser = new LaserItem();
      SoundDaq = new SoundDaqItem();
      SoundToolbar = new SoundToolbarItem();
      SaveScreenshot = new SaveScreenshotItem();

      DataFolder = new DataFolderItem();

      // Items marked IsExpert are grouped apart from the ordinary settings; the flag is set here
      // at creation rather than inside each item class.
      AccessPointType = new AccessPointTypeItem() { IsExpert = true };
      AccessPointSubnet = new AccessPointSubnetItem() { IsExpert = true };
      // FeaturesContainer must be assigned before CreateParameters is called, because this line
      // and the later license checks dereference it. If it is null, creation stops partway and
      // leaves the earlier fields set and the later ones null.
      DebugMeasurement = new DebugMeasurementItem(FeaturesContainer.HasFeature(FeatureType.Developer)) { IsExpert = true };
      Benchmark = new BenchmarkItem() { IsExpert = true };
      // Unlike its neighbours, TimeContainer is a container rather than an item and gets no
      // IsExpert flag.
      TimeContainer = new TimeEstimationContainer();
      SaveReconstructedData = new SaveReconstructedDataItem() { IsExpert = true };
      ContinuousMeasurement = new ContinuousMeasurementItem() { IsExpert = true };
      SSIDParameters = new SSIDParameterItem();
      ConnectionConfiguration = new ConnectionConfigurationItem();

      MainViewMode = new MainViewModeItem();
      BatteryInfo = new BatteryInfoItem();
      
      ColorGain = new ColorGainItem();

      // The licensed EBoosting feature is read once, at creation. Granting or revoking the
      // license later does not change this item until the set is rebuilt.
      VectorLength = new VectorLengthCombinedItem(FeaturesContainer.HasFeature(FeatureType.EBoosting));
      Amplification = new AmplificationItem() { IsExpert = true };
      AnalogGain = new AnalogGainItem();
      HardwareTGC = new HardwareTGCItem();
      HardwareTGCDelay = new HardwareTGCDelayItem();
      OperatingFrequency = new OperatingFrequencyItem();
      PeriodCount = new PeriodsCountItem();

      ArrayMode = new ArrayModeItem();

      LinearAveraging = new LinearAveragingItem();
      EnergyBoosting = new EnergyBoostingItem();
      SoftwareTGC = new SoftwareTGCItem();
      SoftwareTGCDelay = new SoftwareTGCDelayItem();
      SWfiltering = new SWfilteringItem();
      UseComputedVelocity = new UseComputedVelocityItem();
      MaterialVelocity = new MaterialVelocityItem();
      DPYDelay = new DPYDelayItem() { IsExpert = true };
      FilterBandwidth = new FilterBandwidthItem();
      
      ImageQuality = new ImageQualityItem();
      ImageSmoothing = new ImageSmothingItem();
      // The matrix step is both expert-only and locked, so it keeps its default value through this
      // item.
      MatrixStep = new MatrixSliceStepItem() { IsExpert = true, IsChangable = false };
      // SectorZoom gets the same EBoosting flag as VectorLength, read at the same moment.
      SectorZoom = new SectorZoomItem(FeaturesContainer.HasFeature(FeatureType.EBoosting));
      // SectorPan takes the SectorZoom instance, so SectorZoom must be created first. Replacing
      // SectorZoom afterwards leaves SectorPan bound to the old instance.
      SectorPan = new SectorPanItem(SectorZoom);

      AscanTGCVisibility = new AscanTgcVisibilityItem();
      AscanView = new AscanViewItem();
      AxisPosition = new AxisPositionItem();
      PulseRepetitionRate = new PulseRepetitionRateItem() { IsExpert = true };
      AscanAveraging = new AscanAveragingItem();
      AscanInitRange = new AscanInitRangeItem() { IsExpert = true };

      Single8x4Transmitter = new Single8x4TransmitterItem();
      Single8x4Receiver = new Single8x4ReceiverItem();

      Quadro8x4Transmitter = new Quadro8x4TransmitterItem();

      Single16x4Transmitter = new Single16x4TransmitterItem();
      Single16x4Receiver = new Single16x4ReceiverItem();

      Quadro16x4Transmitter = new Quadro16x4TransmitterItem();

      FarmSwitcher = new FarmSwitcherItem();

      AscanRepresentation = new AscanRepresentationItem();
      AscanAlgorithm = new AscanAlgorithmItem();
      AscanGateInteraction = new GateInteractionItem();
      // The two A-scan gates start from different argument sets: the second gate's first two
      // arguments, 210 and 290, both lie above those of the first gate, 30 and 150, and its third
      // argument is negative.
      AscanGateFirst = new GateDescriptionItem(30, 150, 75);
      AscanGateSecond = new GateDescriptionItem(210, 290, -45);

      // Result items hold measured values, not settings. They are still created here so that every
      // field is non-null before the first measurement arrives.
      AnalysisOverflowResult = new OverflowResultItem();
      AscanAmplitudeFirstResult = new AnalysisAmplitudeFirstResultItem();
      AscanTimeFirstResult = new AnalysisTimeFirstResultItem();
      AscanAmplitudeSecondResult = new AnalysisAmplitudeSecondResultItem();
      AscanTimeSecondResult = new AnalysisTimeSecondResultItem();
      AscanAmplitudeDeltaResult = new AnalysisAmplitudeDeltaResultItem();
      AscanTimeDeltaResult = new AnalysisTimeDeltaResultItem();

      Pair8x4Sensor = new Pair8x4SensorItem();

      //Metrology

      MetrologyWindowBegin = new MetrologyWindowBeginItem();
      // The metrology window begin and length items are separate, so any end position has to be
      // derived from both of them.
      MetrologyWindowLength = new MetrologyWindowLengthItem();

      MetrologyBaseGain = new MetrologyBaseGainItem();
      MetrologyTolerance = new MetrologyToleranceItem();

      // Metrology reuses the AscanAlgorithmItem type but gets its own instance, so changing the
      // A-scan algorithm does not change the metrology algorithm.
      MetrologyAlgorithm = new AscanAlgorithmItem();
      MetrologyGateInteraction = new MetrologyGateInteractionItem();
      // Both metrology gates start with the same arguments as the first A-scan gate. Each is still
      // a separate instance and can be moved on its own.
      MetrologyForwardGate = new GateDescriptionItem(30, 150, 75);
      MetrologyBackwardGate = new GateDescriptionItem(30, 150, 75);

      // The metrology results reuse the A-scan result item types, with forward mapped to First and
      // backward mapped to Second. They are separate instances from the A-scan results.
      MetrologyForwardAmplitudeResult = new AnalysisAmplitudeFirstResultItem();
      MetrologyForwardTimeResult = new AnalysisTimeFirstResultItem();
      MetrologyBackwardAmplitudeResult = new AnalysisAmplitudeSecondResultItem();
      MetrologyBackwardTimeResult = new AnalysisTimeSecondResultItem();
      MetrologyAmplitudeDeltaResult = new AnalysisAmplitudeDeltaResultItem();
      MetrologyTimeDeltaResult = new AnalysisTimeDeltaResultItem();

      ProcessingOverflow = new OverflowResultItem();
      ProcessingVelocity = new VelocityResultItem();
      ProcessingDelay = new DelayResultItem();
      // CombinedDelay is built from the DPYDelay and ProcessingDelay instances, so both must
      // already exist at this point. Reordering these lines, or replacing either source item
      // later, leaves it bound to null or to a stale instance.
      CombinedDelay = new DPYDelayCombinedItem(DPYDelay, ProcessingDelay) { IsExpert = true };
      CursorAmplitude = new SectorAmplitudeResultItem();
      CursorType = new CursorTypeItem();

      // The B-scan, crack and map views each get an identical, independent set of view items, so a
      // cursor or threshold change in one view does not carry over to the others.
      BscanRenderingType = new RenderingTypeItem(); 
      BscanVolumeView = new VolumeViewItem(); 
      BscanVolumeHelpedView = new VolumeHelpedViewItem(); 
      BscanProjectionScaling = new ProjectionScalingItem();
      BscanBoundingBoxVisibility = new BoundingBoxVisibilityItem();
      BscanNavigatorVisibility = new NavigatorVisibilityItem();
      BscanThreshold = new MipThresholdItem();
      BscanOpacity = new TextureOpacityItem();
      BscanIsoLevel = new IsoLevelItem();
      BscanTruncateProjection = new TruncateProjectionItem();
      BscanCrossCursorX = new XCrossCursorItem();
      BscanCrossCursorY = new YCrossCursorItem();
      BscanCrossCursorZ = new ZCrossCursorItem();
      BscanCursorSizeX = new CursorSizeItem();
      BscanCursorSizeY = new CursorSizeItem();
      BscanCursorSizeZ = new CursorSizeItem();
      BscanFoundPositionX = new PositionResultItem();
      BscanFoundPositionY = new PositionResultItem();
      BscanFoundPositionZ = new PositionResultItem();
      // Slice indices and gate voxel ranges are expert-only in all three views. The same flags are
      // repeated for the crack and map groups below.
      BscanSliceY = new SliceIndexYItem() { IsExpert = true  };
      BscanSliceX = new SliceIndexXItem() { IsExpert = true  };
      BscanSliceZ = new SliceIndexZItem() { IsExpert = true  };
      BscanGateYBegin = new GateBeginIndexYItem() { IsExpert = true };
      BscanGateYEnd = new GateEndIndexYItem() { IsExpert = true };
      BscanGateXBegin = new GateBeginIndexXItem() { IsExpert = true };
      BscanGateXEnd = new GateEndIndexXItem() { IsExpert = true };
      BscanGateZBegin = new GateBeginIndexZItem() { IsExpert = true };
      BscanGateZEnd = new GateEndIndexZItem() { IsExpert = true };

      //Внутренние параметры трещин
      CrackRenderingType = new RenderingTypeItem(); 
      // The crack group repeats the B-scan group item for item. When adding a view item to one
      // group, keep the three groups in step.
      CrackVolumeView = new VolumeViewItem(); 
      CrackVolumeHelpedView = new VolumeHelpedViewItem(); 
      CrackProjectionScaling = new ProjectionScalingItem();
      CrackBoundingBoxVisibility = new BoundingBoxVisibilityItem();
      CrackNavigatorVisibility = new NavigatorVisibilityItem();
      CrackThreshold = new MipThresholdItem();
      CrackOpacity = new TextureOpacityItem();
      CrackIsoLevel = new IsoLevelItem();
      CrackTruncateProjection = new TruncateProjectionItem();
      CrackCrossCursorX = new XCrossCursorItem();
      CrackCrossCursorY = new YCrossCursorItem();
      CrackCrossCursorZ = new ZCrossCursorItem();
      CrackCursorSizeX = new CursorSizeItem();
      CrackCursorSizeY = new CursorSizeItem();
      CrackCursorSizeZ = new CursorSizeItem();
      CrackFoundPositionX = new PositionResultItem();
      CrackFoundPositionY = new PositionResultItem();
      CrackFoundPositionZ = new PositionResultItem();
      CrackSliceY = new SliceIndexYItem() { IsExpert = true  };
      CrackSliceX = new SliceIndexXItem() { IsExpert = true  };
      CrackSliceZ = new SliceIndexZItem() { IsExpert = true  };
      CrackGateYBegin = new GateBeginIndexYItem() { IsExpert = true };
      CrackGateYEnd = new GateEndIndexYItem() { IsExpert = true };
      CrackGateXBegin = new GateBeginIndexXItem() { IsExpert = true };
      CrackGateXEnd = new GateEndIndexXItem() { IsExpert = true };
      CrackGateZBegin = new GateBeginIndexZItem() { IsExpert = true };
      CrackGateZEnd = new GateEndIndexZItem() { IsExpert = true };

      //Map

      MapOriginX = new MapOriginXItem();
      // The map geometry items (origin, step, size, cursor, shots, direction, compound) have no
      // counterpart in the B-scan or crack groups.
      MapOriginY = new MapOriginYItem();
      MapStepX = new MapStepXItem();
      MapStepY = new MapStepYItem();
      MapSizeX = new MapSizeXItem();
      MapSizeY = new MapSizeYItem();
      MapCursorPosition = new MapCursorPositionItem();
      MapShots = new MapShotsItem();
      MapDirection = new MapScanDirectionItem();
      MapCompound = new MapCompoundItem();

      MapRenderingType = new RenderingTypeItem(); 
      MapVolumeView = new VolumeViewItem();
      MapVolumeHelpedView = new VolumeHelpedViewItem(); 
      MapProjectionScaling = new ProjectionScalingItem();
      MapBoundingBoxVisibility = new BoundingBoxVisibilityItem();
      MapNavigatorVisibility = new NavigatorVisibilityItem();
      MapThreshold = new MipThresholdItem();
      MapOpacity = new TextureOpacityItem();
      MapIsoLevel = new IsoLevelItem();
      MapTruncateProjection = new TruncateProjectionItem();
      MapCrossCursorX = new XCrossCursorItem();
      MapCrossCursorY = new YCrossCursorItem();
      MapCrossCursorZ = new ZCrossCursorItem();
      MapCursorSizeX = new CursorSizeItem();
      MapCursorSizeY = new CursorSizeItem();
      MapCursorSizeZ = new CursorSizeItem();
      MapFoundPositionX = new PositionResultItem();
      MapFoundPositionY = new PositionResultItem();
      MapFoundPositionZ = new PositionResultItem();
      MapSliceY = new SliceIndexYItem() { IsExpert = true  };
      MapSliceX = new SliceIndexXItem() { IsExpert = true  };
      MapSliceZ = new SliceIndexZItem() { IsExpert = true  };
      MapGateYBegin = new GateBeginIndexYItem() { IsExpert = true };
      MapGateYEnd = new GateEndIndexYItem() { IsExpert = true };
      MapGateXBegin = new GateBeginIndexXItem() { IsExpert = true };
      MapGateXEnd = new GateEndIndexXItem() { IsExpert = true };
      MapGateZBegin = new GateBeginIndexZItem() { IsExpert = true };
      MapGateZEnd = new GateEndIndexZItem() { IsExpert = true };
    }

    /// <summary>
    /// Создание параметра для МК
    /// </summary>
    /// <returns></returns>
    public static ArrayModeItem CreateCrackArrayModeItem()
    {
      // This creates a standalone item for crack mode. It is not stored in any field of the set,
      // so every call returns a new instance.
      var item = new ArrayModeItem();
      // The value is set while the item is still changeable. The next line then locks it at
      // MATRIX.
      item.SetNewValue(ArrayModeEnum.MATRIX);
      item.IsChangable = false;
      return item;
    }
  }
}
