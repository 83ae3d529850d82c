using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoExperimentalMode
{
    /// <summary>
    /// Popup choosing the transmitters or receivers of a LAUS measurement on the 4x8 sensor grid;
    /// a click on a cell toggles it. The cells are those of the chirp grid.
    /// </summary>
    public class LausSensorSelectionViewModel : ViewModelBase
    {
        public ICommand CommandApply { get; set; }
        public ICommand CommandCancel { get; set; }
        public ObservableCollection<LausChirpRowViewModel> Sensors { get; }

        protected bool[,] _selected = new bool[4, 8];

        public LausSensorSelectionViewModel()
        {
            var rows = new List<LausChirpRowViewModel>();
            for (int r = 0; r < 4; r++)
            {
                var row = new LausChirpRowViewModel(r);
                row.SelectionEvent += (rr, c) => SetActive(rr, c, !_selected[rr, c]);
                rows.Add(row);
            }
            Sensors = new ObservableCollection<LausChirpRowViewModel>(rows);
        }

        protected void SetActive(int r, int c, bool bActive)
        {
            _selected[r, c] = bActive;
            Sensors[r].SetActive(c, bActive);
        }

        /// <summary>
        /// Each pair is (row, column).
        /// </summary>
        public void SetSelection(List<Tuple<int, int>> list)
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 8; c++)
                    SetActive(r, c, false);
            foreach (var item in list)
                SetActive(item.Item1, item.Item2, true);
        }

        public List<Tuple<int, int>> GetSelection()
        {
            var res = new List<Tuple<int, int>>();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 8; c++)
                    if (_selected[r, c])
                        res.Add(new Tuple<int, int>(r, c));
            return res;
        }
    }
}
