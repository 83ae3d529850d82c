/*
 * Holds the main view mode, starting at BSCAN, and calls OnParameterChanged only when SetNewValue
 * receives a different mode.
 */
namespace MiraNeoParameters {
    public class MainViewModeItem : ParameterBaseItem {
        protected MainViewModeEnum _mode;

        public MainViewModeEnum Mode {
            get { return _mode; }
        }

        public MainViewModeItem() {
            _mode = MainViewModeEnum.BSCAN;
        }

        public void SetNewValue(MainViewModeEnum newMode) {
            if (_mode == newMode) {
                return;
            }
            _mode = newMode;
            OnParameterChanged();
        }
    }
}
