/*
 * Drives a measurement setup screen. It holds a grid of up to 32 by 32 transmitter/receiver cells
 * and the active position count (8–32). It also holds a measurement count (1–64), a choice between
 * two record lengths and the transmitter and receiver sensor sets. Sensor sets and chirps are
 * edited in popups shown on an adorner layer, and measuring, clearing and chirp-sequence requests
 * are passed outward as events. A cell click travels from LausPositionViewModel_old through
 * LausRowViewModel and LausPositionsViewModel to LausViewModel.SetSelection. That method stores
 * the row and position, updates the label and pushes the selection back down to every cell.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Win32;

using ControlAdornerLayer;
using DataManagement;
using MiraNeoGuiBasic;
using MiraNeoParameters;
using WPFShared;
using MiraNeoExperimentalMode;

namespace MiraNeoExperimentalMode
{
	public class LausViewModel : ViewModelBase
	{
		protected AdornerLayerController _adorner;
		/// <summary>
		/// Must be called before any sensor or chirp command runs, since those dereference
		/// _adorner.
		/// </summary>
		public void SetAdornerLayer(AdornerLayerController controller)
		{
			_adorner = controller;
		}
		
		public LausPositionsViewModel PositionsVM { get; set; }
		
		
		#region PROGRAM STATE

		/// <summary>
		/// Kept between 8 and 32 by DoLessP and DoMoreP, within the fixed 32-row, 32-column grid
		/// built by LausPositionsViewModel.
		/// </summary>
		protected int _positionsNumber = 8;
		/// <summary>
		/// Kept between 1 and 64 by DoLessM and DoMoreM.
		/// </summary>
		protected int _measurementNumber = 1;
		
		public string LabelNumberP => _positionsNumber.ToString();
		
		public string LabelNumberM => _measurementNumber.ToString();
			
		public ICommand CommandLessP { get; protected set; }
		/// <summary>
		/// After the count changes, the selection resets to row 0, position 1, the first
		/// off-diagonal cell, because the old selection may now lie outside the active area.
		/// </summary>
		protected void DoLessP()
		{
			if (_positionsNumber == 8) return;
			_positionsNumber--;
			OnPropertyChanged(nameof(LabelNumberP));
			
			PositionsVM.SetPositionNumber(_positionsNumber);
			SetSelection(0 , 1);
		}
		
		public ICommand CommandMoreP { get; protected set; }
		protected void DoMoreP()
		{
			if (_positionsNumber == 32) return;
			
			_positionsNumber++;
			OnPropertyChanged(nameof(LabelNumberP));
			
			PositionsVM.SetPositionNumber(_positionsNumber);
			SetSelection(0 , 1);
		}

		public ICommand CommandLessM { get; protected set; }
		protected void DoLessM()
		{
			if (_measurementNumber == 1) return;
			_measurementNumber--;
			OnPropertyChanged(nameof(LabelNumberM));
		}
		
		public ICommand CommandMoreM { get; protected set; }
		protected void DoMoreM()
		{
			if (_measurementNumber == 64) return;
			_measurementNumber++;
			OnPropertyChanged(nameof(LabelNumberM));
		}

		
		/// <summary>
		/// False stands for the 8192 choice and true for 10240; both radio properties read and
		/// write this one field.
		/// </summary>
		protected bool _isExtendedLength;

		public bool IsChecked8192
		{
			get
			{
				return !_isExtendedLength;
			}
			set
			{
				// A false write is ignored, so only the button becoming checked changes the flag;
				// OnLengthChanged then notifies both so the other button unchecks.
				if(!value) return;
				_isExtendedLength = false;
				OnLengthChanged();
			}
		}
		
		public bool IsChecked10240
		{
			get
			{
				return _isExtendedLength;
			}
			set
			{
				if(!value) return;
				_isExtendedLength = true;
				OnLengthChanged();
			}
		}
		
		protected void OnLengthChanged()
		{
			OnPropertyChanged(nameof(IsChecked8192));
			OnPropertyChanged(nameof(IsChecked10240));
		}
		
		protected bool _IsCheckedTriangle;
		public bool IsCheckedTriangle
		{
			get => _IsCheckedTriangle;
			set => Set(ref _IsCheckedTriangle , value , nameof(IsCheckedTriangle));
		}
		
		
		protected string _LabelSensors;

		public string LabelSensors
		{
			get
			{
				return _LabelSensors;
			}
			set
			{
				Set(ref _LabelSensors, value, "LabelSensors");
			}
		}
		
		#endregion
		
		#region CLEAR
		
		public ICommand CommandClearAll { get; protected set; }
		protected void DoClearAllData()
		{
			// A row and position of -1, -1 stand for all data, as opposed to the current selection
			// in DoClearCurrentData.
			ClearLausMeasurementEvent?.Invoke(-1 , -1);
		}
		
		public ICommand CommandClear { get; protected set; }
		protected void DoClearCurrentData()
		{
			ClearLausMeasurementEvent?.Invoke(_selectedRow , _selectedPos);
		}
		
		#endregion
		
		#region SENSORS
		
		protected LausSensorSelectionViewModel _sensorSelectionVM;
		
		public ICommand CommandTransmiters { get; protected set; }
		public ICommand CommandReceivers { get; protected set; }
		
		/// <summary>
		/// Remembers which sensor set the open popup edits. DoTransmitters or DoReceivers assign it
		/// before opening, and DoApply invokes and then clears it.
		/// </summary>
		protected Action<List<Tuple<int , int>>> SetSensors;
		
		protected void DoTransmitters()
		{
			SetSensors = SetTransmitters;
			DoSensors(_transmitters.GetList());
		}
		
		protected void DoReceivers()
		{
			SetSensors = SetReceivers;
			DoSensors(_receivers.GetList());
		}
		
		/// <summary>
		/// A fresh selection view model is built for each popup and seeded with the current list.
		/// Outside-click closing is turned off, so the popup closes only through DoApply or
		/// DoCancel, which turn it back on.
		/// </summary>
		protected void DoSensors(List<Tuple<int , int>> list)
		{
			_sensorSelectionVM = new LausSensorSelectionViewModel()
			{
				CommandApply = new RelayCommand(DoApply) ,
				CommandCancel = new RelayCommand(DoCancel)
			};
			
			_sensorSelectionVM.SetSelection(list);
			
			_adorner.MouseOutsideCallback = null;
			_adorner.CloseOnOutsideClick = false;
			
			_adorner.ShowMessagePopup(_sensorSelectionVM);
		}
		
		protected void DoApply()
		{
			SetSensors?.Invoke(_sensorSelectionVM.GetSelection());
			SetSensors = null;
			
			_adorner.CloseOnOutsideClick = true;
			_adorner.Close();
			_sensorSelectionVM = null;
		}
		
		/// <summary>
		/// Closes without calling SetSensors, so the sensor set stays unchanged.
		/// </summary>
		protected void DoCancel()
		{
			_adorner.CloseOnOutsideClick = true;
			_adorner.Close();
			_sensorSelectionVM = null;
		}
		
		
		
		
		protected LausSensors _transmitters;
		
		public string TextTransmitters { get; set; }
		
		/// <summary>
		/// TextTransmitters is an auto-property, so its notification is raised here by hand;
		/// SetReceivers does the same for receivers.
		/// </summary>
		protected void SetTransmitters(List<Tuple<int , int>> list)
		{
			_transmitters.Update(list);
			TextTransmitters = _transmitters.GetStringLine();
			OnPropertyChanged("TextTransmitters");
		}
		
		
		protected LausSensors _receivers;
		
		public string TextReceivers { get; set; }
		
		protected void SetReceivers(List<Tuple<int , int>> list)
		{
			_receivers.Update(list);
			TextReceivers = _receivers.GetStringLine();
			OnPropertyChanged("TextReceivers");
		}
		
		
		#endregion
		
		#region CHIRP
		
		protected LausChirps _trChirps;
		protected LausChirpLoadingViewModel _chirpLoadingVM;
		
		public string TextChirp { get; set; }
		
		public ICommand CommandChirp { get; protected set; }

		public event Action<int , string> SetChirpSequenceEvent;
		
		/// <summary>
		/// The popup receives _trChirps itself, so edits land on the shared object; DoClose only
		/// refreshes the summary text from it.
		/// </summary>
		protected void DoChirp()
		{
			_chirpLoadingVM = new LausChirpLoadingViewModel(_trChirps)
			{
				CommandClose = new RelayCommand(DoClose)
			};
			
			_adorner.MouseOutsideCallback = null;
			_adorner.CloseOnOutsideClick = false;
			_adorner.ShowMessagePopup(_chirpLoadingVM);
		}
		
		protected void DoClose()
		{
			TextChirp = _trChirps.GetStringLine();
			OnPropertyChanged("TextChirp");
			
			_adorner.CloseOnOutsideClick = true;
			_adorner.Close();
			_chirpLoadingVM = null;
		}
		
		private void TrChirps_SetChirpSequenceEvent(int tr , string sequence)
		{
			SetChirpSequenceEvent?.Invoke(tr , sequence);
		}
		
		#endregion
		
		#region LAUS

		public ICommand CommandLaus { get; protected set; }

		/// <summary>
		/// Arguments are the extended-length flag, the measurement count and the transmitter and
		/// receiver sensor indices (Row*8 + Column).
		/// </summary>
		public event Action<bool , int, List<int> , List<int>> DoLausMeasurementEvent;
		public event Action<int, int> ClearLausMeasurementEvent;

		protected void DoLaus()
		{
			DoLausMeasurementEvent?.Invoke(_isExtendedLength , _measurementNumber , _transmitters.GetSensorList() , _receivers.GetSensorList());
		}
		#endregion
		
		
		#region POSITIONS

		/// <summary>
		/// PositionsVM must exist and be subscribed before SetSelection, which writes into it. Both
		/// sensor sets start with all 32 sensors, so their summaries read "all".
		/// </summary>
		public LausViewModel()
		{
			PositionsVM = new LausPositionsViewModel();
			PositionsVM.SelectEvent += PositionsVM_SelectEvent;
			PositionsVM.SetPositionNumber(_positionsNumber);
			SetSelection(0 , 1);

			_transmitters = new LausSensors();
			_receivers = new LausSensors();
			
			TextTransmitters = _transmitters.GetStringLine();
			TextReceivers = _receivers.GetStringLine();

			_trChirps = new LausChirps();
			_trChirps.SetChirpSequenceEvent += TrChirps_SetChirpSequenceEvent;
			TextChirp = _trChirps.GetStringLine();
			
			CommandLessP = new RelayCommand(DoLessP);
			CommandMoreP = new RelayCommand(DoMoreP);
			
			CommandLessM = new RelayCommand(DoLessM);
			CommandMoreM = new RelayCommand(DoMoreM);
			
			CommandClearAll = new RelayCommand(DoClearAllData);
			CommandClear = new RelayCommand(DoClearCurrentData);
			
			CommandTransmiters = new RelayCommand(DoTransmitters);
			CommandReceivers = new RelayCommand(DoReceivers);
			
			CommandChirp = new RelayCommand(DoChirp);
			
			CommandLaus = new RelayCommand(DoLaus);
		}
		
		private void PositionsVM_SelectEvent(int row , int pos)
		{
			SetSelection(row , pos);
		}
		
		
		/// <summary>
		/// The selected row is the transmitter and the selected position is the receiver.
		/// </summary>
		public int Transmitter => _selectedRow;
		public int Receiver => _selectedPos;

		protected int _selectedRow;
		protected int _selectedPos;
		
		protected void SetSelection(int row , int pos)
		{
			_selectedRow = row;
			_selectedPos = pos;
			
			// The label is one-based: row 0, position 1 reads "T=1 R=2".
			LabelSensors = $"T={_selectedRow+1} R={_selectedPos+1}";
			
			PositionsVM.SetSelection(row , pos);
		}
		
		
		public void SetExist(bool b)
		{
			PositionsVM.SetExist(b);
		}

		public void SetExist(int tr , int re , bool b)
		{
			PositionsVM.SetExist(tr , re , b);
		}
		
		/// <summary>
		/// Only marks the listed pairs as existing; other cells keep their state.
		/// </summary>
		public void SetExist(List<Tuple<int , int>> trres)
		{
			foreach(var trre in trres)
				PositionsVM.SetExist(trre.Item1 , trre.Item2 , true);
		}

		/// <summary>
		/// Steps the selection to the next off-diagonal cell. With 8 positions and full length,
		/// (0,7) moves to (1,0), and (1,0) moves to (1,2) because the diagonal is skipped. In the
		/// last row, (7,6) reaches the diagonal and wraps to (0,1). With the triangle option, the
		/// end of a row jumps to the next row just past the diagonal, so (2,7) goes to (3,4), and
		/// (6,7) wraps to (0,1).
		/// </summary>
		public void GoToNextPosition()
		{
			int newRow = _selectedRow;
			int newPos = _selectedPos;
			
			// The test uses the position before it is incremented, so the row changes only from
			// the last active column.
			if(newPos == _positionsNumber - 1)
			{
				// uzeli smo manju duzinu
				if(_IsCheckedTriangle)
				{
					// ako smo u najgornjoj liniji, reset
					if(newRow==_positionsNumber - 2)
					{
						newRow=0;
						newPos = 1;
					}
					// ako smo u bilo kojoj drugoj liniji, na sljedecu liniju
					else
					{
						newRow++;
						newPos = newRow + 1;
					}
						
				}
				// uzeli smo punu duzinu
				else
				{
					newRow++;
					newPos = 0;
				}
			}
			// unutar jedne linije pomicemo se +1
			else
			{
				newPos++;
				if(newPos == newRow)
				{
					// ako smo preko dijagonale, a nismo u zadnjoj liniji, +2
					if(newRow != _positionsNumber - 1)
					{
						newPos++;
					}
					// u zadnjoj liniji preko dijagonale se ne preskacemo
					else
					{
						newRow = 0;
						newPos = 1;
					}
				}
			}
			
			SetSelection(newRow , newPos);
		}
		
		#endregion
	}
	
	/// <summary>
	/// Always builds 32 rows; how many cells show is set by the position count, not by the number
	/// of rows.
	/// </summary>
	public class LausPositionsViewModel : ViewModelBase
	{
		public event Action<int , int> SelectEvent;
		public ObservableCollection<LausRowViewModel> Positions { get; set; }

		public LausPositionsViewModel()
		{
			List<LausRowViewModel> rows = new List<LausRowViewModel>();
			for(int row=0;row<32;row++)
			{
				LausRowViewModel item = new LausRowViewModel(row);
				item.SelectEvent += Item_SelectEvent;
				rows.Add(item);
			}
			Positions = new ObservableCollection<LausRowViewModel>(rows);
			OnPropertyChanged("Positions");
		}
		
		private void Item_SelectEvent(int row , int pos)
		{
			SelectEvent?.Invoke(row , pos);
		}
		
		public void SetPositionNumber(int n)
		{
			for(int i=0;i<Positions.Count;i++)
			{
				Positions[i].SetPositionNumber(n);
			}
		}
		
		public void SetSelection(int idRow , int idPos)
		{
			for(int i=0;i<Positions.Count;i++)
			{
				Positions[i].SetSelection(idRow , idPos);
			}
		}
		
		public void SetExist(bool b)
		{
			foreach(var row in Positions)
				row.SetExist(b);
		}
		
		/// <summary>
		/// tr and re index the rows and cells directly, so values outside 0–31 make the collection
		/// indexer throw ArgumentOutOfRangeException.
		/// </summary>
		public void SetExist(int tr , int re , bool b)
		{
			Positions[tr].SetExist(re , b);
		}
	}

	public class LausRowViewModel : ViewModelBase
	{
		public event Action<int , int> SelectEvent;
		public ObservableCollection<LausPositionViewModel_old> Row { get; set; }
		
		public LausRowViewModel(int rowInd)
		{
			List<LausPositionViewModel_old> items = new List<LausPositionViewModel_old>();
			for(int i=0;i<32;i++)
			{
				LausPositionViewModel_old item = new LausPositionViewModel_old(rowInd , i);
				item.SelectEvent += Item_SelectEvent;
				items.Add(item);
			}
			Row = new ObservableCollection<LausPositionViewModel_old>(items);
			OnPropertyChanged("Row");
		}
		
		private void Item_SelectEvent(int row , int pos)
		{
			SelectEvent?.Invoke(row , pos);
		}
		
		public void SetPositionNumber(int n)
		{
			for(int i=0;i<Row.Count;i++)
			{
				Row[i].SetPositionCount(n);
			}
		}
		
		public void SetSelection(int idRow , int idPos)
		{
			for(int i=0;i<Row.Count;i++)
			{
				Row[i].SetSelection(idRow , idPos);
			}
		}
		
		public void SetExist(bool b)
		{
			foreach(var re in Row)
				re.SetExist(b);
		}
		
		public void SetExist(int re , bool b)
		{
			Row[re].SetExist(b);
		}
	}

	/// <summary>
	/// One grid cell. Cells outside the position count are transparent and diagonal cells are
	/// black. Other cells are dark grey once data exists and light grey before. A selected cell
	/// gets a black outer ring.
	/// </summary>
	public class LausPositionViewModel_old : ViewModelBase
	{
		public event Action<int , int> SelectEvent;
		protected int _positionCount;
		protected int _idRow;
		protected int _idPos;
		
		protected bool _isSelected;
		protected bool _isExists;
		
		protected bool _IsTransmitter => _idPos == _idRow;
		protected bool _IsReceiver => _idPos != _idRow;
		
		protected bool _IsActive => _idRow<_positionCount && _idPos < _positionCount;
		protected bool _IsInactive => _idRow >= _positionCount || _idPos >= _positionCount;

		public LausPositionViewModel_old(int idRow , int idPos)
		{
			// Every cell counts as active until SetPositionCount is called.
			_positionCount = 32;
			_idRow = idRow;
			_idPos = idPos;
			CommandSelect = new RelayCommand(DoSelect);
		}
		
		public void SetPositionCount(int n)
		{
			_positionCount = n;
			OnPropertyChanged("ColorInside");
			OnPropertyChanged("ColorOutside");
		}
		
		public void SetSelection(int idRow , int idPos)
		{
			_isSelected = (_idRow == idRow && _idPos == idPos);
			OnPropertyChanged("ColorOutside");
		}
		
		public void SetExist(bool b)
		{
			_isExists = b;
			OnPropertyChanged("ColorInside");
			OnPropertyChanged("ColorOutside");
		}
		
		public Brush ColorInside
		{
			get
			{
				// A new brush is created on each read; the order of tests makes the inactive state
				// win over the diagonal and existence states.
				return new SolidColorBrush(_IsInactive ? Colors.Transparent : _IsTransmitter ? Colors.Black : _isExists ? Color.FromRgb(77 , 77 , 77) : Colors.LightGray);
			}
		}
		
		public Brush ColorOutside
		{
			get
			{
				if(_isSelected) return new SolidColorBrush(Colors.Black);
				
				return ColorInside;
			}
		}
		
		public ICommand CommandSelect { get; protected set; }
		protected void DoSelect()
		{
			// Inactive and diagonal cells never raise a selection, so the selection always stays
			// off the diagonal.
			if(_IsInactive || _idRow==_idPos) return;
			SelectEvent?.Invoke(_idRow , _idPos);
		}
	}
	
	
	
	/// <summary>
	/// Holds a set of sensors from a 4-row by 8-column array, 32 in all; Index flattens a sensor as
	/// Row*8 + Column, so row 2, column 3 gives 19.
	/// </summary>
	public class LausSensors
	{
		protected class LausSensor
		{
			public int Row;
			public int Column;
			
			public int Index => Row*8 + Column;
		}
		
		protected List<LausSensor> _sensors;
		
		public LausSensors()
		{
			_sensors = new List<LausSensor>();
			for(int r=0;r<4;r++)
			{
				for(int c=0;c<8;c++)
				{
					_sensors.Add(new LausSensor()
					             {
					             	Row = r,
					             	Column = c
					             });
				}
			}
		}
		
		/// <summary>
		/// Gives "none" when empty and "all" when the list holds 32 entries. Otherwise it lists the
		/// members in row-major order and cuts anything over 25 characters to its first 23 plus
		/// "...", 26 characters in total.
		/// </summary>
		public string GetStringLine()
		{
			if(_sensors.Count==0) return "none";
			if(_sensors.Count==32) return "all";
			
			string res = "";
			for(int row=0;row<4;row++)
			{
				for(int col=0;col<8;col++)
				{
					if(Contains(row , col))
					{
						res += SingleSensorItem.ToString(col , row)+" ";
					}
				}
			}
			
			if(res.Length > 25)
				res = res.Substring(0 , 23)+"...";
			
			return res;
		}
		
		protected bool Contains(int r , int c)
		{
			foreach(LausSensor sens in _sensors)
				if(sens.Row==r && sens.Column==c)
					return true;
			
			return false;
		}
		
		public List<Tuple<int, int>> GetList()
		{
			List<Tuple<int, int>> res = new List<Tuple<int, int>>();
			
			foreach(LausSensor sens in _sensors)
			{
				res.Add(new Tuple<int, int>(sens.Row , sens.Column));
			}
			
			return res;
		}
		
		/// <summary>
		/// Replaces the whole set with the given pairs in their given order; GetList and
		/// GetSensorList return that same order.
		/// </summary>
		public void Update(List<Tuple<int , int>> list)
		{
			_sensors.Clear();
			
			foreach(var item in list)
			{
				_sensors.Add(new LausSensor()
				             {
				             	Row = item.Item1,
				             	Column = item.Item2
				             });
			}
		}
		
		public List<int> GetSensorList()
		{
			List<int> res = new List<int>();
			
			foreach(LausSensor sens in _sensors)
			{
				res.Add(sens.Index);
			}
			
			return res;
		}
	}
}
