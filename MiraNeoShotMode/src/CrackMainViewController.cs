/*
 * Binds the shared shot main view to crack inspection. Every overridden property hands the base
 * controller a crack-specific parameter item from the configuration, so slices, gates, thresholds,
 * rendering options, cursors and found positions all read and write the Crack entries of the same
 * parameter set. The Y dimension, origin and size are read live from the configuration's
 * calculator. The array mode is the only value this class holds itself.
 */
using MiraNeoGuiBasic;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoSectorProcessing;
using MiraNeoShotMode;
using ProcessingInterfaces;
using System.Windows;

namespace MiraNeoShotMode
{
    /// <summary>
    /// Represents the CrackMainViewController
    /// </summary>
    public class CrackMainViewController : ShotMainViewController
    {

        /// <summary>
        /// C# runs field initializers before the base constructor, so this item already exists if
        /// ShotMainViewController's constructor reads the ArrayMode property. It is created once
        /// per controller and kept for that controller's lifetime.
        /// </summary>
        protected ArrayModeItem _arrayMode = ParameterSet.CreateCrackArrayModeItem();

        #region constructor

        /// <summary>
        /// Initializes a new instance of the CrackMainViewController class
        /// </summary>
        /// <param name="config"></param>
        public CrackMainViewController(ParameterSetExt config)
            : base(config)
        {
        }
        #endregion


        #region region parameter

        /// <summary>
        /// Each getter reads _config on every access and caches nothing, so the base class always
        /// sees whatever item the configuration currently holds for that Crack setting.
        /// </summary>
        override protected SliceIndexItem ShotSliceX { get { return _config.CrackSliceX; } }
        override protected SliceIndexItem ShotSliceY { get { return _config.CrackSliceY; } }
        override protected SliceIndexItem ShotSliceZ { get { return _config.CrackSliceZ; } }
        override protected GateBeginIndexItem ShotGateXBegin { get { return _config.CrackGateXBegin; } }
        override protected GateEndIndexItem ShotGateXEnd { get { return _config.CrackGateXEnd; } }
        override protected GateBeginIndexItem ShotGateYBegin { get { return _config.CrackGateYBegin; } }
        override protected GateEndIndexItem ShotGateYEnd { get { return _config.CrackGateYEnd; } }
        override protected GateBeginIndexItem ShotGateZBegin { get { return _config.CrackGateZBegin; } }
        override protected GateEndIndexItem ShotGateZEnd { get { return _config.CrackGateZEnd; } }
        override protected MipThresholdItem ShotThreshold { get { return _config.CrackThreshold; } }
        override protected TextureOpacityItem ShotOpacity { get { return _config.CrackOpacity; } }
        override protected IsoLevelItem ShotIsoLevel { get { return _config.CrackIsoLevel; } }
        override protected RenderingTypeItem ShotRenderingType { get { return _config.CrackRenderingType; } }
        
        override protected VolumeViewItem ShotVolumeView { get { return _config.CrackVolumeView; } }
        override protected VolumeHelpedViewItem ShotVolumeHelpedView { get { return _config.CrackVolumeHelpedView; } }
        override protected ProjectionScalingItem ShotProjectionScaling { get { return _config.CrackProjectionScaling; } }


        override protected BoundingBoxVisibilityItem ShotBoundingBoxVisibility { get { return _config.CrackBoundingBoxVisibility; } }
        override protected NavigatorVisibilityItem ShotNavigatorVisibility { get { return _config.CrackNavigatorVisibility; } }
        override protected TruncateProjectionItem ShotTruncateProjection { get { return _config.CrackTruncateProjection; } }

        override protected CrossCursorItem ShotCrossCursorX { get { return _config.CrackCrossCursorX; } }
        override protected CrossCursorItem ShotCrossCursorY { get { return _config.CrackCrossCursorY; } }
        override protected CrossCursorItem ShotCrossCursorZ { get { return _config.CrackCrossCursorZ; } }
        override protected CursorSizeItem ShotCursorSizeX { get { return _config.CrackCursorSizeX; } }
        override protected CursorSizeItem ShotCursorSizeY { get { return _config.CrackCursorSizeY; } }
        override protected CursorSizeItem ShotCursorSizeZ { get { return _config.CrackCursorSizeZ; } }

        override protected PositionResultItem ShotFoundPositionX { get { return _config.CrackFoundPositionX; } }
        override protected PositionResultItem ShotFoundPositionY { get { return _config.CrackFoundPositionY; } }
        override protected PositionResultItem ShotFoundPositionZ { get { return _config.CrackFoundPositionZ; } }

        /// <summary>
        /// These three values come from the calculator each time they are read, not from stored
        /// parameter items. A change in the calculator shows up on the next read without any event
        /// or refresh in this class.
        /// </summary>
        override protected int ShotDimY_pt { get { return _config.Calculator.CrackDimY_pt; } }
        override protected float ShotOriginY_mm { get { return _config.Calculator.CrackOriginY_mm; } }
        override protected float ShotSizeY_mm_GL { get { return _config.Calculator.CrackSizeY_mm_GL; } }
        /// <summary>
        /// Returns the field set at construction, so every read gives the same instance.
        /// </summary>
        override protected MiraNeoParameters.ArrayModeItem ArrayMode { get { return _arrayMode; } }
        #endregion
    }
}
