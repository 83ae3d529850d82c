/*
 * Stores application-wide parameters in "app_parameters.json", by default under the per-user
 * application-data folder. If that file is missing or unreadable, a newly constructed
 * configuration is returned instead.
 */
using MiraNeoParameters;

namespace DataManagement
{
    public class ApplicationParametersManager : ParametersManagerUserAppData<AppParametersConfiguration>
    {
        protected const string APP_FILE_NAME = "app_parameters.json";
        protected override string ParametersFileName => APP_FILE_NAME;

        public ApplicationParametersManager() { }
        public ApplicationParametersManager(string rootPath) : base(rootPath) { }
        protected override AppParametersConfiguration GetDefaultParameters()
        {
            return new AppParametersConfiguration();
        }
    }
}
