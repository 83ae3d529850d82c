using WPFShared;

namespace SensorControlLibrary
{
    /// <summary>
    /// One calibration point of the diagnostics: the value the device reported for each of its
    /// sensors, as text.
    /// </summary>
    public class CalibrationResultViewModel : ViewModelBase
    {
        public string[] Values { get; protected set; }

        public CalibrationResultViewModel(string[] values)
        {
            this.Values = values;
        }
    }
}
