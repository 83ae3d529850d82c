/*
 * Stores main-window settings in "window_settings.json". When no file loads, the default returned
 * has state 0 and a size of 1300 by 650.
 */
using MiraNeoParameters;

namespace DataManagement
{
    public class WindowSettingsManager : ParametersManagerUserAppData<WindowSettings>
    {
        protected const string WINDOW_FILE_NAME = "window_settings.json";
        protected override string ParametersFileName => WINDOW_FILE_NAME;

        public WindowSettingsManager() { }
        public WindowSettingsManager(string rootPath) : base(rootPath) { }
        protected override WindowSettings GetDefaultParameters()
        {
            // A new object is built on each call, so a caller that changes the returned default
            // does not alter later loads.
            return new WindowSettings()
            {
                window_state = 0,
                window_width = 1300,
                window_height = 650
            };
        }
    }
}
