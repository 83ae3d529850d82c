/*
 * Draws a volume dataset with two optional overlays on top: a bounding-box outline and a set of
 * gate planes. A RenderedVolume does the volume drawing, and most public methods only forward
 * settings to it. Gate changes also refresh the matching axis of the gate overlay. SetVolumeSize
 * must run before the overlays exist, because both are built from the bounding box it returns, and
 * the world camera is fitted to that box. Each frame, RendererBody draws the volume first and the
 * overlays after it.
 */
using OpenTK;
using OpenTK.Graphics;

using ColorTables;

namespace VolumeDataSimpleRenderer3D
{
    public class VolumeDataRenderer : MouseBehaviourRenderer
    {
        protected Color4 _boundingBoxColor = Color4.Red;

        /// <summary>
        /// Created in the constructor, so Dispose and the forwarding methods use it without a null
        /// check.
        /// </summary>
        protected RenderedVolume _volume;
        /// <summary>
        /// Both overlay shapes stay null until SetVolumeSize runs, which is why later code reaches
        /// them through the null-conditional operator.
        /// </summary>
        protected BoundingBoxShape _bbShape;
        protected GatesShape _gateShapes;

        public bool ShowBoundingBox { get; set; }
        public bool ShowGatePlanes { get; set; }

        public VolumeDataRenderer()
        {
            _volume = new RenderedVolume();
            _boundingBoxColor = Color4.Red;
            ShowBoundingBox = true;
            ShowGatePlanes = false;
        }

        public override void Dispose()
        {
            _volume.Dispose();
            _bbShape?.Dispose();
            _gateShapes?.Dispose();
        }

        public virtual void SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ)
        {
            // The old overlays are disposed here because both are rebuilt from the new bounding
            // box below.
            _bbShape?.Dispose();
            _gateShapes?.Dispose();

            var bbox = _volume.SetVolumeSize(_worldCamera, dimX, dimY, dimZ, sizeX, sizeY, sizeZ);
            _bbShape = new BoundingBoxShape(bbox);
            _bbShape.BoundingBoxColor = _boundingBoxColor;
            // The gate overlay is built from the volume's gate values, and each SetGate method
            // refreshes one axis of it after changing the volume.
            _gateShapes = new GatesShape(bbox, _volume.GateValues);
            _gateShapes.SceneCamera = _worldCamera;

            _worldCamera.Init3DViewport();
            _worldCamera.SceneBox = bbox;
            Light.Apply();
        }

        #region Volume interface
        public void SetVolumeData(ushort[] data)
        { _volume.SetVolumeData(data); }

        public void SetMipView() { _volume.SetMipView(); }
        public void SetTextureView() { _volume.SetTextureView(); }
        public void SetIsoView() { _volume.SetIsoView(); }
        public void SetSlicedView() { _volume.SetSlicedView(); }

        public void SetColorTable(ColorTable table)
        { _volume.SetColorTable(table); }
        public void SetIsoSurfaceColor(byte R, byte G, byte B)
        { _volume.SetIsoSurfaceColor(R, G, B); }

        /// <summary>
        /// Alpha is fixed at 255. A colour set before any SetVolumeSize is only stored, and
        /// SetVolumeSize later applies it to the new shape.
        /// </summary>
        public void SetBoundingBoxColor(byte R, byte G, byte B)
        {
            var color = new Color4(R, G, B, (byte)255);
            if (_boundingBoxColor == color) return;
            _boundingBoxColor = color;
            if (_bbShape != null)
            {
                _bbShape.BoundingBoxColor = _boundingBoxColor;
            }
        }

        public void SetGain(float gain) { _volume.SetGain(gain); }
        public void SetThreshold(float threshold) { _volume.SetThreshold(threshold); }
        public void SetOpacity(float opacity) { _volume.SetOpacity(opacity); }
        public void SetIsoLevel(float isolevel) { _volume.SetIsoLevel(isolevel); }
        public void SetSliceIndexX(int posInd) { _volume.SetSliceIndexX(posInd); }
        public void SetSliceIndexY(int posInd) { _volume.SetSliceIndexY(posInd); }
        public void SetSliceIndexZ(int posInd) { _volume.SetSliceIndexZ(posInd); }

        /// <summary>
        /// Before SetVolumeSize there is no gate overlay, so only the volume is updated. The same
        /// holds for the other five gate setters.
        /// </summary>
        public void SetGateIndexX(int beginInd, int endInd)
        {
            _volume.SetGateIndexX(beginInd, endInd);
            _gateShapes?.RefreshX();
        }

        public void SetGateIndexY(int beginInd, int endInd)
        {
            _volume.SetGateIndexY(beginInd, endInd);
            _gateShapes?.RefreshY();
        }

        public void SetGateIndexZ(int beginInd, int endInd)
        {
            _volume.SetGateIndexZ(beginInd, endInd);
            _gateShapes?.RefreshZ();
        }

        public void SetGateX(float begin, float end)
        {
            _volume.SetGateX(begin, end);
            _gateShapes?.RefreshX();
        }

        public void SetGateY(float begin, float end)
        {
            _volume.SetGateY(begin, end);
            _gateShapes?.RefreshY();
        }

        public void SetGateZ(float begin, float end)
        {
            _volume.SetGateZ(begin, end);
            _gateShapes?.RefreshZ();
        }
        #endregion

        protected override void RendererBody()
        {
            _volume.Render();

            if (ShowBoundingBox)
            {
                _bbShape?.Render();
            }

            // Gate planes stay hidden in the sliced view even when ShowGatePlanes is true.
            if (ShowGatePlanes && !_volume.IsSliced)
            {
                _gateShapes?.Render();
            }
        }
    }
}
