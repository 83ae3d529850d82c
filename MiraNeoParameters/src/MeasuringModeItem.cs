/*
 * Holds the measuring mode, starting at BSCAN; SetNewValue ignores an unchanged mode and otherwise
 * stores it and raises the change notification.
 */
namespace MiraNeoParameters {
    public class MeasuringModeItem : ParameterBaseItem {
        protected MeasuringModeEnum _measuringMode;

        public MeasuringModeEnum Mode {
            get { return _measuringMode; }
        }

        public MeasuringModeItem() {
            _measuringMode = MeasuringModeEnum.BSCAN;
        }

        public void SetNewValue(MeasuringModeEnum newMode) {
            if (_measuringMode == newMode) {
                return;
            }
            _measuringMode = newMode;
            OnParameterChanged();
        }
    }
}
