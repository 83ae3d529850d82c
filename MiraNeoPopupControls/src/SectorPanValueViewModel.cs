/*
 * One selectable row for a sector pan step: it shows whether its signed step equals the
 * parameter's current index and, when selected, writes that step into the parameter and raises
 * ActionEvent. The constructor subscribes to the parameter's change event, so Dispose must run
 * before the row is dropped.
 */
using MiraNeoParameters;
using System;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class SectorPanValueViewModel : ViewModelBase
    {
        protected SectorPanItem _parameter;

        /// <summary>
        /// Signed pan step, negative on one side of centre.
        /// </summary>
        protected int _panInd;
        public event Action ActionEvent;

        public SectorPanValueViewModel(SectorPanItem parameter, int panInd)
        {
            _parameter = parameter;
            _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;

            _panInd = panInd;
        }

        private void Parameter_ParameterChangedEvent()
        {
            // Any parameter change may move the selection, so every row re-raises IsSelected and
            // the bound views recompute it.
            OnPropertyChanged("IsSelected");
        }

        public override void Dispose()
        {
            _parameter.ParameterChangedEvent -= Parameter_ParameterChangedEvent;
        }

        public string LabelValue
        {
            get
            {
                return _parameter.PanIndexToString(_panInd);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _parameter.PanIndex == _panInd;
            }
            set
            {
                // Only selecting acts; the action fires even when the same value is picked again.
                if (value == true)
                {
                    _parameter.SetNewValue(_panInd);
                    // Raised only after SetNewValue, so listeners already see the new index.
                    ActionEvent?.Invoke();

                }
            }
        }

    }

}
