/*
 * Maps a volume onto a 2D view with the X axis across and the Y axis down. This feeds the base
 * class's data size and viewport.
 */
namespace VolumeViewControlLibrary
{
    using DataViewControlLayering;

    using VisualisationControlBase;

    public class VolumeCscanViewController : Volume2DViewController
    {
        protected override IRendererLayer CreateLayer()
        {
            return this._ImageLayer = new VolumeCscanRendererLayer();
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
            // Height comes from the Y dimension, so DimX=200 and DimY=100 give a data size of 200
            // by 100 samples.
            height = volumeSize.DimY;

            left = volumeSize.OriginX;
            right = volumeSize.OriginX + volumeSize.SizeX;
            // For example, OriginY=-5 and SizeY=20 give top -5 and bottom 15.
            top = volumeSize.OriginY;
            bottom = volumeSize.OriginY + volumeSize.SizeY;
        }
    }
}
