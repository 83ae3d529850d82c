using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using WPFShared;
using MiraNeoParameters;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Pair for 8x4 sensor
    /// </summary>
    public class PairSensor8x4ViewModel : ViewModelBase
    {
        /// <summary>
        /// Callback action after "the pair" changed
        /// </summary>
        public event Action ActionEvent;

        /// <summary>
        /// Pair of sensors
        /// </summary>
        protected Pair8x4SensorItem _pairSensor;

        /// <summary>
        /// Index of column
        /// </summary>
        protected int _idColumn;
        /// <summary>
        /// Index of row
        /// </summary>
        protected int _idRow;

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="pairSensor">Pair of sensors</param>
        /// <param name="idColumn">Index of column</param>
        /// <param name="idRow">Index of row</param>
        public PairSensor8x4ViewModel(Pair8x4SensorItem pairSensor, int idColumn, int idRow)
        {
            _idColumn = idColumn;
            _idRow = idRow;
            _pairSensor = pairSensor;
            _pairSensor.ParameterChangedEvent += PairSensor_ParameterChangedEvent;

            CommandSelect = new RelayCommand(DoSelect, null);
        }

        /// <summary>
        /// Flag: is sensor participate in pair?
        /// </summary>
        protected bool _isSelected
        {
            // Two neighbouring columns form one pair column, so columns 0 and 1 map to pair column
            // 0, and 6 and 7 map to 3. Both cells of a pair light up together.
            get { return _pairSensor.Column == _idColumn / 2 && _pairSensor.Row == _idRow; }
        }

        /// <summary>
        /// Border color
        /// </summary>
        public Brush ColorOutline
        {
            get
            {
                // The border shares the fill colour, so the outline never stands out from the
                // cell.
                return ColorFill;
            }
        }
        /// <summary>
        /// Filling color
        /// </summary>
        public Brush ColorFill
        {
            get
            {
                // A new brush is returned on each read, so a refresh always hands the view a fresh
                // object.
                return new SolidColorBrush(_isSelected ? Color.FromRgb(77, 77, 77) : Colors.LightGray);
            }
        }
        /// <summary>
        /// Text color
        /// </summary>
        public Brush ColorText
        {
            get
            {
                return new SolidColorBrush(_isSelected ? Colors.White : Colors.DarkGray);
            }
        }
        /// <summary>
        /// Text size
        /// </summary>
        public double SizeText
        {
            get
            {
                return _isSelected ? 14 : 12;
            }
        }

        /// <summary>
        /// Text: sensor name
        /// </summary>
        public string Name
        {
            get
            {
                return SingleSensorItem.ToString(_idColumn, _idRow);
            }
        }

        /// <summary>
        /// Comnmand: select a sensor for pair 
        /// </summary>
        public ICommand CommandSelect { get; protected set; }
        /// <summary>
        /// Do select
        /// </summary>
        protected void DoSelect()
        {
            // Stores the pair column, not the cell column: clicking column 5 in row 2 sets pair
            // column 2, row 2.
            _pairSensor.SetNewValue(_idColumn / 2, _idRow);
            // Raised after the value is stored, so listeners read the new pair.
            ActionEvent?.Invoke();
        }

        private void PairSensor_ParameterChangedEvent()
        {
            // Every cell that shares this pair object refreshes, so the previously selected cells
            // lose their highlight as well.
            RefreshDataBindings();
        }
        /// <summary>
        /// Methor for refreshing all data bindings
        /// </summary>
        public override void RefreshDataBindings()
        {
            // Only the properties that depend on the selection are refreshed; the name depends on
            // fixed indices alone.
            OnPropertyChanged(nameof(ColorOutline));
            OnPropertyChanged(nameof(ColorFill));
            OnPropertyChanged(nameof(ColorText));
            OnPropertyChanged(nameof(SizeText));
        }

    }
}
