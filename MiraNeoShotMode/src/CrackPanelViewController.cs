/*
 * Fills the shared shot side panels with crack inspection parameters. The config list wraps
 * general acquisition settings plus a crack array mode item made by ParameterSet. The settings
 * list wraps display settings and the Crack slice, gate and volume items. The settings items are
 * first stored in inherited fields by CreateSettingsParameterItems and then placed into the list,
 * so that step must run first. RegisterEvents and UnregisterEvents wire the crack volume view and
 * rendering type to a shared handler, and the handler is also run once at registration.
 */
using MiraNeoGuiBasic;
using MiraNeoParameters;
using MiraNeoPopupControls;
using System;
using System.Collections.Generic;
using WPFShared;

namespace MiraNeoShotMode
{
    /// <summary>
    /// Represents the crack panel view controller
    /// </summary>
    public class CrackPanelViewController : ShotPanelViewController
    {
        #region constructor

        /// <summary>
        /// Initializes a new instance of the CrackPanelViewController class
        /// </summary>
        /// <param name="config"></param>
        public CrackPanelViewController(ParameterSet config)
            : base(config)
        {
        }

        /// <summary>
        /// Creates all config parameters
        /// </summary>
        override protected List<ParameterItemViewModel> CreateConfigParameterList()
        {
            // Items built with null in place of an edit view model get no editor here. The delay
            // entry is the inherited _dpyDelayItemVM, reused rather than rebuilt. The array mode
            // item comes from the factory, not from _config, so it is not the one held by
            // CrackMainViewController.
            return new List<ParameterItemViewModel>()
            {
                new ParameterItemViewModel(ParameterSet.CreateCrackArrayModeItem(), null),
                new ParameterItemViewModel(_config.AnalogGain, new ParameterValueEditViewModel(_config.AnalogGain)),
                new ParameterItemViewModel(_config.ColorGain, new ParameterValueEditViewModel(_config.ColorGain)),
                new ParameterItemViewModel(_config.MaterialVelocity, new ParameterValueEditViewModel(_config.MaterialVelocity)),
                _dpyDelayItemVM,
                new ParameterItemViewModel(_config.OperatingFrequency, new ParameterValueEditViewModel(_config.OperatingFrequency)),
                new ParameterItemViewModel(_config.FilterBandwidth, new ParameterValueEditViewModel(_config.FilterBandwidth)),
                new ParameterItemViewModel(_config.AscanTGCVisibility, null),
                new ParameterItemViewModel(_config.HardwareTGC, new ParameterValueEditViewModel(_config.HardwareTGC)),
                new ParameterItemViewModel(_config.HardwareTGCDelay, new ParameterValueEditViewModel(_config.HardwareTGCDelay)),
                new ParameterItemViewModel(_config.PeriodCount, null),
                new ParameterItemViewModel(_config.ImageQuality, new ImageQualitySelectionViewModel(_config.ImageQuality)),
            };
        }

        /// <summary>
        /// Assigns the inherited per-item fields that CreateSettingsParameterList places into its
        /// list. If that list were built first, it would pick up whatever those fields held
        /// beforehand, possibly null. Each entry pairs a Crack item with its own edit view model,
        /// and null marks entries with no editor.
        /// </summary>
        protected override void CreateSettingsParameterItems()
        {
            _thresholdItemVM = new ParameterItemViewModel(_config.CrackThreshold, new ParameterValueEditViewModel(_config.CrackThreshold));
            _opacityItemVM = new ParameterItemViewModel(_config.CrackOpacity, new ParameterValueEditViewModel(_config.CrackOpacity));
            _isoLevelItemVM = new ParameterItemViewModel(_config.CrackIsoLevel, new ParameterValueEditViewModel(_config.CrackIsoLevel));
            _volumeHelpedViewItemVM = new ParameterItemViewModel(_config.CrackVolumeHelpedView, null);
            _projectionScalingItemVM = new ParameterItemViewModel(_config.CrackProjectionScaling, new ProjectionScalingSelectionViewModel(_config.CrackProjectionScaling));
            _truncateProjectionItemVM = new ParameterItemViewModel(_config.CrackTruncateProjection, null);
            _boundingBoxVisibilityItemVM = new ParameterItemViewModel(_config.CrackBoundingBoxVisibility, null);
            _navigatorVisibilityItemVM = new ParameterItemViewModel(_config.CrackNavigatorVisibility, null);
            _sliceYItemVM = new ParameterItemViewModel(_config.CrackSliceY, new ParameterValueEditViewModel(_config.CrackSliceY));
            _sliceXItemVM = new ParameterItemViewModel(_config.CrackSliceX, new ParameterValueEditViewModel(_config.CrackSliceX));
            _sliceZItemVM = new ParameterItemViewModel(_config.CrackSliceZ, new ParameterValueEditViewModel(_config.CrackSliceZ));
            _gateYBeginItemVM = new ParameterItemViewModel(_config.CrackGateYBegin, new ParameterValueEditViewModel(_config.CrackGateYBegin));
            _gateYEndItemVM = new ParameterItemViewModel(_config.CrackGateYEnd, new ParameterValueEditViewModel(_config.CrackGateYEnd));
            _gateXBeginItemVM = new ParameterItemViewModel(_config.CrackGateXBegin, new ParameterValueEditViewModel(_config.CrackGateXBegin));
            _gateXEndItemVM = new ParameterItemViewModel(_config.CrackGateXEnd, new ParameterValueEditViewModel(_config.CrackGateXEnd));
            _gateZBeginItemVM = new ParameterItemViewModel(_config.CrackGateZBegin, new ParameterValueEditViewModel(_config.CrackGateZBegin));
            _gateZEndItemVM = new ParameterItemViewModel(_config.CrackGateZEnd, new ParameterValueEditViewModel(_config.CrackGateZEnd));
        }

