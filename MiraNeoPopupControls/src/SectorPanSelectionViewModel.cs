/*
 * Lists each pan step of a sector-pan parameter as a selectable entry and rebuilds that list
 * whenever the parameter reports a change. Each entry's action is forwarded to this popup's
 * ActionEvent, and the popup height grows with the number of steps.
 */
using MiraNeoParameters;
using System.Collections.ObjectModel;

namespace MiraNeoPopupControls
{
    public class SectorPanSelectionViewModel : PopupViewModelBase
    {

        protected SectorPanItem _parameter;

        public ObservableCollection<SectorPanValueViewModel> ListValues { get; set; }

        public double WidthControl { get { return 200; } }
        /// <summary>
        /// One 40-unit row for each step plus 70 for the frame; with PanMaxSteps 3 that gives 7
        /// rows and 70 + 280 = 350.
        /// </summary>
        public double HeightControl { get { return 70 + (_parameter.PanMaxSteps * 2 + 1) * 40; } }

        public string LabelTitle { get { return _parameter.Title; } }

        public SectorPanSelectionViewModel(SectorPanItem parameter)
        {
            _parameter = parameter;
            _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;

            ListValues = new ObservableCollection<SectorPanValueViewModel>();
            UpdateListValues();
        }

        protected void UpdateListValues()
        {
            // The old entries stop listening to the parameter before they are dropped.
            foreach (var item in ListValues)
                item.Dispose();
            ListValues.Clear();
            // Inclusive bounds give 2 * PanMaxSteps + 1 entries centred on step 0, which matches
            // the row count used in HeightControl.
            for (int panInd = -_parameter.PanMaxSteps; panInd <= _parameter.PanMaxSteps; panInd++)
            {
                var item = new SectorPanValueViewModel(_parameter, panInd);
                // Choosing any entry closes the popup through the forwarded action.
                item.ActionEvent += Item_ActionEvent;

                ListValues.Add(item);
            }
        }

        private void Item_ActionEvent()
        {
            OnAction();
        }

        /// <summary>
        /// Rebuilding creates new entries, each subscribing to the parameter; the cleared entries
        /// are unsubscribed first.
        /// </summary>
        private void Parameter_ParameterChangedEvent()
        {
            // HeightControl is re-announced because it is computed from PanMaxSteps, which the
            // change may have altered.
            OnPropertyChanged("HeightControl");
            UpdateListValues();
        }


    }

}
