using ColorTables;
using OpenTKBasedRenderer3D;
using System.Windows;
using VisualizationComponentInterfaces;
using VolumeDataSimpleRenderer3D;

namespace VolumeViewControlLibrary
{
    /// <summary>
    /// This class is a rendering context for the rendering the three-dimensional volume. In addition to the basic 3D rendering it
    /// allows for direct specification of the tunable parameters of the iso-surface rendering, as well as for toggling of the 
    /// bounding box and navigator.
    /// </summary>
    public class VolumeData3DRenderingContext : RenderingContextBaseDataOTK3D
    {
        /// <summary>
        /// Null until AssignRenderer runs; every setter below dereferences it, so calling any of
        /// them before the renderer is assigned throws.
        /// </summary>
        VolumeData3DRenderer _openTKrenderer3D = null;

        protected override IRenderer AssignRenderer()
        {
            // Render3D and the typed field must point at the same renderer instance, so the base
            // class and the setters in this class drive one object.
            Render3D = _openTKrenderer3D = new VolumeData3DRenderer();
            return _openTKrenderer3D;
        }

        /// <summary>
        /// Specify the color for the volume bounding box. The bounding box can be specified with ShowVolumeBoundingBox().
        /// </summary>
        /// <param name="r">Red color component (0 .. 255)</param>
        /// <param name="g">Green color component(0 .. 255)</param>
        /// <param name="b">Blue color component (0 .. 255)</param>
        public void SetBoundingBoxColor(byte r, byte g, byte b)
        {
            _openTKrenderer3D.SetBoundingBoxColor(r, g, b);
        }

        /// <summary>
        /// Set the color of the iso-surface that is to be rendered.
        /// </summary>
        /// <param name="r">Red color component (0 .. 255)</param>
        /// <param name="g">Green color component(0 .. 255)</param>
        /// <param name="b">Blue color component (0 .. 255)</param>
        public void SetIsoSurfaceColor(byte r, byte g, byte b)
        {
            _openTKrenderer3D.SetIsoSurfaceColor(r, g, b);
        }

        /// <summary>
        /// Show or don't show the bounding box of the volume.
        /// </summary>
        /// <param name="bShow">True if bounding box is to be rendered, False otherwise</param>
        public void ShowVolumeBoundingBox(bool bShow)
        {
            // Only sets a flag on the renderer; nothing here requests a redraw, so the change
            // appears on the next render.
            _openTKrenderer3D.ShowBoundingBox = bShow;
        }

        /// <summary>
        /// Show or hide the navigator
        /// </summary>
        public void ShowNavigator(bool bShow)
        {
            _openTKrenderer3D.ShowNavigator = bShow;
        }

        /// <summary>
        /// The four Show*Volume methods each switch the renderer to one display mode: MIP, texture,
        /// iso-surface or sliced.
        /// </summary>
        public void ShowMipVolume()
        {
            _openTKrenderer3D.SetMipView();
        }
        
        public void ShowTextureVolume()
        {
            _openTKrenderer3D.SetTextureView();
        }
        
        public void ShowIsoVolume()
        {
            _openTKrenderer3D.SetIsoView();
        }

        public void ShowSlicedVolume()
        {
            _openTKrenderer3D.SetSlicedView();
        }
        
        /// <summary>
        /// Slice indices are passed through as given; any range checking against the volume
        /// dimensions is left to the renderer.
        /// </summary>
        public void SetSliceXIndex(int posInd)
        {
            _openTKrenderer3D.SetSliceIndexX(posInd);
        }

        public void SetSliceYIndex(int posInd)
        {
            _openTKrenderer3D.SetSliceIndexY(posInd);
        }
        
        public void SetSliceZIndex(int posInd)
        {
            _openTKrenderer3D.SetSliceIndexZ(posInd);
        }
        
        /// <summary>
        /// Index gates take begin and end sample indices; the Set*Position variants below take
        /// float positions instead.
        /// </summary>
        public void SetGateXIndex(int beginInd, int endInd)
        {
            _openTKrenderer3D.SetGateIndexX(beginInd, endInd);
        }
        
        public void SetGateYIndex(int beginInd, int endInd)
        {
            _openTKrenderer3D.SetGateIndexY(beginInd, endInd);
        }
        
        public void SetGateZIndex(int beginInd, int endInd)
        {
            _openTKrenderer3D.SetGateIndexZ(beginInd, endInd);
        }
        
        /// <summary>
        /// The begin and end values are forwarded as given, without being swapped or clamped.
        /// </summary>
        public void SetGateXPosition(float begin, float end)
        {
            _openTKrenderer3D.SetGateX(begin, end);
        }
        
        public void SetGateYPosition(float begin, float end)
        {
            _openTKrenderer3D.SetGateY(begin, end);
        }

        public void SetGateZPosition(float begin, float end)
        {
            _openTKrenderer3D.SetGateZ(begin, end);
        }
    }
}
