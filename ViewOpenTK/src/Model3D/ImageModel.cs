/*
 * Shows a bitmap as a textured quad at four given scene corners. The constructor takes the plane
 * normal from the first three corners, shifts the corners along it by the offset, and uploads the
 * bitmap as an OpenGL texture, which needs a current GL context. Rendering binds that texture and
 * draws a blended quad, and Clean deletes the texture. Changing Offset moves the corners, while
 * changing Position only rotates the normal sent for shading.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewOpenTK.Model3D
{
    using MathLib;
    using OpenTK.Graphics.OpenGL;
    using System.Drawing;
    using System.Drawing.Imaging;

    public class ImageModel : ModelBase
    {
        #region Fields

        protected static Bitmap measureBmp = new Bitmap(1, 1);

        /// <summary>
        /// The quad corners in drawing order; this is the array passed to the constructor, so
        /// offset changes replace elements of the caller's array.
        /// </summary>
        protected Point3[] _Corners;

        /// <summary>
        /// Normal of the plane through corners 0, 1 and 2, sent with every vertex.
        /// </summary>
        protected Vector3 _Normal;

        /// <summary>
        /// Distance along _Normal by which the corners have been moved so far.
        /// </summary>
        private double _Offset;

        /// <summary>
        /// The texture identifier - set to -1 no texture set
        /// </summary>
		protected int _textureID = -1;

        /// <summary>
        /// Passed to GL.PolygonOffset while drawing: the factor scales with the quad's depth slope,
        /// and the units below add a constant depth shift.
        /// </summary>
        private float _PolygonOffsetFactor = 0.1f;

        private float _PolygonOffsetUnits = 1f;

        #endregion Fields

        #region Constructors

        public ImageModel(Bitmap image, Point3[] scenePoints, double offset = 0)
        {
            measureBmp = image;
            _Corners = scenePoints;
			_Normal = new Triangle ()
            { 
				Vertices = new List<Point3> () {
					_Corners [0],
					_Corners [1],
					_Corners [2]
				} 
			}.Normal;
			// _Offset starts at 0, so a non-zero offset moves the corners at once: with offset 0.5
			// and normal (0,0,1), each corner rises by 0.5 in Z.
			Offset = offset;

            // GenerateTexture disposes the bitmap, so the caller cannot use the image after
            // construction.
            GenerateTexture(measureBmp);
        }

        #endregion Constructors

        #region Properties

        public double Offset
        {
            get
            {
                return _Offset;
            }
            set
            {
                // Equal values skip the update, so the corners are never shifted by a zero vector.
                if (value != _Offset)
                {
                    // Each change moves the corners by the difference to the previous offset, so
                    // setting 1 then 2 leaves them 2 normals from where they started.
					Vector3 offsetVec = (value - _Offset) * _Normal;
                    _Offset = value;
                    for (int i = 0; i < _Corners.Length; i++)
                    {
                        _Corners[i] += offsetVec;
                    }
                }
            }
        }

        public override FramePoint.Frame Position
        {
            get
            {
                return base.Position;
            }

            set
            {
				// Returns early when the frame is unchanged, including when both are null, so the
				// normal is not recomputed.
				if (Object.Equals (value, Position) || value != null && value.Equals (Position))
				{
					return;
				}
				base.Position = value;
				if (Position != null && _Normal != null)
				{
					// Only the normal is rotated, from the plane of the corners, so rotations do not
					// add up; the corners are left as they are.
					_Normal = Position.GetRotationMatrix () * new Triangle () { Vertices = new List<Point3> () { _Corners [0], _Corners [1], _Corners [2] } }.Normal;
				}
            }
        }

        #endregion Properties

        #region Methods (6)

        /// <summary>
        /// Generates the texture from bitmap
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        private void GenerateTexture(Bitmap bmp)
        {

            // Needs a current GL context; the generated name stays in _textureID until Clean
            // deletes it.
            GL.GenTextures(1, out _textureID);

            GL.BindTexture(TextureTarget.Texture2D, _textureID);
            // Replace mode makes the texel color the final color, ignoring vertex color and
            // lighting.
            GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (float)All.Replace);
            // Locking as 32bppArgb lays the bytes out in memory as B, G, R, A, which is why the
            // upload below declares Bgra with unsigned bytes.
            BitmapData data = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb
            );

            // Rows are read from Scan0 onward, so the bitmap's top row lands at texture coordinate
            // t = 0.
            GL.TexImage2D (
				TextureTarget.Texture2D,
				0,
				PixelInternalFormat.Rgba,
				data.Width,
				data.Height,
				0,
				OpenTK.Graphics.OpenGL.PixelFormat.Bgra,
				PixelType.UnsignedByte,
				data.Scan0);

            bmp.UnlockBits(data);

            // Linear minification needs no mipmap levels, and only level 0 is uploaded.
            GL.TexParameter(
                TextureTarget.Texture2D,
                TextureParameterName.TextureMinFilter,
				(int)TextureMagFilter.Linear);
            GL.TexParameter(
                TextureTarget.Texture2D,
                TextureParameterName.TextureMagFilter,
				(int)TextureMagFilter.Linear);
            GL.TexParameter(
                TextureTarget.Texture2D,
                TextureParameterName.TextureWrapS,
				(int)TextureWrapMode.Repeat);
            GL.TexParameter(
                TextureTarget.Texture2D,
                TextureParameterName.TextureWrapT,
                (int)TextureWrapMode.Repeat);

            // This disposes the image that was passed to the constructor.
            bmp.Dispose();
        }

        /// <summary>
        /// Computes the bbox.
        /// </summary>
        /// <param name="corners">The corners.</param>
        /// <returns></returns>
        private BoundingBox ComputeBoundingBox(Point3[] corners)
        {
            // Min starts at Double.MaxValue and max at Double.MinValue, the most negative double,
            // so any real corner compares smaller or larger on each axis; with no corners the
            // values stay inverted.
            BoundingBox bbox = new BoundingBox(
                new Point3(Double.MaxValue),
                new Point3(Double.MinValue)
                );

            Vector3 minCorner = bbox.Min;
            Vector3 maxCorner = bbox.Max;

            for (int i = 0; i < corners.Length; i++)
            {
                minCorner.X = Math.Min(corners[i].X, minCorner.X);
                minCorner.Y = Math.Min(corners[i].Y, minCorner.Y);
                minCorner.Z = Math.Min(corners[i].Z, minCorner.Z);

                maxCorner.X = Math.Max(corners[i].X, maxCorner.X);
                maxCorner.Y = Math.Max(corners[i].Y, maxCorner.Y);
                maxCorner.Z = Math.Max(corners[i].Z, maxCorner.Z);
            }

            // Marks the bounding box as current after each computation.
            _NeedToRecomputeBoundingBox = false;
            return bbox;
        }

        /// <summary>
        /// Cleans this instance - frees allocated texture resources etc.
        /// </summary>
		public override void Clean()
		{
			// Unbinds before deleting, then resets the id to -1 so that a second Clean skips the
			// delete.
			if (_textureID >= 0) {
				GL.BindTexture (TextureTarget.Texture2D, 0);
				GL.DeleteTextures (1, ref _textureID);
			}
			_textureID = -1;
		}

        /// <summary>
        /// Gets the bounding box.
        /// </summary>
        /// <returns></returns>
        protected override BoundingBox GetBoundingBox()
        {
            // Computed from the current corners on each call, so shifts made through Offset are
            // reflected.
            return ComputeBoundingBox(_Corners);
        }

        /// <summary>
        /// Creates the buffers.
        /// </summary>
        protected override void CreateBuffers()
        {

        }

        /// <summary>
        /// Renders the model.
        /// </summary>
        protected override void RenderModel()
        {
            // Culling is turned off so the quad shows from both sides; this method does not switch
            // it back on.
            GL.Enable(EnableCap.Texture2D);
            GL.Disable(EnableCap.CullFace);
			GL.Enable(EnableCap.Blend);
			// The image is locked with straight (not premultiplied) alpha, so the source is scaled
			// by its alpha.
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.BindTexture(TextureTarget.Texture2D, _textureID);

            // The depth offset is enabled only for this quad and is reset after GL.End.
            GL.Enable(EnableCap.PolygonOffsetFill);
            GL.PolygonOffset(_PolygonOffsetFactor, _PolygonOffsetUnits);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            GL.Begin(PrimitiveType.Quads);

                // Texture coordinates (0,1), (1,1), (1,0) and (0,0) go to corners 0 to 3. Because
                // bitmap row 0 sits at t = 0, the image's top edge runs from corner 3 to corner 2
                // and its bottom edge from corner 0 to corner 1.
                GL.TexCoord2(0, 1);
                GL.Normal3(_Normal.X, _Normal.Y, _Normal.Z);
                GL.Vertex3(_Corners[0].X, _Corners[0].Y, _Corners[0].Z);

                GL.TexCoord2(1, 1);
                GL.Normal3(_Normal.X, _Normal.Y, _Normal.Z);
                GL.Vertex3(_Corners[1].X, _Corners[1].Y, _Corners[1].Z);

                GL.TexCoord2(1, 0);
                GL.Normal3(_Normal.X, _Normal.Y, _Normal.Z);
                GL.Vertex3(_Corners[2].X, _Corners[2].Y, _Corners[2].Z);

                GL.TexCoord2(0, 0);
                GL.Normal3(_Normal.X, _Normal.Y, _Normal.Z);
                GL.Vertex3(_Corners[3].X, _Corners[3].Y, _Corners[3].Z);
                    
	        GL.End();
            
            // Offset, blending and texturing are undone here, but the texture stays bound.
            GL.Disable(EnableCap.PolygonOffsetFill);
            GL.PolygonOffset(0.0f, 0.0f);
			GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.Texture2D);
        }

        
		#endregion Methods

    }
}
