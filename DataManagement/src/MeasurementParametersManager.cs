/*
 * Stores measurement parameters in "measurement_parameters.json" under the per-user
 * application-data folder, unless another root path is given.
 */
using MiraNeoParameters;

namespace DataManagement
{
    public class MeasurementParametersManager : ParametersManagerUserAppData<MeasurementConfiguration>
    {
        protected const string MEASUREMENT_FILE_NAME = "measurement_parameters.json";
        protected override string ParametersFileName => MEASUREMENT_FILE_NAME;
        public MeasurementParametersManager() { }
        public MeasurementParametersManager(string rootPath) : base(rootPath) { }
        protected override MeasurementConfiguration GetDefaultParameters()
        {
            // With no default here, LoadParameters returns null when the file is absent or
            // unreadable.
            return null;
        }
    }
}
