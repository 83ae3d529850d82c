/*
 * Shows benchmark timings from a TimeEstimationContainer as read-only strings. Each property reads
 * the container again every time it is read. No change notifications are raised, so a bound view
 * shows the values present when the binding last evaluated.
 */
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class BenchmarkMessageViewModel : ViewModelBase
    {
        protected TimeEstimationContainer _timeContainer;

        /// <summary>
        /// The container is stored without a null check, and every property dereferences it.
        /// </summary>
        public BenchmarkMessageViewModel(TimeEstimationContainer timeContainer)
        {
            _timeContainer = timeContainer;
        }

        // Время передачи
        public string TextTransferTime
        {
            get
            {
                // The container already supplies strings, so values pass through without any
                // formatting or units added here.
                return _timeContainer.TransferTime_ms;
            }
        }

        // Скорость передачи
        public string TextTransferSpeed
        {
            get
            {
                return _timeContainer.TransferSpeed_Mbit_per_s;
            }
        }

        // Время обработки
        public string TextProcessingTime
        {
            get
            {
                return _timeContainer.ProcessingTime_ms;
            }
        }

        // Время подготовки
        public string TextPrepTime
        {
            get
            {
                return _timeContainer.ProcessingPrepareTime_ms;
            }
        }

        // Время нормализации
        public string TextNormTime
        {
            get
            {
                return _timeContainer.ProcessingNormTime_ms;
            }
        }

        // Время полос
        public string TextWaveTime
        {
            get
            {
                // Reads the container's SWF processing time.
                return _timeContainer.ProcessingSWFTime_ms;
            }
        }

        // Время фильтра Гаусса
        public string TextGausTime
        {
            get
            {
                return _timeContainer.ProcessingGaussTime_ms;
            }
        }

        // Время SAFT
        public string TextSaftTime
        {
            get
            {
                return _timeContainer.ProcessingSaftTime_ms;
            }
        }
    }
}
