/*
 * Models a grid of 4 rows by 8 columns of chirp slots for a WPF view. LausChirps stores the text
 * content of each slot, and a tree of view models (loading, grid, row, item) mirrors which slots
 * are filled. Clicking an item raises SelectionEvent, which bubbles through its row to the grid
 * view model. The grid then either clears a filled slot or reads a chosen .txt file into an empty
 * one, and updates that item's look. Every add or remove on LausChirps raises
 * SetChirpSequenceEvent with the flat slot index r * 8 + c.
 */
using Microsoft.Win32;
using MiraNeoInterfaces;
using MiraNeoParameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WPFShared;

namespace MiraNeoExperimentalMode
{
    /// <summary>
    /// Wraps a grid view model built over the given LausChirps instance, so edits made in the grid
    /// change that same instance.
    /// </summary>
    public class LausChirpLoadingViewModel : ViewModelBase
    {
        //
        // Properties
        //
        public ICommand CommandClose { get; set; }
        public LausChirpsViewModel SensorsVM { get; set; }
        //
        // Constructor
        //
        public LausChirpLoadingViewModel(LausChirps chirps)
        {
            SensorsVM = new LausChirpsViewModel(chirps);
        }
    }
    //holds lau chirps
    public class LausChirpsViewModel : ViewModelBase
    {
        protected LausChirps _chirps;
        public ObservableCollection<LausChirpRowViewModel> Sensors { get; set; }
        /// <summary>
        /// Builds four rows and listens to each row's SelectionEvent. It marks slots that are
        /// already filled as active, reading their state from LausChirps once here.
        /// </summary>
        public LausChirpsViewModel(LausChirps chirps)
        {
            _chirps = chirps;
            List<LausChirpRowViewModel> lRows = new List<LausChirpRowViewModel>();
            for (int r = 0; r < 4; r++)
            {
                LausChirpRowViewModel lRow = new LausChirpRowViewModel(r);
                lRow.SelectionEvent += Item_SelectionEvent;
                lRows.Add(lRow);
                //has chirps
                for (int c = 0; c < 8; c++)
                {
                    if (_chirps.IsActive(r, c))
                    {
                        lRow.SetActive(c, true);
                    }
                }
            }
            Sensors = new ObservableCollection<LausChirpRowViewModel>(lRows);
            OnPropertyChanged("Sensors");
        }
        /// <summary>
        /// Toggles a slot. A filled slot is cleared at once, with no dialog. For an empty slot,
        /// cancelling the dialog or a failed read leaves the slot empty.
        /// </summary>
        private void Item_SelectionEvent(int r, int c)
        {
            if(_chirps.IsActive(r, c))
            {
                _chirps.RemoveChirp(r, c);
                SetActive(r, c, false);
                return;
            }
            //select file
            var lDialog = new OpenFileDialog() { RestoreDirectory = true, Filter = "Text file (*.txt)|*.txt" }; //txt
            if (lDialog.ShowDialog() == true)
            {
                string lContent;
                // IO and access errors are shown to the user and the slot stays empty. Any other
                // exception type is not caught here.
                try
                {
                    lContent = File.ReadAllText(lDialog.FileName);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                catch (UnauthorizedAccessException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                _chirps.AddChirp(r, c, lContent);
                SetActive(r, c, true);
            }
        }
        /// <summary>
        /// Relies on Sensors[r] being row r, which holds because the constructor adds the rows in
        /// index order.
        /// </summary>
        public void SetActive(int r, int c, bool bActive)
        {
            Sensors[r].SetActive(c, bActive);
        }
    }
    //holds row
    public class LausChirpRowViewModel : ViewModelBase
    {
        public ObservableCollection<LausChirpViewModel> Row { get; set; }
        /// <summary>
        /// The empty delegate lets the event be raised even when nothing has subscribed.
        /// </summary>
        public event Action<int, int> SelectionEvent = delegate { };
        public LausChirpRowViewModel(int rowInd)
        {
            List<LausChirpViewModel> lItems = new List<LausChirpViewModel>();
            for (int c = 0; c < 8; c++)
            {
                LausChirpViewModel lI = new LausChirpViewModel(c, rowInd);
                lI.SelectionEvent += Item_SelectionEvent;
                lItems.Add(lI);
            }
            Row = new ObservableCollection<LausChirpViewModel>(lItems);
            OnPropertyChanged("Row");
        }
        /// <summary>
        /// Passes the event on unchanged, because each item already carries its own row index.
        /// </summary>
        private void Item_SelectionEvent(int r, int c)
        {
            SelectionEvent(r, c);
        }
        public void SetActive(int c, bool bActive)
        {
            Row[c].SetActive(bActive);
        }
    }
    //single chirp item
    public class LausChirpViewModel : ViewModelBase
    {
        /// <summary>
        /// Note that the constructor takes the column first and the row second, while
        /// SelectionEvent sends the row first.
        /// </summary>
        protected int _idColumn, _idRow;
        protected bool _isActive;
        public event Action<int, int> SelectionEvent = delegate { };

        public LausChirpViewModel(int idColumn, int idRow)
        {
            _idColumn = idColumn;
            _idRow = idRow;
            _isActive = false;
            CommandSelect = new RelayCommand(DoSelect);
        }
        public Brush ColorOutline { get { return ColorFill; } }
        /// <summary>
        /// Creates a new brush on each read. Active slots are dark gray with white 14-point text;
        /// inactive slots are light gray with dark gray 12-point text.
        /// </summary>
        public Brush ColorFill { get { return new SolidColorBrush(_isActive ? Color.FromRgb(77, 77, 77) : Colors.LightGray); } }
        public Brush ColorText{ get { return new SolidColorBrush(_isActive ? Colors.White : Colors.DarkGray); } }
        public double SizeText { get { return _isActive ? 14 : 12; } }
        public string Name { get { return SingleSensorItem.ToString(_idColumn, _idRow); } }
        public ICommand CommandSelect { get; protected set; }
        //
        // Select this item
        //
        protected virtual void DoSelect()
        {
            SelectionEvent(_idRow, _idColumn);
        }

        public void SetActive(bool bActive)
        {
            // Skips the binding refresh when the state does not change.
            if (_isActive == bActive)
            {
                return;
            }
            _isActive = bActive;
            RefreshDataBindings();
        }
    }
    public class LausChirps
    {
        protected LausChirp[][] _lausChirps;
        /// <summary>
        /// The index is r * 8 + c, so row 2, column 3 gives 19. On removal the content is an empty
        /// string.
        /// </summary>
        public event Action<int, string> SetChirpSequenceEvent = delegate { }; //string content of file
        public LausChirps()
        {
            _lausChirps = new LausChirp[4][]; //rows
            for(int r = 0; r < 4; r++)
            {
                _lausChirps[r] = new LausChirp[8]; //columns
            }
        }
        /// <summary>
        /// Builds a summary: "none" when no slot is filled, "all" when all 32 are, and otherwise
        /// the names of the filled slots joined by spaces. A line longer than 25 characters keeps
        /// its first 23 characters plus "...", which makes 26 characters.
        /// </summary>
        public string GetStringLine()
        {
            int lN = 0;
            //count
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 8; c++)
                    if (_lausChirps[r][c] != null)
                        lN++;
            if (lN == 0) return "none";
            if (lN == 32) return "all";
            //write
            string lLine = "";
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 8; c++)
                    if (_lausChirps[r][c] != null)
                        lLine += SingleSensorItem.ToString(c, r) + " ";
            if (lLine.Length > 25)
                lLine = lLine.Substring(0, 23) + "...";
            return lLine;
        }
        public bool IsActive(int r, int c)
        {
            return _lausChirps[r][c] != null;
        }
        public void RemoveChirp(int r, int c)
        {
            _lausChirps[r][c] = null;
            SetChirpSequenceEvent(r * 8 + c, "");
        }
        public void AddChirp(int r, int c, string content)
        {
            // Replaces any chirp already in this slot.
            _lausChirps[r][c] = new LausChirp() { Chirp = content };
            SetChirpSequenceEvent(r * 8 + c, content);
        }
        /// <summary>
        /// Empty slots stay null in the returned array, while the event sends "" for a removed
        /// slot.
        /// </summary>
        public string[] GetChirpArray()
        {
            string[] lArray = new string[32];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 8; c++)
                    if (_lausChirps[r][c] != null)
                        lArray[r * 8 + c] = _lausChirps[r][c].Chirp;
            return lArray;
        }
        /// <summary>
        /// Wrapping the string means null marks an empty slot, so a file with empty content still
        /// counts as active.
        /// </summary>
        protected class LausChirp
        {
            public string Chirp;
        }
    }
    public enum LausTypeEnum { TRIANGLE, WINDOW }
}
