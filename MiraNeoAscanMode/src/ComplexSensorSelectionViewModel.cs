/*
 * Builds a 4-row by 8-column grid of cell view models for a popup that picks a position for an
 * active sensor while also marking where a passive sensor sits. Each selection class gives
 * InitSensors a row factory, each row class gives InitRow a cell factory, and each concrete cell
 * decides from the two shared sensor items whether it is the selected cell or the opponent cell. A
 * cell click runs CommandSelect, which writes the cell's position into the active sensor and then
 * raises ActionEvent; the row relays that event to the selection view model, which calls OnAction.
 * Every cell listens to ParameterChangedEvent on both sensor items and re-raises its visual
 * properties when either one changes.
 */
using MiraNeoParameters;
using MiraNeoPopupControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using WPFShared;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Sensors stays null until a derived constructor calls InitSensors, so every concrete
    /// selection class must call it.
    /// </summary>
    public abstract class BaseComplexSensor8x4SelectionViewModel :
        PopupViewModelBase
    {
        #region property
        public ObservableCollection<BaseComplexRow8x4ViewModel> Sensors { get; set; }
        #endregion

        #region method
        /// <summary>
        /// Calls the factory once for each row index 0 to 3 and hooks each row's ActionEvent before
        /// the rows are exposed. The property change is raised afterwards so that a view bound
        /// before construction finished picks up the new collection.
        /// </summary>
        protected void InitSensors(Func<int, BaseComplexRow8x4ViewModel> ItemConstructor)
        {
            List<BaseComplexRow8x4ViewModel> items = new List<BaseComplexRow8x4ViewModel>();
            for (int i = 0; i < 4; i++)
            {
                BaseComplexRow8x4ViewModel item = ItemConstructor(i);
                item.ActionEvent += Item_ActionEvent;
                items.Add(item);
            }
            Sensors = new ObservableCollection<BaseComplexRow8x4ViewModel>(items);
            OnPropertyChanged(nameof(Sensors));
        }
        /// <summary>
        /// Reached when any cell in any row is selected; it hands control to the popup base through
        /// OnAction.
        /// </summary>
        protected void Item_ActionEvent()
        {
            OnAction();
        }
        #endregion
    }
    public class SingleActiveSinglePassiveSensor8x4SelectionViewModel :
        BaseComplexSensor8x4SelectionViewModel
    {
        #region ctr
        public SingleActiveSinglePassiveSensor8x4SelectionViewModel(Single8x4SensorItem activeSensor, Single8x4SensorItem passiveSensor) : base()
        {
            // The same two sensor items go to every row and so to all 32 cells, which is what lets
            // each cell compare its fixed position with the current shared values.
            InitSensors(i => new SingleActiveSinglePassiveRow8x4ViewModel(activeSensor, passiveSensor, i));
        }
        #endregion
    }
    public class SingleActiveQuadroPassiveSensor8x4SelectionViewModel :
        BaseComplexSensor8x4SelectionViewModel
    {
        #region ctr
        public SingleActiveQuadroPassiveSensor8x4SelectionViewModel(Single8x4SensorItem activeSensor, Quadro8x4SensorItem passiveSensor) : base()
        {
            InitSensors(i => new SingleActiveQuadroPassiveRow8x4ViewModel(activeSensor, passiveSensor, i));
        }
        #endregion
    }
    public class QuadroActiveSinglePassiveSensor8x4SelectionViewModel :
        BaseComplexSensor8x4SelectionViewModel
    {
        #region ctr
        public QuadroActiveSinglePassiveSensor8x4SelectionViewModel(Quadro8x4SensorItem activeSensor, Single8x4SensorItem passiveSensor) : base()
        {
            InitSensors(i => new QuadroActiveSinglePassiveRow8x4ViewModel(activeSensor, passiveSensor, i));
        }
        #endregion
    }
    #region управление строкой
    /// <summary>
    /// Relays any cell's ActionEvent as its own, so the selection view model needs one subscription
    /// per row rather than one per cell.
    /// </summary>
    public abstract class BaseComplexRow8x4ViewModel : ViewModelBase
    {
        #region event
        public event System.Action ActionEvent;
        #endregion

        #region property
        public ObservableCollection<BaseComplexSensor8x4ViewModel> Row { get; set; }
        #endregion

        #region method
        /// <summary>
        /// ItemConstructor receives the column index 0 to 7; the row index is captured by the
        /// derived class's lambda.
        /// </summary>
        protected void InitRow(System.Func<int, BaseComplexSensor8x4ViewModel> ItemConstructor)
        {
            List<BaseComplexSensor8x4ViewModel> items = new List<BaseComplexSensor8x4ViewModel>();
            for (int Column = 0; Column < 8; Column++)
            {
                BaseComplexSensor8x4ViewModel item = ItemConstructor(Column);
                item.ActionEvent += Item_ActionEvent;
                items.Add(item);
            }
            Row = new ObservableCollection<BaseComplexSensor8x4ViewModel>(items);
            OnPropertyChanged(nameof(Row));
        }

        protected void Item_ActionEvent()
        {
            // With no subscriber attached, raising the event does nothing.
            ActionEvent?.Invoke();
        }
        #endregion
    }
    public class SingleActiveSinglePassiveRow8x4ViewModel : BaseComplexRow8x4ViewModel
    {
        #region ctr
        public SingleActiveSinglePassiveRow8x4ViewModel(Single8x4SensorItem activeSensor, Single8x4SensorItem passiveSensor, int rowInd) : base()
        {
            InitRow(i => new SingleActiveSinglePassiveSensor8x4ViewModel(activeSensor, passiveSensor, i, rowInd));
        }
        #endregion
    }
    public class SingleActiveQuadroPassiveRow8x4ViewModel : BaseComplexRow8x4ViewModel
    {
        #region ctr
        public SingleActiveQuadroPassiveRow8x4ViewModel(Single8x4SensorItem activeSensor, Quadro8x4SensorItem passiveSensor, int rowInd) : base()
        {
            InitRow(i => new SingleActiveQuadroPassiveSensor8x4ViewModel(activeSensor, passiveSensor, i, rowInd));
        }
        #endregion
    }
    public class QuadroActiveSinglePassiveRow8x4ViewModel : BaseComplexRow8x4ViewModel
    {
        #region ctr
        public QuadroActiveSinglePassiveRow8x4ViewModel(Quadro8x4SensorItem activeSensor, Single8x4SensorItem passiveSensor, int rowInd) : base()
        {
            InitRow(i => new QuadroActiveSinglePassiveSensor8x4ViewModel(activeSensor, passiveSensor, i, rowInd));
        }
        #endregion
    }
    #endregion
    #region управление ячейкой
    /// <summary>
    /// Each brush and size below is computed from _isSelected and _isOpponent on every read, so the
    /// derived class only has to report those two flags correctly.
    /// </summary>
    public abstract class BaseComplexSensor8x4ViewModel : ViewModelBase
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
                // A cell that is not the opponent returns its fill brush, so its outline matches
                // its fill; only the passive sensor's cell gets a red outline, whether or not it
                // is also selected.
                return !_isOpponent ? ColorFill : new SolidColorBrush(Colors.Red);
            }
        }
        public Brush ColorFill
        {
            get
            {
                // The selected cell is dark gray (77, 77, 77) with white text of size 14; every
                // other cell is light gray with dark gray text of size 12.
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
                // The label depends only on the fixed column and row, which is why it is not
                // re-raised in RefreshDataBindings.
                return SingleSensorItem.ToString(_idColumn, _idRow);
            }
        }
        #endregion

        #region commands
        public ICommand CommandSelect { get; protected set; }
        #endregion

        #region method
        /// <summary>
        /// The indices stay fixed for the life of the cell; only the sensor items it watches
        /// change.
        /// </summary>
        public BaseComplexSensor8x4ViewModel(int idColumn, int idRow)
        {
            _idColumn = idColumn;
            _idRow = idRow;
            CommandSelect = new RelayCommand(DoSelect);
        }

        /// <summary>
        /// Overrides write the new position first and call this last, so handlers of ActionEvent
        /// run after the active sensor has been updated.
        /// </summary>
        protected virtual void DoSelect()
        {
            ActionEvent?.Invoke();
        }

        /// <summary>
        /// Any new property that depends on _isSelected or _isOpponent has to be raised here too,
        /// or the view will not redraw it when a sensor changes.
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
    public class SingleActiveSinglePassiveSensor8x4ViewModel : BaseComplexSensor8x4ViewModel
    {
        #region data
        protected Single8x4SensorItem _activeSensor;
        protected Single8x4SensorItem _passiveSensor;
        #endregion

        #region ctr
        public SingleActiveSinglePassiveSensor8x4ViewModel(Single8x4SensorItem activeSensor, Single8x4SensorItem passiveSensor, int idColumn, int idRow) : base(idColumn, idRow)
        {
            _activeSensor = activeSensor;
            // Because each cell subscribes to both sensors, one change to either sensor refreshes
            // all 32 cells.
            _activeSensor.ParameterChangedEvent += ActiveSensor_ParameterChangedEvent;
            _passiveSensor = passiveSensor;
            _passiveSensor.ParameterChangedEvent += PassiveSensor_ParameterChangedEvent;
        }
        #endregion

        #region property
        protected override bool _isSelected
        {
            // Exactly one cell matches both the column and the row of the active sensor.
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
            // Only the active sensor is written from this grid; the passive sensor is only read.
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
    public class SingleActiveQuadroPassiveSensor8x4ViewModel : BaseComplexSensor8x4ViewModel
    {
        #region data
        protected Single8x4SensorItem _activeSensor;
        protected Quadro8x4SensorItem _passiveSensor;
        #endregion

        #region ctr
        public SingleActiveQuadroPassiveSensor8x4ViewModel(Single8x4SensorItem activeSensor, Quadro8x4SensorItem passiveSensor, int idColumn, int idRow) : base(idColumn, idRow)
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
            // A quadro passive sensor is compared by column only, so if Sensor is 5, the cells in
            // column 5 of rows 0 to 3 all get the red outline.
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
    public class QuadroActiveSinglePassiveSensor8x4ViewModel : BaseComplexSensor8x4ViewModel
    {
        #region data
        protected Quadro8x4SensorItem _activeSensor;
        protected Single8x4SensorItem _passiveSensor;
        #endregion

        #region ctr
        public QuadroActiveSinglePassiveSensor8x4ViewModel(Quadro8x4SensorItem activeSensor, Single8x4SensorItem passiveSensor, int idColumn, int idRow) : base(idColumn, idRow)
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
            // A quadro active sensor is matched by column only, so all four cells of the chosen
            // column are drawn as selected together.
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
            // Only the column is passed and the row is dropped, so clicking row 0 or row 2 of
            // column 3 has the same effect.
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
