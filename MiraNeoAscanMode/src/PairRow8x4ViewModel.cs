using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using WPFShared;
using MiraNeoParameters;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Row of pair for 8 x 4 sensors
    /// </summary>
    public class PairRow8x4ViewModel : ViewModelBase
    {
        /// <summary>
        /// Callback action after "the pair" changed
        /// </summary>
        public event Action ActionEvent;

        /// <summary>
        /// Call callback action
        /// </summary>
        protected void Item_ActionEvent()
        {
            ActionEvent?.Invoke();
        }

        /// <summary>
        /// Row
        /// </summary>
        public ObservableCollection<PairSensor8x4ViewModel> Row { get; set; }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="pairSensor">Parameter</param>
        /// <param name="rowInd">Index of row</param>
        public PairRow8x4ViewModel(Pair8x4SensorItem pairSensor, int rowInd)
        {
            // Builds the eight cells of one row; all of them share the same pair parameter, so
            // selecting any cell changes the highlight in the whole grid.
            List<PairSensor8x4ViewModel> items = new List<PairSensor8x4ViewModel>();
            for (int i = 0; i < 8; i++)
            {
                var item = new PairSensor8x4ViewModel(pairSensor, i, rowInd);
                // Each cell's selection is forwarded through this row's event, so a listener only
                // needs to subscribe once per row.
                item.ActionEvent += Item_ActionEvent;
                items.Add(item);
            }
            Row = new ObservableCollection<PairSensor8x4ViewModel>(items);
            // Raised in case the view already holds this row; with no handler attached yet it has
            // no effect.
            OnPropertyChanged(nameof(Row));
        }
    }
}
