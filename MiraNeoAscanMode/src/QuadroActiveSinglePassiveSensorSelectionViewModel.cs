/*
 * Supplies the row and cell view models for a sensor-position grid whose rows each hold eight
 * cells starting at a column offset, plus the popup that pairs a quadro active sensor with a
 * single passive sensor. The selection class gives InitSensors a factory taking two indices, which
 * it forwards to the row constructor as the row index and the first column. Each row builds its
 * eight cells through InitRow and relays their ActionEvent upward. A cell click writes the cell's
 * position into the active sensor and then raises ActionEvent. ParameterChangedEvent on either
 * sensor item makes each cell re-raise its colours and text size.
 */
using MiraNeoParameters;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using WPFShared;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// The factory's first argument becomes the row index and its second becomes the first column
    /// of that row's eight cells.
    /// </summary>
    public class QuadroActiveSinglePassiveSensor16x4SelectionViewModel :
        BaseComplexSensor16x4SelectionViewModel
    {
        #region ctr
        public QuadroActiveSinglePassiveSensor16x4SelectionViewModel(Quadro16x4SensorItem activeSensor, Single16x4SensorItem passiveSensor)
        {
            // Both sensor items are handed to every row and then to every cell, so all cells
            // compare against the same shared values.
            InitSensors((i, j) => new QuadroActiveSinglePassiveRow16x4ViewModel(activeSensor, passiveSensor, i, j));
        }
        #endregion
    }
    #region управление строкой
    /// <summary>
    /// Which eight columns a row covers depends on the start offset captured by the derived row's
    /// lambda.
    /// </summary>
    public abstract class BaseComplexRow16x4ViewModel : ViewModelBase
    {
        #region event
        public event System.Action ActionEvent;
        #endregion

        #region property
        public ObservableCollection<BaseComplexSensor16x4ViewModel> Row { get; set; }
        #endregion

        #region method
        /// <summary>
        /// ItemConstructor receives the local position 0 to 7; the derived rows add columnStartInd,
        /// so with a start of 8 the cells get columns 8 through 15.
        /// </summary>
        protected void InitRow(System.Func<int, BaseComplexSensor16x4ViewModel> ItemConstructor)
        {
            List<BaseComplexSensor16x4ViewModel> items = new List<BaseComplexSensor16x4ViewModel>();
            for (int Column = 0; Column < 8; Column++)
            {
                BaseComplexSensor16x4ViewModel item = ItemConstructor(Column);
                item.ActionEvent += Item_ActionEvent;
                items.Add(item);
            }
            Row = new ObservableCollection<BaseComplexSensor16x4ViewModel>(items);
            OnPropertyChanged(nameof(Row));
        }

        protected void Item_ActionEvent()
        {
            // Forwards a cell's selection to whoever subscribed to this row; with no subscriber it
            // does nothing.
            ActionEvent?.Invoke();
        }
        #endregion
    }
    public class SingleActiveSinglePassiveRow16x4ViewModel : BaseComplexRow16x4ViewModel
    {
        #region ctr
        public SingleActiveSinglePassiveRow16x4ViewModel(Single16x4SensorItem activeSensor, Single16x4SensorItem passiveSensor, int rowInd, int columnStartInd) : base()
        {
            // The cell's column is absolute (columnStartInd + i) while the row index is passed
            // unchanged.
            InitRow(i => new SingleActiveSinglePassiveSensor16x4ViewModel(activeSensor, passiveSensor, columnStartInd + i, rowInd));
        }
        #endregion
    }
    public class SingleActiveQuadroPassiveRow16x4ViewModel : BaseComplexRow16x4ViewModel
    {
        #region ctr
        public SingleActiveQuadroPassiveRow16x4ViewModel(Single16x4SensorItem activeSensor, Quadro16x4SensorItem passiveSensor, int rowInd, int columnStartInd) : base()
        {
            InitRow(i => new SingleActiveQuadroPassiveSensor16x4ViewModel(activeSensor, passiveSensor, columnStartInd + i, rowInd));
        }
        #endregion
    }
    public class QuadroActiveSinglePassiveRow16x4ViewModel : BaseComplexRow16x4ViewModel
    {
        #region ctr
        public QuadroActiveSinglePassiveRow16x4ViewModel(Quadro16x4SensorItem activeSensor, Single16x4SensorItem passiveSensor, int rowInd, int columnStartInd) : base()
        {
            InitRow(i => new QuadroActiveSinglePassiveSensor16x4ViewModel(activeSensor, passiveSensor, columnStartInd + i, rowInd));
        }
        #endregion
    }
    #endregion
    #region управление ячейкой
    /// <summary>
    /// The cell stores the already offset column, so every comparison and label below works in
    /// absolute columns.
    /// </summary>
    public abstract class BaseComplexSensor16x4ViewModel : ViewModelBase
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
        protected abstract bool _isOpponent { get; }
        public Brush ColorOutline
        {
            get
            {
                // A cell that is not the opponent reuses its fill brush as the outline; only the
                // passive sensor's cell shows red.
                return !_isOpponent ? ColorFill : new SolidColorBrush(Colors.Red);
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
                // Built from the absolute column, so a cell at local position 1 in a row starting
                // at 8 is labelled with column 9.
                return SingleSensorItem.ToString(_idColumn, _idRow);
            }
        }
        #endregion

        #region commands
        public ICommand CommandSelect { get; protected set; }
        #endregion

        #region method
        public BaseComplexSensor16x4ViewModel(int idColumn, int idRow)
        {
            _idColumn = idColumn;
            _idRow = idRow;
            CommandSelect = new RelayCommand(DoSelect);
        }

        /// <summary>
        /// Overrides update the active sensor before calling this, so handlers of ActionEvent see
        /// the write already made.
        /// </summary>
        protected virtual void DoSelect()
        {
            ActionEvent?.Invoke();
        }

        /// <summary>
        /// Name is left out because it never changes for a cell; any new property based on the
        /// selection flags must be added here.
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
    public class SingleActiveSinglePassiveSensor16x4ViewModel : BaseComplexSensor16x4ViewModel
    {
        #region data
        protected Single16x4SensorItem _activeSensor;
        protected Single16x4SensorItem _passiveSensor;
        #endregion

        #region ctr
        public SingleActiveSinglePassiveSensor16x4ViewModel(Single16x4SensorItem activeSensor, Single16x4SensorItem passiveSensor, int idColumn, int idRow) : base(idColumn, idRow)
        {
            _activeSensor = activeSensor;
            // Listening to both sensors means a change to either one redraws this cell.
            _activeSensor.ParameterChangedEvent += ActiveSensor_ParameterChangedEvent;
            _passiveSensor = passiveSensor;
            _passiveSensor.ParameterChangedEvent += PassiveSensor_ParameterChangedEvent;
        }
        #endregion

        #region property
        protected override bool _isSelected
        {
            get { return (_activeSensor.Column == _idColumn) && (_activeSensor.Row == _idRow); }
        }
        protected override bool _isOpponent
        {
            get { return _passiveSensor.Column == _idColumn && _passiveSensor.Row == _idRow; }
        }
        #endregion

        #region method
        protected override void DoSelect()
        {
            // The absolute column and the row go to the active sensor; the passive sensor is never
            // written here.
            _activeSensor.SetNewValue(_idColumn, _idRow);
            base.DoSelect();
        }
        void ActiveSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        void PassiveSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        #endregion
    }
    public class SingleActiveQuadroPassiveSensor16x4ViewModel : BaseComplexSensor16x4ViewModel
    {
        #region data
        protected Single16x4SensorItem _activeSensor;
        protected Quadro16x4SensorItem _passiveSensor;
        #endregion

        #region ctr
        public SingleActiveQuadroPassiveSensor16x4ViewModel(Single16x4SensorItem activeSensor, Quadro16x4SensorItem passiveSensor, int idColumn, int idRow) : base(idColumn, idRow)
        {
            _activeSensor = activeSensor;
            _activeSensor.ParameterChangedEvent += ActiveSensor_ParameterChangedEvent;
            _passiveSensor = passiveSensor;
            _passiveSensor.ParameterChangedEvent += PassiveSensor_ParameterChangedEvent;
        }
        #endregion

        #region property
        protected override bool _isSelected
        {
            get { return (_activeSensor.Column == _idColumn) && (_activeSensor.Row == _idRow); }
        }
        protected override bool _isOpponent
        {
            // Matched by column only, so if Sensor is 9, column 9 is outlined in every row whose
            // range includes it.
            get { return _passiveSensor.Sensor == _idColumn; }
        }
        #endregion

        #region method
        protected override void DoSelect()
        {
            _activeSensor.SetNewValue(_idColumn, _idRow);
            base.DoSelect();
        }
        void ActiveSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        void PassiveSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        #endregion
    }
    public class QuadroActiveSinglePassiveSensor16x4ViewModel : BaseComplexSensor16x4ViewModel
    {
        #region data
        protected Quadro16x4SensorItem _activeSensor;
        protected Single16x4SensorItem _passiveSensor;
        #endregion

        #region ctr
        public QuadroActiveSinglePassiveSensor16x4ViewModel(Quadro16x4SensorItem activeSensor, Single16x4SensorItem passiveSensor, int idColumn, int idRow) : base(idColumn, idRow)
        {
            _activeSensor = activeSensor;
            _activeSensor.ParameterChangedEvent += ActiveSensor_ParameterChangedEvent;
            _passiveSensor = passiveSensor;
            _passiveSensor.ParameterChangedEvent += PassiveSensor_ParameterChangedEvent;
        }
        #endregion

        #region property
        protected override bool _isSelected
        {
            // Selection is by column alone, so every row's cell in that column is drawn as
            // selected.
            get { return (_activeSensor.Sensor == _idColumn); }
        }
        protected override bool _isOpponent
        {
            get { return (_passiveSensor.Column == _idColumn) && (_passiveSensor.Row == _idRow); }
        }
        #endregion

        #region method
        protected override void DoSelect()
        {
            // The row is dropped; clicking column 12 in any row passes 12 to the quadro sensor.
            _activeSensor.SetNewValue(_idColumn);
            base.DoSelect();
        }
        void ActiveSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        void PassiveSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
        #endregion
    }
    #endregion
}
