using ColorTables;
using GraphicTypes;
using System;
using System.Windows;
using VisualizationComponentInterfaces;
using OpenTKBasedRenderer3D;
using VolumeDataSimpleRenderer3D;

namespace VolumeViewControlLibrary
{
    /// <summary>
    /// The class encapsulates the three-dimensional data rendering including the rendering of additional graphics, such as bounding box, navigator, etc. The 
    /// class implements automatic data embedding into the bounding box.
    /// </summary>
    public class VolumeData3DRenderer : ErsatzVolumeDataRendererWithOrientation, IRenderDataOTK3D
    {
        /// <summary>
        /// Passes null to the base constructor.
        /// </summary>
        public VolumeData3DRenderer()
            : base(null)
        {   }

        /// <summary>
        /// Specify volume data for rendering procedures
        /// </summary>
        /// <param name="data">A three-dimensional intensity data array</param>
        void IRenderDataOTK3D.SetVolumeData(UInt16[] data)
        {
            base.SetVolumeData(data);
        }

        /// <summary>
        /// Assign the color table that is to be used for rendering of the volume
        /// </summary>
        /// <param name="table">The color table</param>
        void IRenderDataOTK3D.SetColorTable(ColorTable table)
        {
            base.SetColorTable(table);
        }

        /// <summary>
        /// Diminish volume data intensity values by a constant (up to clipping)
        /// </summary>
        /// <param name="threshold">The diminishing constant</param>
        void IRenderDataOTK3D.SetThreshold(float threshold)
        {
            // As the summary states, the threshold lowers intensities, clipped at the bottom of
            // the range.
            base.SetThreshold(threshold);
        }

        /// <summary>
        /// Gain volume data intensity values by a constant (up to clipping)
        /// </summary>
        /// <param name="gain">The gain constant</param>
        void IRenderDataOTK3D.SetGain(float gain)
        {
            base.SetGain(gain);
        }

        /// <summary>
        /// Set generic opacity parameter
        /// </summary>
        /// <param name="opacity"></param>
        void IRenderDataOTK3D.SetOpacity(float opacity)
        {
            base.SetOpacity(opacity);
        }

        /// <summary>
        /// Set the iso-level parameter
        /// </summary>
        /// <param name="isoLevel">The iso-level</param>
        void IRenderDataOTK3D.SetIsoLevel(float isoLevel)
        {
            base.SetIsoLevel(isoLevel);
        }

        /// <summary>
        /// Informs the rendering engine, that the mouse has been pressed in the render window and rotating shall happen in the future.
        /// </summary>
        void IRenderer3D.MouseButtonDownRotating(int x, int y)
        {
            base.MouseButtonDownRotating(x, y);
        }
        
        /// <summary>
        /// Informs the rendering engine, that the mouse has been pressed in the render window and panning shall happen in the future.
        /// </summary>
        void IRenderer3D.MouseButtonDownPanning(int x, int y)
        {
            base.MouseButtonDownPanning(x, y);
        }
        
        /// <summary>
        /// Informs the rendering engine, that the mouse has been pressed in the render window and zooming shall happen in the future.
        /// </summary>
        void IRenderer3D.MouseButtonDownZooming(int x, int y)
        {
            base.MouseButtonDownZooming(x, y);
        }
        
        /// <summary>
        /// informs the rendering engine, that the last mouse button has been released
        /// </summary>
        void IRenderer3D.MouseButtonUp()
        {
            base.MouseButtonUp();
        }
        
        /// <summary>
        /// Informs the rendering engine that the mouse wheel was turned / that zooming shall happen
        /// </summary>
        /// <param name="delta"></param>
        void IRenderer3D.MouseWheelTurn(int delta)
        {
            base.MouseWheelTurn(delta);
        }

        void IRenderer.SetBitmapSize(int width, int height)
        {
            base.SetBitmapSize(width, height);
        }
    }
    
    /// <summary>
    /// The class encapsulates the orthographic two-dimensional data rendering including the rendering of additional graphics, such as bounding box, etc. The 
    /// class implements automatic data embedding into the bounding box.
    /// </summary>
    public class VolumeData2DRenderer : ErsatzVolumeDataOrthoRendering, IRenderDataOTK3D
    {
        public VolumeData2DRenderer(ViewSideEnum viewSide)
            : base(viewSide)
        { }

        /// <summary>
        /// Mouse input is ignored in the 2D renderer; zoom and pan are handled by
        /// Volume2DZoomHelper instead.
        /// </summary>
        public void MouseButtonDownPanning(int x, int y)
        {
        }   

        public void MouseButtonDownRotating(int x, int y)
        {
        }
        public void MouseButtonDownZooming(int x, int y)
        {
        }
        public void MouseButtonMove(int x, int y)
        {
        }
        public void MouseButtonUp()
        {
        }
        public void MouseWheelTurn(int delta)
        {
        }

        void IRenderDataOTK3D.SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ)
        {
            base.SetVolumeSize(dimX, dimY, dimZ, sizeX, sizeY, sizeZ);
        }

        void IRenderDataOTK3D.SetVolumeData(UInt16[] data)
        {
            base.SetVolumeData(data);
        }

        void IRenderDataOTK3D.SetColorTable(ColorTable table)
        {
            base.SetColorTable(table);
        }

        void IRenderDataOTK3D.SetThreshold(float threshold)
        {
            base.SetThreshold(threshold);
        }

        void IRenderDataOTK3D.SetGain(float gain)
        {
            base.SetGain(gain);
        }

        void IRenderDataOTK3D.SetOpacity(float opacity)
        {
            base.SetOpacity(opacity);
        }

        void IRenderDataOTK3D.SetIsoLevel(float isoLevel)
        {
            base.SetIsoLevel(isoLevel);
        }

        void IRenderer.SetBitmapSize(int width, int height)
        {
            base.SetBitmapSize(width, height);
        }

        /// <summary>
        /// Returns the rendered pixel bytes and reports their width and height through the out
        /// parameters.
        /// </summary>
        byte[] IRenderer.RenderColors(out int width, out int height)
        {
            return base.RenderColors(out width, out height);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposing through the interface forwards to the base Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
