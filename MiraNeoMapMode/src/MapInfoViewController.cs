/*
 * Shows the one map-info panel that matches the volume view chosen in the shared parameter set.
 * CreateViewModels builds one info view model per view mode, all on the same config, plus a
 * container whose content is switched among them. RegisterEvents hooks the volume-view parameter
 * so each change redoes the selection, and passes registration on to the child view models.
 * UnregisterEvents undoes both steps. CreateViewModels must run first, because the selection
 * writes into the container and ViewModel is null until then.
 */
using MiraNeoGuiBasic;
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoMapMode
{
    public class MapInfoViewController
    {
        protected ParameterSetExt _config;
        protected MapInfo2DBViewModel _infoBViewModel;
        protected MapInfo2DCViewModel _infoCViewModel;
        protected MapInfo2DDViewModel _infoDViewModel;
        protected MapInfo3DViewModel _infoVViewModel;
        protected MapInfoComplexViewModel _infoBCDViewModel;
        protected ContainerViewModel _infoViewModel;

        public MapInfoViewController(ParameterSetExt config) : base()
        {
            _config = config;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Refreshes the bindings of each child view model so their displayed text is read again
        /// after a language switch; children not yet created are skipped.
        /// </summary>
        public void UpdateGuiLanguage()
        {
            _infoBViewModel?.RefreshDataBindings();
            _infoCViewModel?.RefreshDataBindings();
            _infoDViewModel?.RefreshDataBindings();
            _infoVViewModel?.RefreshDataBindings();
            _infoBCDViewModel?.RefreshDataBindings();
        }

        /// <summary>
        /// Returns the container rather than a child, so the view keeps one binding while the
        /// content inside it changes.
        /// </summary>
        public ViewModelBase ViewModel { get { return _infoViewModel; } }

        public void CreateViewModels()
        {
            _infoBViewModel = new MapInfo2DBViewModel(_config);
            _infoCViewModel = new MapInfo2DCViewModel(_config);
            _infoDViewModel = new MapInfo2DDViewModel(_config);
            _infoVViewModel = new MapInfo3DViewModel(_config);
            _infoBCDViewModel = new MapInfoComplexViewModel(_config);

            _infoViewModel = new ContainerViewModel();

            UpdateInfoControl();
        }

        protected void UpdateInfoControl()
        {
            // Maps each volume view to its info view model, for example BCDV to the combined one;
            // any other value leaves the container empty.
            switch (_config.MapVolumeView.VolumeView)
            {
                case VolumeViewEnum.B:
                    _infoViewModel.ContentVM = _infoBViewModel;
                    break;
                case VolumeViewEnum.C:
                    _infoViewModel.ContentVM = _infoCViewModel;
                    break;
                case VolumeViewEnum.D:
                    _infoViewModel.ContentVM = _infoDViewModel;
                    break;
                case VolumeViewEnum.V:
                    _infoViewModel.ContentVM = _infoVViewModel;
                    break;
                case VolumeViewEnum.BCDV:
                    _infoViewModel.ContentVM = _infoBCDViewModel;
                    break;
                default:
                    _infoViewModel.ContentVM = null;
                    break;
            }
        }

        public void RegisterEvents()
        {
            // Keeps the shown panel in step with later volume-view changes, so callers never have
            // to redo the selection.
            _config.MapVolumeView.ParameterChangedEvent += MapVolumeView_ParameterChangedEvent;

            _infoBViewModel?.RegisterEvents();
            _infoCViewModel?.RegisterEvents();
            _infoDViewModel?.RegisterEvents();
            _infoVViewModel?.RegisterEvents();
            _infoBCDViewModel?.RegisterEvents();
        }

        public void UnregisterEvents()
        {
            // Removing a handler that was never added does nothing, so this call is harmless
            // without an earlier RegisterEvents.
            _config.MapVolumeView.ParameterChangedEvent -= MapVolumeView_ParameterChangedEvent;

            _infoBViewModel?.UnregisterEvents();
            _infoCViewModel?.UnregisterEvents();
            _infoDViewModel?.UnregisterEvents();
            _infoVViewModel?.UnregisterEvents();
            _infoBCDViewModel?.UnregisterEvents();
        }

        private void MapVolumeView_ParameterChangedEvent()
        {
            UpdateInfoControl();
        }
    }
}
