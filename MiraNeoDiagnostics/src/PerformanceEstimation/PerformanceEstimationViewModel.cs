/*
 * Exposes the last measured duration in milliseconds, with the setter going through the base class
 * Set helper.
 */
using WPFShared;

namespace MiraNeoDiagnostics.PerformanceEstimation
{
    public class PerformanceEstimationViewModel : ViewModelBase
    {
        private float _ValueMeasurementTime;
        public float ValueMeasurementTime
        {
            get
            {
                return _ValueMeasurementTime;
            }
            set
            {
                Set(ref _ValueMeasurementTime, value);
            }
        }
    }
}
