/*
 * Declares what a volume view controller must offer. It exposes a wrapped view model for binding,
 * float rendering parameters, parameterless switches for view mode, layout and cursor style, and
 * integer slice and gate positions along X, Y and Z.
 */
using WPFShared;

namespace VolumeViewControlLibrary
{
    public interface IVolumeViewController 
    {
        ViewModelBase WrappedViewModel { get; }

        void SetGain(float gain);
        void SetThreshold(float threshold);
        void SetOpacity(float opacity);
        void SetIsoLevel(float isolevel);

        void SetMipView();
        void SetTextureView();
        void SetIsoView();
        void SetSlicedView();
        void SetScrolling();
        void SetKeepProportion();
        void SetFitToScreen();
        void SetFullCrossCursor();
        void SetLoppedCrossCursor();
        void SetAreaCursor();

        void SetSliceXIndex(int index);
        void SetSliceYIndex(int index);
        void SetSliceZIndex(int index);
        /// <summary>
        /// Gates take a begin and an end index per axis, where slices take a single index.
        /// </summary>
        void SetGateXIndex(int beginInd, int endInd);
        void SetGateYIndex(int beginInd, int endInd);
        void SetGateZIndex(int beginInd, int endInd);
        /// <summary>
        /// Takes a flag rather than being a parameterless switch, so callers can turn truncation on
        /// and off through one member.
        /// </summary>
        void Truncate(bool b);
    }
}
