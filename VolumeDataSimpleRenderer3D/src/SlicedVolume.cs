/*
 * Shows a color volume as three axis-aligned planes, one per axis, each textured with the voxels
 * at its chosen index and colored through a spectrum. Setting Gain, Threshold or Spectrum rebuilds
 * all three slices through Refresh, while each slice index property rebuilds only its own plane.
 * Each CreateSlice method reads four bytes per voxel, turns them into a value with NormalizeValue,
 * maps that value to a color and uploads it, then places the quad in the bounding box. Render
 * draws the planes sorted by distance from SceneCamera, with alpha blending.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    public class SlicedVolume
    {
        /// <summary>
        /// Private copy of the box passed in; every slice position and quad corner is taken from
        /// it.
        /// </summary>
        private readonly BoundingBox _boundingBox;
        /// <summary>
        /// Holds each slice once it has been created. RenderSlices re-sorts it before drawing, and
        /// Dispose frees the texture of every entry.
        /// </summary>
        private readonly List<TextureSlice> _slices = new List<TextureSlice>();
        private ColorImage _image;
        /// <summary>
        /// Stays null until Spectrum is set; while it or the image is null, every CreateSlice
        /// method returns without building anything.
        /// </summary>
        private ColorSpectrum _trfunc;

        private float _gain;
        private float _threshold;

        private int _sliceIndX;
        private int _sliceIndY;
        private int _sliceIndZ;
        private TextureSlice _sliceX;
        private TextureSlice _sliceY;
        private TextureSlice _sliceZ;
        public Camera SceneCamera { get; set; }

        /// <summary>
        /// Write-only. Assigning a spectrum rebuilds all three slices, and this is what first
        /// creates them, because the constructor's Refresh runs before any spectrum exists.
        /// </summary>
        public ColorSpectrum Spectrum
        {
            set
            {
                _trfunc = value;
                Refresh();
            }
        }

        public float Gain
        {
            get { return _gain; }
            set
            {
                _gain = value;
                Refresh();
            }
        }

        public float Threshold
        {
            get { return _threshold; }
            set
            {
                _threshold = value;
                Refresh();
            }
        }

        public int SliceIndexX
        {
            get { return _sliceIndX; }
            set
            {
                _sliceIndX = value;
                CreateSliceX();
            }
        }

        public int SliceIndexY
        {
            get { return _sliceIndY; }
            set
            {
                _sliceIndY = value;
                CreateSliceY();
            }
        }

        public int SliceIndexZ
        {
            get { return _sliceIndZ; }
            set
            {
                _sliceIndZ = value;
                CreateSliceZ();
            }
        }

        /// <summary>
        /// Maps the index to a world coordinate spaced evenly from Min to Max: with Min.X 0, Size.X
        /// 10 and DimX 11, index 3 gives 3. An axis with a single voxel sits at the box centre.
        /// </summary>
        public float SlicePositionX
        {
            get
            {
                if (_image.DimX != 1)
                {
                    return _boundingBox.Min.X + (_boundingBox.Size.X/(_image.DimX - 1))*_sliceIndX;
                }
                return _boundingBox.Center.X;
            }
            // Rounds to the nearest index, so 3.4 becomes 3, and the X slice is rebuilt. Positions
            // outside the box give indices that CreateSliceX treats as out of range.
            set { SliceIndexX = (int) Math.Round((value - _boundingBox.Min.X)*(_image.DimX - 1)/_boundingBox.Size.X); }
        }

        public float SlicePositionY
        {
            get
            {
                if (_image.DimY != 1)
                {
                    return _boundingBox.Min.Y + (_boundingBox.Size.Y/(_image.DimY - 1))*_sliceIndY;
                }
                return _boundingBox.Center.Y;
            }
            set { SliceIndexY = (int) Math.Round((value - _boundingBox.Min.Y)*(_image.DimY - 1)/_boundingBox.Size.Y); }
        }

        public float SlicePositionZ
        {
            get
            {
                if (_image.DimZ != 1)
                {
                    return _boundingBox.Min.Z + (_boundingBox.Size.Z/(_image.DimZ - 1))*_sliceIndZ;
                }
                return _boundingBox.Center.Z;
            }
            set { SliceIndexZ = (int) Math.Round((value - _boundingBox.Min.Z)*(_image.DimZ - 1)/_boundingBox.Size.Z); }
        }

        /// <summary>
        /// Keeps the image reference and copies the box; gain starts at 1 and threshold at 0.
        /// </summary>
        public SlicedVolume(ColorImage image, BoundingBox bb)
        {
            SceneCamera = new Camera();
            _boundingBox = new BoundingBox(bb.Min, bb.Max);
            _image = image;

            _gain = 1.0f;
            _threshold = 0.0f;

            _sliceIndX = 0;
            _sliceIndY = 0;
            _sliceIndZ = 0;

            // Builds nothing yet because no spectrum has been set.
            Refresh();
        }

        public void Refresh()
        {
            CreateSliceX();
            CreateSliceY();
            CreateSliceZ();
        }

        public void Render()
        {
            RenderSlices();
        }

        /// <summary>
        /// Frees the GPU texture of each created slice; the slice objects stay in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (TextureSlice slice in _slices)
            {
                slice.Texture.Dispose();
            }
        }

        /// <summary>
        /// Packs the four bytes into one integer with b lowest, then scales it by gain over 65535
        /// and clamps anything above 1. At gain 1, g 1 with the rest 0 gives 256, about 0.0039; g
        /// and b both 255 give exactly 1; any nonzero r gives more than 1 and is clamped.
        /// </summary>
        protected virtual float NormalizeValue(byte r, byte g, byte b, byte a)
        {
            int value = (a << 24) | (r << 16) | (g << 8) | b;
            float val = value*_gain/65535f;
            if (val > 1.0f)
            {
                val = 1.0f;
            }
            return val;
        }

        /// <summary>
        /// Builds the plane perpendicular to X. Its texture is DimY wide and DimZ high; it is
        /// created and added to the list on the first call and updated in place afterwards.
        /// </summary>
        protected void CreateSliceX()
        {
            if (_image == null || _trfunc == null)
            {
                return;
            }

            bool isNew = _sliceX == null;

            if (isNew)
            {
                _sliceX = new TextureSlice(_image.DimY, _image.DimZ);
                _slices.Add(_sliceX);
            }

            // An index outside the image leaves the texture unchanged. Only the quad is moved, and
            // RenderSlices skips drawing it.
            if (0 <= _sliceIndX && _sliceIndX < _image.DimX)
            {
                var data = new byte[4*_image.DimY*_image.DimZ];
                int k = _sliceIndX;
                for (int s = 0; s < _image.DimZ; s++)
                {
                    for (int h = 0; h < _image.DimY; h++)
                    {
                        // Voxels are stored with X varying fastest, then Y, then Z, four bytes
                        // each. With DimX 4 and DimY 3, voxel x 2, y 1, z 1 is j = 12 + 4 + 2 =
                        // 18, which is bytes 72 to 75.
                        int j = s*_image.DimX*_image.DimY + h*_image.DimX + k;
                        float val = NormalizeValue(_image.Pixels[4*j], _image.Pixels[4*j + 1], _image.Pixels[4*j + 2], _image.Pixels[4*j + 3]);
                        // Texture rows follow Z and columns follow Y, matching the DimY by DimZ
                        // size given at creation.
                        int ind = s*_image.DimY + h;
                        // Values below the threshold become fully transparent black, so blending
                        // in RenderSlices leaves them invisible.
                        if (val >= _threshold)
                        {
                            Color4 color = _trfunc.GetColor(val);
                            // Spectrum components in 0 to 1 are scaled to bytes by truncation, so
                            // 0.5 becomes 127.
                            data[4*ind + 0] = (byte) (color.R*255f);
                            data[4*ind + 1] = (byte) (color.G*255f);
                            data[4*ind + 2] = (byte) (color.B*255f);
                            data[4*ind + 3] = (byte) (color.A*255f);
                        }
                        else
                        {
                            data[4*ind + 0] = 0;
                            data[4*ind + 1] = 0;
                            data[4*ind + 2] = 0;
                            data[4*ind + 3] = 0;
                        }
                    }
                }
                // The first upload allocates the texture storage; later ones overwrite it in
                // place.
                if (isNew)
                {
                    _sliceX.Texture.LoadFromData(data);
                }
                else
                {
                    _sliceX.Texture.UpdateFromData(data);
                }
            }

            // The corners go around the plane along Y and then Z, so texture u follows Y and v
            // follows Z, as laid out in data. UpdatePosition then recomputes the centre used for
            // sorting.
            float positionX = SlicePositionX;
            _sliceX.Point1 = new Vector3(positionX, _boundingBox.Min.Y, _boundingBox.Min.Z);
            _sliceX.Point2 = new Vector3(positionX, _boundingBox.Max.Y, _boundingBox.Min.Z);
            _sliceX.Point3 = new Vector3(positionX, _boundingBox.Max.Y, _boundingBox.Max.Z);
            _sliceX.Point4 = new Vector3(positionX, _boundingBox.Min.Y, _boundingBox.Max.Z);
            _sliceX.UpdatePosition();
        }

        /// <summary>
        /// Same steps as CreateSliceX for the plane perpendicular to Y, with a DimX by DimZ
        /// texture.
        /// </summary>
        protected void CreateSliceY()
        {
            if (_image == null || _trfunc == null)
            {
                return;
            }

            bool isNew = _sliceY == null;

            if (isNew)
            {
                _sliceY = new TextureSlice(_image.DimX, _image.DimZ);
                _slices.Add(_sliceY);
            }

            if (0 <= _sliceIndY && _sliceIndY < _image.DimY)
            {
                var data = new byte[4*_image.DimX*_image.DimZ];
                int k = _sliceIndY;
                for (int s = 0; s < _image.DimZ; s++)
                {
                    for (int h = 0; h < _image.DimX; h++)
                    {
                        // Row k is fixed, so j walks along X within each Z layer.
                        int j = s*_image.DimX*_image.DimY + k*_image.DimX + h;
                        float val = NormalizeValue(_image.Pixels[4*j], _image.Pixels[4*j + 1], _image.Pixels[4*j + 2], _image.Pixels[4*j + 3]);
                        int ind = s*_image.DimX + h;
                        if (val >= _threshold)
                        {
                            Color4 color = _trfunc.GetColor(val);
                            data[4*ind + 0] = (byte) (color.R*255f);
                            data[4*ind + 1] = (byte) (color.G*255f);
                            data[4*ind + 2] = (byte) (color.B*255f);
                            data[4*ind + 3] = (byte) (color.A*255f);
                        }
                        else
                        {
                            data[4*ind + 0] = 0;
                            data[4*ind + 1] = 0;
                            data[4*ind + 2] = 0;
                            data[4*ind + 3] = 0;
                        }
                    }
                }
                if (isNew)
                {
                    _sliceY.Texture.LoadFromData(data);
                }
                else
                {
                    _sliceY.Texture.UpdateFromData(data);
                }
            }

            float positionY = SlicePositionY;
            _sliceY.Point1 = new Vector3(_boundingBox.Min.X, positionY, _boundingBox.Min.Z);
            _sliceY.Point2 = new Vector3(_boundingBox.Max.X, positionY, _boundingBox.Min.Z);
            _sliceY.Point3 = new Vector3(_boundingBox.Max.X, positionY, _boundingBox.Max.Z);
            _sliceY.Point4 = new Vector3(_boundingBox.Min.X, positionY, _boundingBox.Max.Z);
            _sliceY.UpdatePosition();
        }

        /// <summary>
        /// Same steps for the plane perpendicular to Z, with a DimX by DimY texture. The voxels of
        /// layer k are contiguous, starting at k times DimX times DimY.
        /// </summary>
        protected void CreateSliceZ()
        {
            if (_image == null || _trfunc == null)
            {
                return;
            }

            bool isNew = _sliceZ == null;

            if (isNew)
            {
                _sliceZ = new TextureSlice(_image.DimX, _image.DimY);
                _slices.Add(_sliceZ);
            }

            if (0 <= _sliceIndZ && _sliceIndZ < _image.DimZ)
            {
                var data = new byte[4*_image.DimX*_image.DimY];
                int k = _sliceIndZ;
                for (int s = 0; s < _image.DimY; s++)
                {
                    for (int h = 0; h < _image.DimX; h++)
                    {
                        int j = k*_image.DimX*_image.DimY + s*_image.DimX + h;
                        float val = NormalizeValue(_image.Pixels[4*j], _image.Pixels[4*j + 1], _image.Pixels[4*j + 2], _image.Pixels[4*j + 3]);
                        int ind = s*_image.DimX + h;
                        if (val >= _threshold)
                        {
                            Color4 color = _trfunc.GetColor(val);
                            data[4*ind + 0] = (byte) (color.R*255f);
                            data[4*ind + 1] = (byte) (color.G*255f);
                            data[4*ind + 2] = (byte) (color.B*255f);
                            data[4*ind + 3] = (byte) (color.A*255f);
                        }
                        else
                        {
                            data[4*ind + 0] = 0;
                            data[4*ind + 1] = 0;
                            data[4*ind + 2] = 0;
                            data[4*ind + 3] = 0;
                        }
                    }
                }
                if (isNew)
                {
                    _sliceZ.Texture.LoadFromData(data);
                }
                else
                {
                    _sliceZ.Texture.UpdateFromData(data);
                }
            }

            float positionZ = SlicePositionZ;
            _sliceZ.Point1 = new Vector3(_boundingBox.Min.X, _boundingBox.Min.Y, positionZ);
            _sliceZ.Point2 = new Vector3(_boundingBox.Max.X, _boundingBox.Min.Y, positionZ);
            _sliceZ.Point3 = new Vector3(_boundingBox.Max.X, _boundingBox.Max.Y, positionZ);
            _sliceZ.Point4 = new Vector3(_boundingBox.Min.X, _boundingBox.Max.Y, positionZ);
            _sliceZ.UpdatePosition();
        }

        /// <summary>
        /// Turns off lighting and culling and turns on texturing and alpha blending for the quads.
        /// Afterwards it turns culling and lighting back on and texturing and blending off,
        /// whatever their state was before.
        /// </summary>
        protected void RenderSlices()
        {
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);
            GL.Enable(EnableCap.Texture2D);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            // Sorts slices so the farthest centre from the camera comes first. The draws below
            // follow this order.
            _slices.Sort((x, y) =>
            {
                Vector3 v1 = (x.Position - SceneCamera.Position);
                Vector3 v2 = (y.Position - SceneCamera.Position);
                // Back-to-front order lets SrcAlpha blending lay each nearer translucent plane
                // over the ones already drawn behind it. Slices at equal distance have no fixed
                // order between them.
                if (v2.Length < v1.Length)
                {
                    return -1;
                }
                else if (v2.Length > v1.Length)
                {
                    return 1;
                }
                return 0;
            });

            foreach (TextureSlice slice in _slices)
            {
                // A slice whose index lies outside the image holds stale or unfilled texture data,
                // so it is skipped rather than drawn.
                if (slice == _sliceX && !(0 <= _sliceIndX && _sliceIndX < _image.DimX))
                {
                    continue;
                }
                if (slice == _sliceY && !(0 <= _sliceIndY && _sliceIndY < _image.DimY))
                {
                    continue;
                }
                if (slice == _sliceZ && !(0 <= _sliceIndZ && _sliceIndZ < _image.DimZ))
                {
                    continue;
                }
                slice.RenderTexture();
            }

            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.Texture2D);
            GL.Enable(EnableCap.CullFace);
            GL.Enable(EnableCap.Lighting);
        }

        #region TextureSlice Helper Class

        /// <summary>
        /// One textured quad. Point1 to Point4 are its corners in drawing order, and Position is
        /// their average, which serves as the sort key.
        /// </summary>
        public class TextureSlice
        {
            public Texture2D Texture;

            public TextureSlice(int width, int height)
            {
                Texture = new Texture2D(width, height);
                Position = Vector3.Zero;
                Point1 = Vector3.Zero;
                Point2 = Vector3.Zero;
                Point3 = Vector3.Zero;
                Point4 = Vector3.Zero;
            }

            public Vector3 Position { get; set; }
            public Vector3 Point1 { get; set; }
            public Vector3 Point2 { get; set; }
            public Vector3 Point3 { get; set; }
            public Vector3 Point4 { get; set; }

            /// <summary>
            /// Averages the four corners. Call it after moving them, or sorting uses the old
            /// centre.
            /// </summary>
            public void UpdatePosition()
            {
                Position = new Vector3((Point1.X + Point2.X + Point3.X + Point4.X)/4.0f, (Point1.Y + Point2.Y + Point3.Y + Point4.Y)/4.0f,
                    (Point1.Z + Point2.Z + Point3.Z + Point4.Z)/4.0f);
            }

            /// <summary>
            /// Maps the corners to texture coordinates (0,0), (1,0), (1,1) and (0,1). The vertex
            /// color, white by default, multiplies the texture under OpenGL's default modulate
            /// environment. Lighting is switched on at the end whatever its earlier state was.
            /// </summary>
            public void RenderTexture(Color4? color = null)
            {
                GL.Disable(EnableCap.Lighting);
                Texture.Bind();
                GL.Color4(color ?? Color4.White);
                GL.Begin(PrimitiveType.Quads);
                GL.TexCoord2(0, 0);
                GL.Vertex3(Point1.X, Point1.Y, Point1.Z);
                GL.TexCoord2(1, 0);
                GL.Vertex3(Point2.X, Point2.Y, Point2.Z);
                GL.TexCoord2(1, 1);
                GL.Vertex3(Point3.X, Point3.Y, Point3.Z);
                GL.TexCoord2(0, 1);
                GL.Vertex3(Point4.X, Point4.Y, Point4.Z);
                GL.End();
                Texture.UnBind();
                GL.Enable(EnableCap.Lighting);
            }
        }

        #endregion
    }
}
