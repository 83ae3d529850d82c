/*
 * Renders a volume into an offscreen pixel buffer through a camera fixed to one axis, chosen at
 * construction. Nearly every public method forwards to the owned RenderedVolume. SetVolumeSize
 * must come first so the camera's viewport and scene box fit the volume, and SetBitmapSize must
 * set a nonzero size. RenderColors then draws the volume and returns the pixels.
 */
using System;
using ColorTables;

namespace VolumeDataSimpleRenderer3D
{
    public class VolumeDataOrthoRendering
    {
        protected OffscreenRenderer _OffscreenRenderer;
        protected RenderedVolume _volume;
        protected Camera _worldCamera;
        protected ViewSideEnum _viewSide;
        protected BoundingBox _worldBoundingBox;

        /// <summary>
        /// Picks CameraX, CameraY or CameraZ to match the view side. The offscreen renderer and the
        /// volume are created here, and Dispose releases the volume.
        /// </summary>
        public VolumeDataOrthoRendering(ViewSideEnum viewSide = ViewSideEnum.X)
        {
            _viewSide = viewSide;
            _OffscreenRenderer = new OffscreenRenderer();
            switch (_viewSide)
            {
                case ViewSideEnum.X:
                    _worldCamera = new CameraX();
                    break;
                case ViewSideEnum.Y:
                    _worldCamera = new CameraY();
                    break;
                case ViewSideEnum.Z:
                    _worldCamera = new CameraZ();
                    break;
            }

            _volume = new RenderedVolume();
        }

        public void Dispose()
        {
            _volume.Dispose();
        }

        /// <summary>
        /// The volume derives the world bounding box from voxel counts and physical sizes, using
        /// the camera. The camera then sets up its 3D viewport and takes that box as its scene, and
        /// the light is applied only after the camera is set.
        /// </summary>
        public void SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ)
        {
            BoundingBox bb = _volume.SetVolumeSize(_worldCamera, dimX, dimY, dimZ, sizeX, sizeY, sizeZ);

            _worldCamera.Init3DViewport();
            _worldCamera.SceneBox = bb;
            
            Light.Apply();
        }

        public void SetVolumeData(UInt16[] data)
        {
            _volume.SetVolumeData(data);
        }

        public void SetMipView()
        {
            _volume.SetMipView();
        }

        public void SetTextureView()
        {
            _volume.SetTextureView();
        }

        public void SetIsoView()
        {
            _volume.SetIsoView();
        }

        public void SetSlicedView()
        {
            _volume.SetSlicedView();
        }

        public void SetColorTable(ColorTable table)
        {
            _volume.SetColorTable(table);
        }

        public void SetIsoSurfaceColor(byte R, byte G, byte B)
        {
            _volume.SetIsoSurfaceColor(R, G, B);
        }

        public void SetGain(float gain)
        {
            _volume.SetGain(gain);
        }

        public void SetThreshold(float threshold)
        {
            _volume.SetThreshold(threshold);
        }

        public void SetOpacity(float opacity)
        {
            _volume.SetOpacity(opacity);
        }

        public void SetIsoLevel(float isolevel)
        {
            _volume.SetIsoLevel(isolevel);
        }

        public void SetSliceIndexX(int posInd)
        {
            _volume.SetSliceIndexX(posInd);
        }

        public void SetSliceIndexY(int posInd)
        {
            _volume.SetSliceIndexY(posInd);
        }

        public void SetSliceIndexZ(int posInd)
        {
            _volume.SetSliceIndexZ(posInd);
        }

        public void SetGateIndexX(int beginInd, int endInd)
        {
            _volume.SetGateIndexX(beginInd, endInd);
        }

        public void SetGateIndexY(int beginInd, int endInd)
        {
            _volume.SetGateIndexY(beginInd, endInd);
        }

        public void SetGateIndexZ(int beginInd, int endInd)
        {
            _volume.SetGateIndexZ(beginInd, endInd);
        }

        public void SetGateX(float begin, float end)
        {
            _volume.SetGateX(begin, end);
        }

        public void SetGateY(float begin, float end)
        {
            _volume.SetGateY(begin, end);
        }

        public void SetGateZ(float begin, float end)
        {
            _volume.SetGateZ(begin, end);
        }

        /// <summary>
        /// True turns on gating along all three axes. False keeps only the gates of the axis that
        /// matches this view's side.
        /// </summary>
        public void UseAllGates(bool b)
        {
            if (b)
            {
                _volume.UseAllGates();
            }
            else
            {
                switch (_viewSide)
                {
                    case ViewSideEnum.X:
                        _volume.UseXGates();
                        break;
                    case ViewSideEnum.Y:
                        _volume.UseYGates();
                        break;
                    case ViewSideEnum.Z:
                        _volume.UseZGates();
                        break;
                }
            }
        }

        /// <summary>
        /// Only records the size on the camera; the offscreen buffer is resized on the next
        /// RenderColors.
        /// </summary>
        public void SetBitmapSize(int width, int height)
        {
            _worldCamera.ViewportWidth = width;
            _worldCamera.ViewportHeight = height;
        }

        /// <summary>
        /// A zero width or height returns null with both sizes set to 0. Otherwise the buffer is
        /// sized to the viewport, the viewport and matrices are applied, and RendererBody draws
        /// into it.
        /// </summary>
        public byte[] RenderColors(out int width, out int height)
        {
            if (_worldCamera.ViewportWidth == 0 || _worldCamera.ViewportHeight == 0)
            {
                width = 0;
                height = 0;
                return null;
            }

            _OffscreenRenderer.SetBitmapSize(_worldCamera.ViewportWidth, _worldCamera.ViewportHeight);
            _worldCamera.ActivateViewport();
            _worldCamera.ApplyMatrices();

            return _OffscreenRenderer.RenderToColors(() => { RendererBody(); }, out width, out height, true);
        }

        /// <summary>
        /// Runs inside the offscreen render pass, after the camera matrices are applied.
        /// </summary>
        protected void RendererBody()
        {
            _volume.Render();
        }
    }
}
