/*
 * Maps a volume onto a 2D view with the Y axis across and the Z axis down. This feeds the base
 * class's data size and viewport.
 */
namespace VolumeViewControlLibrary
{
    using DataViewControlLayering;

    using VisualisationControlBase;

    public class VolumeDscanViewController : Volume2DViewController
    {
        protected override IRendererLayer CreateLayer()
        {
            return this._ImageLayer = new VolumeDscanRendererLayer();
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
            // Width comes from the Y dimension, so DimY=64 and DimZ=300 give a data size of 64 by
            // 300 samples.
            width = volumeSize.DimY;
            height = volumeSize.DimZ;

            left = volumeSize.OriginY;
            right = volumeSize.OriginY + volumeSize.SizeY;
            top = volumeSize.OriginZ;
            // For example, OriginZ=2 and SizeZ=8 give top 2 and bottom 10.
            bottom = volumeSize.OriginZ + volumeSize.SizeZ;
        }
    }
}