        /// <summary>
        /// Creates all settings parameters
        /// </summary>
        /// <returns></returns>
        override protected List<ParameterItemViewModel> CreateSettingsParameterList()
        {
            // The first seven entries are built fresh on each call. The rest reuse the fields from
            // CreateSettingsParameterItems, so the panel shows the same view model objects that
            // the base class can reach through those fields. ColorGain also appears in the config
            // list, wrapped by a separate view model around the same item.
            return new List<ParameterItemViewModel>()
            {
                new ParameterItemViewModel(_config.SectorZoom, new SectorZoomSelectionViewModel(_config.SectorZoom)),
                new ParameterItemViewModel(_config.SectorPan, new SectorPanSelectionViewModel(_config.SectorPan)),
                new ParameterItemViewModel(_config.AxisPosition, new AxisPositionSelectionViewModel(_config.AxisPosition)),
                new ParameterItemViewModel(_config.ColorGain, new ParameterValueEditViewModel(_config.ColorGain)),
                new ParameterItemViewModel(_config.CursorType, new CursorTypeSelectionViewModel(_config.CursorType)),
                new ParameterItemViewModel(_config.CrackVolumeView, new VolumeViewSelectionViewModel(_config.CrackVolumeView)),
                new ParameterItemViewModel(_config.CrackRenderingType, new RenderingTypeSelectionViewModel(_config.CrackRenderingType)),
                _thresholdItemVM,
                _opacityItemVM,
                _isoLevelItemVM,
                _volumeHelpedViewItemVM,
                _boundingBoxVisibilityItemVM,
                _navigatorVisibilityItemVM,
                _projectionScalingItemVM,
                _truncateProjectionItemVM,
                _sliceYItemVM,
                _sliceXItemVM,
                _sliceZItemVM,
                _gateYBeginItemVM,
                _gateYEndItemVM,
                _gateXBeginItemVM,
                _gateXEndItemVM,
                _gateZBeginItemVM,
                _gateZEndItemVM,
            };
        }
        /// <summary>
        /// These two overrides point the base panel's volume view and rendering type at the Crack
        /// items, the same ones this class subscribes to in RegisterEvents.
        /// </summary>
        override protected RenderingTypeItem RenderingType { get { return _config.CrackRenderingType; } }
        override protected VolumeViewItem VolumeView { get { return _config.CrackVolumeView; } }
        #endregion

        #region public Methods

        override public void RegisterEvents()
        {
            // Both parameters share one handler, so a change to either one runs the same update.
            _config.CrackVolumeView.ParameterChangedEvent += new Action(VolumeViewAndRenderingType_ParameterChangedEvent);
            _config.CrackRenderingType.ParameterChangedEvent += new Action(VolumeViewAndRenderingType_ParameterChangedEvent);
            base.RegisterEvents();
            // Called once after subscribing, so the panel matches the current volume view and
            // rendering type without waiting for a first change event.
            VolumeViewAndRenderingType_ParameterChangedEvent();
        }
        override public void UnregisterEvents()
        {
            // A freshly built Action still removes the earlier subscription, because delegate
            // removal matches on target and method rather than on the delegate instance.
            _config.CrackVolumeView.ParameterChangedEvent -= new Action(VolumeViewAndRenderingType_ParameterChangedEvent);
            _config.CrackRenderingType.ParameterChangedEvent -= new Action(VolumeViewAndRenderingType_ParameterChangedEvent);
            base.UnregisterEvents();
        }
        #endregion
    }
}
