/*
 * Maps a volume onto a 2D view with the X axis across and the Z axis down. The data size is in
 * samples and the viewport is in volume coordinates.
 */
namespace VolumeViewControlLibrary
{
    using DataViewControlLayering;

    using VisualisationControlBase;

    public class VolumeBscanViewController : Volume2DViewController
    {
        protected override IRendererLayer CreateLayer()
        {
            // Assigning _ImageLayer as well as returning it is needed because the base class lists
            // and drives _ImageLayer, not the returned value.
            return this._ImageLayer = new VolumeBscanRendererLayer();
        }

        protected override void ComputeDescriptorSizes(
            VolumeSize volumeSize,
            out int width,
            out int height,
            out float left,
            out float right,
            out float top,
            out float bottom)
        {
            width = volumeSize.DimX;
            height = volumeSize.DimZ;

            left = volumeSize.OriginX;
            // For example, OriginX=10 and SizeX=50 give a viewport from 10 to 60.
            right = volumeSize.OriginX + volumeSize.SizeX;
            top = volumeSize.OriginZ;
            bottom = volumeSize.OriginZ + volumeSize.SizeZ;
        }
    }
}
