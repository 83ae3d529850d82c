/*
 * Builds a 4-row by 8-column grid of cell view models for a popup that chooses the position of one
 * sensor, either a single sensor addressed by column and row or a quadro sensor addressed by
 * column alone. Selection classes hand row factories to InitSensors, rows hand cell factories to
 * InitRow, and each cell compares its fixed position with the shared sensor item to decide whether
 * it is drawn as selected. Clicking a cell writes its position into the sensor item and then
 * raises ActionEvent, which the row relays to OnAction. Each cell re-raises its visual properties
 * when the sensor item's ParameterChangedEvent fires.
 */
using MiraNeoParameters;
using MiraNeoPopupControls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using WPFShared;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Sensors is null until a derived constructor calls InitSensors.
    /// </summary>
    public abstract class BaseSensor8x4SelectionViewModel :
        PopupViewModelBase
    {
        #region property
        public ObservableCollection<BaseRow8x4ViewModel> Sensors { get; set; }
        #endregion

        #region method
        /// <summary>
        /// Builds rows 0 to 3 and subscribes to each row's ActionEvent before publishing the
        /// collection and raising its change.
        /// </summary>
        protected void InitSensors(System.Func<int, BaseRow8x4ViewModel> ItemConstructor)
        {
            List<BaseRow8x4ViewModel> items = new List<BaseRow8x4ViewModel>();
            for (int i = 0; i < 4; i++)
            {
                BaseRow8x4ViewModel item = ItemConstructor(i);
                item.ActionEvent += Item_ActionEvent;
                items.Add(item);
            }
            Sensors = new ObservableCollection<BaseRow8x4ViewModel>(items);
            OnPropertyChanged(nameof(Sensors));
        }
        /// <summary>
        /// Any cell selection in any row ends here and is passed to the popup base through
        /// OnAction.
        /// </summary>
        protected void Item_ActionEvent()
        {
            OnAction();
        }
        #endregion
    }
    public class SingleSensor8x4SelectionViewModel :
        BaseSensor8x4SelectionViewModel
    {
        #region ctr
        public SingleSensor8x4SelectionViewModel(Single8x4SensorItem singleSensor) : base()
        {
            // One sensor item is shared by all 32 cells, so each cell's selected state follows the
            // same current value.
            InitSensors(i => new SingleRow8x4ViewModel(singleSensor, i));
        }
        #endregion
    }
    public class QuadroSensor8x4SelectionViewModel :
        BaseSensor8x4SelectionViewModel
    {
        #region ctr
        public QuadroSensor8x4SelectionViewModel(Quadro8x4SensorItem quadroSensor) : base()
        {
            InitSensors(i => new QuadroRow8x4ViewModel(quadroSensor, i));
        }
        #endregion
    }
    #region управление строкой
    public abstract class BaseRow8x4ViewModel : ViewModelBase
    {
        #region event
        public event System.Action ActionEvent;
        #endregion

        #region property
        public ObservableCollection<BaseSensor8x4ViewModel> Row { get; set; }
        #endregion

        #region method
        /// <summary>
        /// ItemConstructor receives the column 0 to 7; the row index comes from the derived row's
        /// captured rowInd.
        /// </summary>
        protected void InitRow(System.Func<int, BaseSensor8x4ViewModel> ItemConstructor)
        {
            List<BaseSensor8x4ViewModel> items = new List<BaseSensor8x4ViewModel>();
            for (int Column = 0; Column < 8; Column++)
            {
                BaseSensor8x4ViewModel item = ItemConstructor(Column);
                item.ActionEvent += Item_ActionEvent;
                items.Add(item);
            }
            Row = new ObservableCollection<BaseSensor8x4ViewModel>(items);
            OnPropertyChanged(nameof(Row));
        }

        protected void Item_ActionEvent()
        {
            ActionEvent?.Invoke();
        }
        #endregion
    }
    public class SingleRow8x4ViewModel : BaseRow8x4ViewModel
    {
        #region ctr
        public SingleRow8x4ViewModel(Single8x4SensorItem singleSensor, int rowInd) : base()
        {
            InitRow(i => new SingleSensor8x4ViewModel(singleSensor, i, rowInd));
        }
        #endregion
    }
    public class QuadroRow8x4ViewModel : BaseRow8x4ViewModel
    {
        #region ctr
        public QuadroRow8x4ViewModel(Quadro8x4SensorItem quadroSensor, int rowInd) : base()
        {
            InitRow(i => new QuadroSensor8x4ViewModel(quadroSensor, i, rowInd));
        }
        #endregion
    }
    #endregion
    #region управление ячейкой
    /// <summary>
    /// Unlike the paired-sensor grids, a cell here has only a selected state and no opponent state.
    /// </summary>
    public abstract class BaseSensor8x4ViewModel : ViewModelBase
    {
        #region data
        protected int _idColumn;
        protected int _idRow;
        #endregion

        #region event
        public event System.Action ActionEvent;
        #endregion

        #region property
        protected abstract bool _isSelected { get; }
        public Brush ColorOutline
        {
            get
            {
                // The outline is red for every cell, whether selected or not.
                return new SolidColorBrush(Colors.Red);
            }
        }
        public Brush ColorFill
        {
            get
            {
                // A selected cell is dark gray (77, 77, 77) with white text of size 14; others are
                // light gray with dark gray text of size 12.
                return new SolidColorBrush(_isSelected ? Color.FromRgb(77, 77, 77) : Colors.LightGray);
            }
        }
        public Brush ColorText
        {
            get
            {
                return new SolidColorBrush(_isSelected ? Colors.White : Colors.DarkGray);
            }
        }
        public double SizeText
        {
            get
            {
                return _isSelected ? 14 : 12;
            }
        }
        public string Name
        {
            get
            {
                // Fixed by the cell's column and row, so it never needs re-raising.
                return SingleSensorItem.ToString(_idColumn, _idRow);
            }
        }
        #endregion

        #region commands
        public ICommand CommandSelect { get; protected set; }
        #endregion

        #region method
        public BaseSensor8x4ViewModel(int idColumn, int idRow)
        {
            _idColumn = idColumn;
            _idRow = idRow;
            CommandSelect = new RelayCommand(DoSelect);
        }

        /// <summary>
        /// Overrides write the sensor first and call this last, so the popup reacts after the new
        /// position is set.
        /// </summary>
        protected virtual void DoSelect()
        {
            ActionEvent?.Invoke();
        }

        /// <summary>
        /// Raises every property derived from _isSelected; ColorOutline is raised too, although it
        /// does not depend on it.
        /// </summary>
        public override void RefreshDataBindings()
        {
            OnPropertyChanged(nameof(ColorOutline));
            OnPropertyChanged(nameof(ColorFill));
            OnPropertyChanged(nameof(ColorText));
            OnPropertyChanged(nameof(SizeText));
        }
        #endregion
    }
    public class SingleSensor8x4ViewModel : BaseSensor8x4ViewModel
    {
        #region data
        protected Single8x4SensorItem _singleSensor;
        #endregion

        #region ctr
        public SingleSensor8x4ViewModel(Single8x4SensorItem singleSensor, int idColumn, int idRow) : base(idColumn, idRow)
        {
            _singleSensor = singleSensor;
            // With 32 cells subscribed, one parameter change refreshes the whole grid.
            _singleSensor.ParameterChangedEvent += SingleSensor_ParameterChangedEvent;
        }
        #endregion

        #region property
        protected override bool _isSelected
        {
            // Exactly one cell matches both the column and the row of the sensor.
            get { return (_singleSensor.Column == _idColumn) && (_singleSensor.Row == _idRow); }
        }
        #endregion

        #region method
        protected override void DoSelect()
        {
            _singleSensor.SetNewValue(_idColumn, _idRow);
            base.DoSelect();
        }
        void SingleSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        #endregion
    }
    public class QuadroSensor8x4ViewModel : BaseSensor8x4ViewModel
    {
        #region data
        protected Quadro8x4SensorItem _quadroSensor;
        #endregion

        #region ctr
        public QuadroSensor8x4ViewModel(Quadro8x4SensorItem quadroSensor, int idColumn, int idRow) : base(idColumn, idRow)
        {
            _quadroSensor = quadroSensor;
            _quadroSensor.ParameterChangedEvent += QuadroSensor_ParameterChangedEvent;
        }
        #endregion

        #region property
        protected override bool _isSelected
        {
            // Matched by column only, so if Sensor is 3, the cells of column 3 in rows 0 to 3 all
            // show as selected.
            get { return (_quadroSensor.Sensor == _idColumn); }
        }
        #endregion

        #region method
        protected override void DoSelect()
        {
            // Only the column is passed; the row of the clicked cell has no effect.
            _quadroSensor.SetNewValue(_idColumn);
            base.DoSelect();
        }
        void QuadroSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        #endregion
    }
    #endregion
}
