/*
 * Edits an integer parameter as text. TextValue shows the parameter's edit string, hands typed
 * text to the parameter to parse, and is re-notified whenever the parameter changes.
 */
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class ParameterValueEditViewModel : PopupViewModelBase
    {
        protected IntegerParameterItem _parameter;
        public string LabelTitle { get => _parameter.Title; }
        public string TextValue { get => _parameter?.ToEditString();
            // OnAction runs before the parse attempt, whether or not TryToSetNewValue accepts the
            // text.
            set { OnAction(); _parameter?.TryToSetNewValue(value); }
        }

        public ParameterValueEditViewModel(IntegerParameterItem parameter)
        {
            _parameter = parameter;
            _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;
        }

        private void Parameter_ParameterChangedEvent()
        {
            OnPropertyChanged("TextValue");
        }
    }
}
