/*
 * Models a popup grid for choosing one position on a 16x4 sensor layout. The selection model holds
 * two sets of four rows, M for columns 0 to 7 and S for columns 8 to 15, and each row holds eight
 * cells built through factory delegates. Clicking a cell writes the chosen position into the
 * shared sensor item, then raises ActionEvent, which bubbles from cell to row to the popup's
 * OnAction. Cells listen to the sensor item's ParameterChangedEvent and refresh their colours and
 * text size, so every cell re-evaluates its selected state after any change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using WPFShared;
using MiraNeoParameters;
using MiraNeoPopupControls;

namespace MiraNeoAscanMode
{
    public abstract class BaseSensor16x4SelectionViewModel : PopupViewModelBase
    {
        public ObservableCollection<BaseRow16x4ViewModel> SensorsM { get; set; }
        public ObservableCollection<BaseRow16x4ViewModel> SensorsS { get; set; }

        /// <summary>
        /// Called from each subclass constructor; j is 0 for M rows and 8 for S rows, so with eight
        /// cells per row the two halves cover columns 0 to 15.
        /// </summary>
        protected void InitSensors(Func<int, int, BaseRow16x4ViewModel> ItemConstructor)
        {
            var sensorMs = new List<BaseRow16x4ViewModel>();
            var sensorSs = new List<BaseRow16x4ViewModel>();
            for (int i = 0; i < 4; ++i)
            {
                var itemM = ItemConstructor(i, 0);
                itemM.ActionEvent += Item_ActionEvent;
                sensorMs.Add(itemM);

                var itemS = ItemConstructor(i, 8);
                itemS.ActionEvent += Item_ActionEvent;
                sensorSs.Add(itemS);
            }
            SensorsM = new ObservableCollection<BaseRow16x4ViewModel>(sensorMs);
            SensorsS = new ObservableCollection<BaseRow16x4ViewModel>(sensorSs);
            OnPropertyChanged("SensorsM");
            OnPropertyChanged("SensorsS");
        }

        protected void Item_ActionEvent()
        {
            OnAction();
        }
    }

    public class SingleSensor16x4SelectionViewModel : BaseSensor16x4SelectionViewModel
    {
        public SingleSensor16x4SelectionViewModel(Single16x4SensorItem singleSensor)
        {
            InitSensors((i, j) => { return new SingleRow16x4ViewModel(singleSensor, i, j); });
        }
    }

    public class QuadroSensor16x4SelectionViewModel : BaseSensor16x4SelectionViewModel
    {
        public QuadroSensor16x4SelectionViewModel(Quadro16x4SensorItem quadroSensor)
        {
            InitSensors((i, j) => { return new QuadroRow16x4ViewModel(quadroSensor, i, j); });
        }
    }

    public abstract class BaseRow16x4ViewModel : ViewModelBase
    {
        public ObservableCollection<BaseSensor16x4ViewModel> Row { get; set; }
        public event Action ActionEvent;

        /// <summary>
        /// Passes cell index 0 to 7 to the factory, which adds the row's column offset; in an S
        /// row, cell 3 becomes column 11.
        /// </summary>
        protected void InitRow(Func<int, BaseSensor16x4ViewModel> ItemConstructor)
        {
            var sensors = new List<BaseSensor16x4ViewModel>();
            for (int i = 0; i < 8; ++i)
            {
                var item = ItemConstructor(i);
                item.ActionEvent += Item_ActionEvent;
                sensors.Add(item);
            }
            Row = new ObservableCollection<BaseSensor16x4ViewModel>(sensors);
            OnPropertyChanged("Row");
        }

        protected void Item_ActionEvent()
        {
            ActionEvent?.Invoke();
        }
    }

    public class SingleRow16x4ViewModel : BaseRow16x4ViewModel
    {
        public SingleRow16x4ViewModel(Single16x4SensorItem singleSensor, int rowInd, int columnStartInd)
        {
            // Arguments are reordered to column then row: cell 3 of M row 2 is created as column
            // 3, row 2.
            InitRow((i) => { return new SingleSensor16x4ViewModel(singleSensor, columnStartInd + i, rowInd); });
        }
    }

    public class QuadroRow16x4ViewModel : BaseRow16x4ViewModel
    {
        public QuadroRow16x4ViewModel(Quadro16x4SensorItem quadroSensor, int rowInd, int columnStartInd)
        {
            InitRow((i) => { return new QuadroSensor16x4ViewModel(quadroSensor, columnStartInd + i, rowInd); });
        }
    }

    public abstract class BaseSensor16x4ViewModel : ViewModelBase
    {
        protected int _idColumn;
        protected int _idRow;
        public event Action ActionEvent;
        public BaseSensor16x4ViewModel(int idColumn, int idRow)
        {
            _idColumn = idColumn;
            _idRow = idRow;
            // The command runs DoSelect; subclass overrides store the selection before the base
            // raises ActionEvent.
            CommandSelect = new RelayCommand(DoSelect, null);
        }
        /// <summary>
        /// Outline and fill share one colour, dark grey when selected and light grey otherwise, and
        /// each read creates a new brush.
        /// </summary>
        public Brush ColorOutline => ColorFill;
        public Brush ColorFill => new SolidColorBrush(_isSelected ?
            Color.FromRgb(77, 77, 77) : Colors.LightGray);
        public Brush ColorText => new SolidColorBrush(_isSelected ?
            Colors.White : Colors.DarkGray);
        public double SizeText => _isSelected ? 14 : 12;
        /// <summary>
        /// Both single and quadro cells take their label from SingleSensorItem.ToString with the
        /// same column and row.
        /// </summary>
        public string Name => SingleSensorItem.ToString(_idColumn, _idRow);
        public ICommand CommandSelect { get; protected set; }

        protected virtual void DoSelect()
        {
            ActionEvent?.Invoke();
        }

        public override void RefreshDataBindings()
        {
            OnPropertyChanged("ColorOutline");
            OnPropertyChanged("ColorFill");
            OnPropertyChanged("ColorText");
            OnPropertyChanged("SizeText");
        }

        /// <summary>
        /// Each subclass decides selection from its own sensor item; the brushes and text size
        /// above all read this.
        /// </summary>
        protected abstract Boolean _isSelected { get; }
    }

    public class SingleSensor16x4ViewModel : BaseSensor16x4ViewModel
    {
        protected Single16x4SensorItem _singleSensor;
        public SingleSensor16x4ViewModel(Single16x4SensorItem singleSensor, int idColumn, int idRow)
            : base(idColumn, idRow)
        {
            _singleSensor = singleSensor;
            _singleSensor.ParameterChangedEvent += SingleSensor_ParameterChangedEvent;
        }
        /// <summary>
        /// Selected only when both column and row match the stored position.
        /// </summary>
        protected override Boolean _isSelected => _singleSensor.Column == _idColumn && _singleSensor.Row == _idRow;
        protected override void DoSelect()
        {
            // Stored before the base raises ActionEvent, so listeners see the new selection.
            _singleSensor.SetNewValue(_idColumn, _idRow);
            base.DoSelect();
        }
        private void SingleSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
    }

    public class QuadroSensor16x4ViewModel : BaseSensor16x4ViewModel
    {
        protected Quadro16x4SensorItem _quadroSensor;
        public QuadroSensor16x4ViewModel(Quadro16x4SensorItem quadroSensor, int idColumn, int idRow)
            : base(idColumn, idRow)
        {
            _quadroSensor = quadroSensor;
            _quadroSensor.ParameterChangedEvent += QuadroSensor_ParameterChangedEvent;
        }
        /// <summary>
        /// Only the column is compared, so all four rows' cells in the chosen column show as
        /// selected together.
        /// </summary>
        protected override Boolean _isSelected => _quadroSensor.Sensor == _idColumn;
        protected override void DoSelect()
        {
            // Only the column is written; the cell's row index plays no part for quadro sensors.
            _quadroSensor.SetNewValue(_idColumn);
            base.DoSelect();
        }
        private void QuadroSensor_ParameterChangedEvent()
        {
            RefreshDataBindings();
        }
    }
}
