/*
 * Keeps a map grid and its navigator view model in step with a shared parameter set. The
 * constructor builds the table view model, the grid controller and the navigator view model. It
 * then subscribes to changes in map size, cursor position, shots and compound, and pushes each
 * change into the grid. The arrow commands and cursor moves made on the grid both write into the
 * cursor position parameter rather than into the grid.
 */
using MapGridControlLibrary;
using MiraNeoParameters;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using VisualisationControlBase;
using WPFShared;

namespace MiraNeoMapMode
{
    public class MapNavigatorController
    {
        protected MapNavigatorViewModel _viewModel;
        protected MapTableViewModel _tableViewModel;
        protected MapGridController _gridController;
        protected ParameterSetExt _config;

        /// <summary>
        /// Exposes the navigator view model only as its base type, for binding by the host view.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Write-only; the command object is passed straight to the navigator view model, which
        /// must already exist.
        /// </summary>
        public ICommand CommandDelete
        {
            set { _viewModel.CommandDelete = value; }
        }

        public MapNavigatorController(ParameterSetExt config)
        {
            _config = config;
            CreateViewModels();
            _config.MapSizeX.ParameterChangedEvent += MapSizeX_ParameterChangedEvent;
            _config.MapSizeY.ParameterChangedEvent += MapSizeY_ParameterChangedEvent;
            _config.MapCursorPosition.ParameterChangedEvent += MapCursorPosition_ParameterChangedEvent;
            _config.MapShots.ParameterChangedEvent += MapShots_ParameterChangedEvent;
            _config.MapCompound.ParameterChangedEvent += MapCompound_ParameterChangedEvent;
        }

        /// <summary>
        /// Must run before the constructor subscribes, because the handlers it calls use the grid
        /// controller created here.
        /// </summary>
        protected void CreateViewModels()
        {
            _tableViewModel = new MapTableViewModel(_config);

            _gridController = new MapGridController(15);
            _gridController.BackgroundColor = Colors.Transparent;
            // The change handlers are called directly to seed the grid with the current size,
            // cursor position and cursor area, since their events fire only on later changes.
            MapSizeX_ParameterChangedEvent();
            MapSizeY_ParameterChangedEvent();
            UpdateCursorPosition();
            UpdateCursorArea();

            _viewModel = new MapNavigatorViewModel(_config.MapDirection)
            {
                MapTableVM = _tableViewModel,
                MapGridVM = _gridController.ViewModel,
                CommandLeft = new RelayCommand(DoLeft),
                CommandRight = new RelayCommand(DoRight),
                CommandUp = new RelayCommand(DoUp),
                CommandDown = new RelayCommand(DoDown)
            };

            // Grid cursor moves are hooked up only after the navigator view model is built.
            _gridController.CursorPositionChangedEvent += GridController_CursorPositionChangedEvent;
        }

        protected void UpdateCursorPosition()
        {
            _gridController.SetCursorPosition(_config.MapCursorPosition.PositionX, _config.MapCursorPosition.PositionY);
        }

        protected void UpdateCursorArea()
        {
            // The cursor area is taken from the shot bounds in the order left, right, top, bottom.
            _gridController.SetCursorArea(_config.MapShots.Left, _config.MapShots.Right, _config.MapShots.Top, _config.MapShots.Bottom);
        }

        private void MapSizeX_ParameterChangedEvent()
        {
            _gridController.LimitX = _config.MapSizeX.Size;
        }

        private void MapSizeY_ParameterChangedEvent()
        {
            _gridController.LimitY = _config.MapSizeY.Size;
        }

        private void MapCursorPosition_ParameterChangedEvent()
        {
            UpdateCursorPosition();
        }

        private void MapShots_ParameterChangedEvent()
        {
            // Each shot becomes one grid data position, and its overflow flag is kept as IsOvf.
            var mapDataPositions = _config.MapShots.Shots.Select(o => new MapDataPositionItem
            {
                X = o.x,
                Y = o.y,
                IsOvf = o.overflow
            }).ToList();
            _gridController.SetDataPositions(mapDataPositions);
            // The cursor area is read again because it comes from the same shot set that just
            // changed.
            UpdateCursorArea();
        }

        private void MapCompound_ParameterChangedEvent()
        {
            // A compound value outside these four cases leaves the current cursor mode unchanged.
            switch (_config.MapCompound.Compound)
            {
                case MapCompoundEnum.SINGLE:
                    _gridController.CursorMode = CursorModeEnum.VLineHLine;
                    break;
                case MapCompoundEnum.WIDE:
                    _gridController.CursorMode = CursorModeEnum.VlineHArea;
                    break;
                case MapCompoundEnum.DEEP:
                    _gridController.CursorMode = CursorModeEnum.VAreaHLine;
                    break;
                case MapCompoundEnum.ALL:
                    _gridController.CursorMode = CursorModeEnum.BLineBArea;
                    break;
            }
        }

        /// <summary>
        /// Each move passes the map size on that axis to the cursor parameter, which uses it as the
        /// limit.
        /// </summary>
        protected void DoLeft()
        {
            _config.MapCursorPosition.DecrementPositionX(_config.MapSizeX.Size);
        }

        protected void DoRight()
        {
            _config.MapCursorPosition.IncrementPositionX(_config.MapSizeX.Size);
        }

        /// <summary>
        /// Up decrements Y and Down increments it, so Y grows downward on the map.
        /// </summary>
        protected void DoUp()
        {
            _config.MapCursorPosition.DecrementPositionY(_config.MapSizeY.Size);
        }

        protected void DoDown()
        {
            _config.MapCursorPosition.IncrementPositionY(_config.MapSizeY.Size);
        }

        /// <summary>
        /// A cursor set on the grid is stored back into the parameter set.
        /// </summary>
        private void GridController_CursorPositionChangedEvent(int x, int y)
        {
            _config.MapCursorPosition.SetNewValue(x, y);
        }

        public void UpdateGuiLanguage()
        {
            _tableViewModel.RefreshDataBindings();
        }

        /// <summary>
        /// Write-only; it turns the delete command's enabled state on or off.
        /// </summary>
        public bool IsDataExists
        {
            set
            {
                _viewModel.IsEnabledDelete = value;
            }
        }
    }
}
