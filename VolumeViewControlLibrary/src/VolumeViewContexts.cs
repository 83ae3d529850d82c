using OpenTKBasedRenderer3D;
using System.Windows;
using VisualizationComponentInterfaces;
using VolumeDataSimpleRenderer3D;

namespace VolumeViewControlLibrary
{
    /// <summary>
    /// This class is a rendering context for the rendering the Bscan of the volume. In addition to the basic 2D rendering it
    /// allows for direct specification of the tunable parameters of the rendering, as well as for toggling of the 
    /// volume slicing.
    /// </summary>
    public class VolumeDataBscanRenderingContext : VolumeData2DRenderingContext
    {
        protected override IRenderer AssignRenderer()
        {
            // The B-scan uses the XZ plane.
            Render3D = _renderer = new VolumeData2DRenderer(ViewSideEnum.XZview);
            return _renderer;
        }
    }

    /// <summary>
    /// This class is a rendering context for the rendering the Cscan of the volume. In addition to the basic 2D rendering it
    /// allows for direct specification of the tunable parameters of the isosurface rendering, as well as for toggling of the 
    /// volume slicing.
    /// </summary>
    public class VolumeDataCscanRenderingContext : VolumeData2DRenderingContext
    {
        protected override IRenderer AssignRenderer()
        {
            // The C-scan uses the XY plane.
            Render3D = _renderer = new VolumeData2DRenderer(ViewSideEnum.XYview);
            return _renderer;
        }
    }

    /// <summary>
    /// This class is a rendering context for the rendering the Dscan of the volume. In addition to the basic 2D rendering it
    /// allows for direct specification of the tunable parameters of the isosurface rendering, as well as for toggling of the 
    /// volume slicing.
    /// </summary>
    public class VolumeDataDscanRenderingContext : VolumeData2DRenderingContext
    {
        protected override IRenderer AssignRenderer()
        {
            // The D-scan uses the YZ plane.
            Render3D = _renderer = new VolumeData2DRenderer(ViewSideEnum.YZview);
            return _renderer;
        }
    }

    /// <summary>
    /// The base class for all rendering contexsts with 2D perspective that extends the basic 2D rendering.
    /// </summary>
    public abstract class VolumeData2DRenderingContext : RenderingContextBaseDataOTK3D
    {
        /// <summary>
        /// Null until a subclass's AssignRenderer runs.
        /// </summary>
        protected VolumeData2DRenderer _renderer = null;

        public void ShowMipVolume()
        {
            _renderer.SetMipView();
        }

        public void ShowTextureVolume()
        {
            _renderer.SetTextureView();
        }

        public void ShowIsoVolume()
        {
            _renderer.SetIsoView();
        }

        public void ShowSlicedVolume()
        {
            _renderer.SetSlicedView();
        }

        /// <summary>
        /// Set the color of the iso-surface that is to be rendered.
        /// </summary>
        /// <param name="r">Red color component (0 .. 255)</param>
        /// <param name="g">Green color component(0 .. 255)</param>
        /// <param name="b">Blue color component (0 .. 255)</param>
        public void SetIsoSurfaceColor(byte r, byte g, byte b)
        {
            _renderer.SetIsoSurfaceColor(r, g, b);
        }
        
        public void SetSliceXIndex(int posInd)
        {
            _renderer.SetSliceIndexX(posInd);
        }

        public void SetSliceYIndex(int posInd)
        {
            _renderer.SetSliceIndexY(posInd);
        }
        
        public void SetSliceZIndex(int posInd)
        {
            _renderer.SetSliceIndexZ(posInd);
        }
        
        public void SetGateXIndex(int beginInd, int endInd)
        {
            _renderer.SetGateIndexX(beginInd, endInd);
        }
        
        public void SetGateYIndex(int beginInd, int endInd)
        {
            _renderer.SetGateIndexY(beginInd, endInd);
        }
        
        public void SetGateZIndex(int beginInd, int endInd)
        {
            _renderer.SetGateIndexZ(beginInd, endInd);
        }

        /// <summary>
        /// Forwards the flag as given; this is the only gate toggle exposed by these contexts.
        /// </summary>
        public void UseAllGates(bool b)
        {
            _renderer.UseAllGates(b);
        }
    }
}
