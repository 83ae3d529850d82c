/*
 * Renders a textured pipe wall from grids of outer and inner surface points, arranged as columns
 * along the pipe with a ring of points in each column. The constructor checks its lists, stores
 * them and precomputes one texture coordinate per grid point plus a closing row. In each
 * coordinate, u is the fraction of centre-line length reached at that column and v runs from 0 to
 * 1 around the ring. On the first visible render the bitmap is uploaded as a GL texture, and each
 * render emits immediate-mode quads for both surfaces between neighbouring columns, plus end caps
 * joining the outer and inner rings at the first and last column. Clean deletes the texture, so
 * the next render uploads it again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using MathLib;
using System.Drawing;
using Point3 = MathLib.Point3;
using System.Collections.Generic;

namespace ViewOpenTK.Model3D
{
    /// <summary>
    /// Model with a texture that is wrapped around the outer and inner surfaces of a pipe.
    /// </summary>
	public class PipeModel : ModelBase
    {
		private Bitmap _Bitmap = null;
		/// <summary>
		/// Indexed [column][ring point]; every column is taken to have as many points as column 0
		/// (see HeightPositions). The inner grid and the normals are indexed the same way.
		/// </summary>
		private List<List<Point3>> _PositionsOut = null;
		private List<List<Point3>> _PositionsIn = null;
		private List<List<Vector3>> _Normals = null;
		/// <summary>
		/// One centre-line point per column; the cumulative spacing of these points sets the u
		/// coordinate, so the list needs at least one entry per column.
		/// </summary>
		private List<Point3> _Centers = null;

		private int _textureID = -1;
		private float _Width_Int = -1;
		private float _Height_Int = -1;
		/// <summary>
		/// Holds HeightPositions + 1 (u, v) pairs per column; the extra pair gives v = 1 at the
		/// point where the ring wraps back to index 0.
		/// </summary>
		private List<List<Tuple<float, float>>> _TextureCoordinates = null;
        /// <summary>
        /// Total centre-line length, set in SetTextureCoordinates before GetScaledWidth divides by
        /// it.
        /// </summary>
        private double _WholeLength = -1;

        private object _lock = new object();

		public PipeModel(Bitmap bmp, List<List<Point3>> positionsOut, List<List<Point3>> positionsIn, List<List<Vector3>> normals, List<Point3> centers)
		{
			// A null or empty list throws here, before HeightPositions reads _PositionsOut[0]; the
			// bitmap is not checked.
			if (positionsOut == null || positionsOut.Count == 0 ||
                positionsIn == null || positionsIn.Count == 0 ||
                normals == null || normals.Count == 0 ||
                centers == null || centers.Count == 0)
			{
				string msg = string.Format("BitmapModel: positions, normals, or centers are not defined");
				Trace.TraceError(msg);
				throw new Exception(msg);
			}

			_Bitmap = bmp;
            _Normals = normals;

            _PositionsOut = positionsOut;
            _PositionsIn = positionsIn;
            _Centers = centers;



            _NeedToRecomputeBoundingBox = true;
            _Width_Int = WidthPositions - 1;
            // Number of ring points, used as the divisor for v: with 8 points, j = 4 gives v =
            // 0.5.
            _Height_Int = HeightPositions;
			SetTextureCoordinates();   	
		}

        List<List<Vector3>> NormalizeNormals(List<List<Vector3>> normals)
        {
            // Builds new lists holding each normal's Normalized value, with the same shape as the
            // input.
            return normals.Select(lst => lst.Select(v => v.Normalized).ToList()).ToList();
        }

        List<List<Point3>> ShiftPositions(
            List<List<Point3>> positions, 
            List<List<Vector3>> normals,
            double shiftValue, bool flipNormals)
        {
            var widthLst = positions.Count;
            var res = new List<List<Point3>>(widthLst);
            for (int i = 0; i < widthLst; i++)
            {
                var heightLst = positions[i].Count;
                var subLst = new List<Point3>(heightLst);
                for (int j = 0; j < heightLst; j++)
                {
                    // Moves a point along its normal by shiftValue, or against it when flipNormals
                    // is set: point (0,0,0) with normal (0,0,1) and shift 2 flipped gives
                    // (0,0,-2). The move equals shiftValue only if the normal has unit length.
                    Point3 pnt = positions[i][j] + (flipNormals ? -shiftValue : shiftValue) * normals[i][j];
                    subLst.Add(pnt);
                }

                res.Add(subLst);
            }

            return res;
        }

		private int WidthPositions
		{
			get { return _PositionsOut.Count; }
		}

		private int HeightPositions
		{
			// Reads only column 0.
			get { return _PositionsOut[0].Count; }
		}


		#region Initiation of Model

		public override void Clean()
		{
			if (_textureID >= 0)
			{
				GL.BindTexture(TextureTarget.Texture2D, 0);
				GL.DeleteTextures(1, ref _textureID);
			}

			_textureID = -1;
		}

		protected override void CreateBuffers()
		{
		}

		#endregion

		#region Abstract Class Inheritance

		protected override BoundingBox GetBoundingBox()
		{
			// The extremes start at opposite limits so the first point sets both; only the outer
			// surface is scanned.
			var min = new Point3(double.MaxValue);
			var max = new Point3(double.MinValue);

			for (int i = 0; i < WidthPositions; i++)
			{
				for (int j = 0; j < HeightPositions; j++)
				{
					Point3 pnt = _PositionsOut[i][j];
                    min.X = Math.Min(min.X, pnt.X);
					min.Y = Math.Min(min.Y, pnt.Y);
					min.Z = Math.Min(min.Z, pnt.Z);
					max.X = Math.Max(max.X, pnt.X);
					max.Y = Math.Max(max.Y, pnt.Y);
					max.Z = Math.Max(max.Z, pnt.Z);
				}
			}

			// Clears the inherited flag that the constructor raised.
			_NeedToRecomputeBoundingBox = false;
			return new BoundingBox(min, max);
		}

		protected override void RenderModel()
		{
            if (!Visible)
            {
                return;
            }

            // The texture is uploaded lazily on the first visible render, and again after Clean
            // resets the ID.
            if (_textureID < 0)
			{
				AttachTexture();
			}

            GL.Enable(EnableCap.Texture2D);
			// With culling off both faces of each quad show, for example the inside of the inner
			// wall.
			GL.Disable(EnableCap.CullFace);
			GL.Enable(EnableCap.Blend);
			// Straight-alpha blending, as the bitmap is locked: source colour is scaled by its alpha.
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL.BindTexture(TextureTarget.Texture2D, _textureID);
			// Replace mode takes the fragment colour from the texture alone, ignoring the current
			// colour and lighting.
			GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (float)TextureEnvMode.Replace);

			GL.Begin(PrimitiveType.Quads);
			// Stops one column short because each quad spans columns i and i + 1; j covers the
			// whole ring because its last quad wraps to point 0.
			for (int i = 0; i < WidthPositions - 1; i++)
			{
				for (int j = 0; j < HeightPositions; j++)
				{
					DrawQuad(i, j);
				}
            }

            // Called between Begin and End, so the cap vertices join the same quad stream.
            DrawSides();

            GL.End();
			// Reverses the state set above, re-enabling culling and turning blending and texturing
			// off.
			GL.BindTexture(TextureTarget.Texture2D, 0);
			GL.BindBuffer(BufferTarget.TextureBuffer, 0);
			GL.Disable(EnableCap.Blend);
			GL.Enable(EnableCap.CullFace);
			GL.Disable(EnableCap.Texture2D);
		}

		#endregion /Abstract Class Inheritance


		private void AttachTexture()
		{
			GL.GenTextures(1, out _textureID);
			GL.BindTexture(TextureTarget.Texture2D, _textureID);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
			GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (float)TextureEnvMode.Replace);

			// Pixels are locked as 32bpp ARGB, whose bytes sit in memory as B, G, R, A, which
			// matches the Bgra format in the upload.
			var bmpData = _Bitmap.LockBits(new System.Drawing.Rectangle(0, 0, _Bitmap.Width, _Bitmap.Height),
										   System.Drawing.Imaging.ImageLockMode.ReadOnly,
										   System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, bmpData.Width, bmpData.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, bmpData.Scan0);
			_Bitmap.UnlockBits(bmpData);
			GL.BindTexture(TextureTarget.Texture2D, 0);
		}

		private float GetRatioDist(Point3 p1, Point3 p2)
		{
			// Fraction of the whole centre-line length between two points; if all centres coincide
			// the whole length is 0 and the result is NaN.
			return (float)(Point3.Distance(p1, p2) / _WholeLength);
		}

		private List<float> GetScaledWidth()
		{
			// Cumulative fractions starting at 0: centres at x = 0, 1 and 3 give a whole length of
			// 3 and the list {0, 1/3, 1}.
			var lst = new List<float> { 0 };
			for (int i = 1; i < _Centers.Count; i++)
			{
				float prevDist = lst[i - 1];
				lst.Add(prevDist + GetRatioDist(_Centers[i - 1], _Centers[i]));
			}

			return lst;
		}

		private void SetTextureCoordinates()
		{
            // This must run first, because GetScaledWidth divides by _WholeLength.
            _WholeLength = GetWholeLength();
            var scaledWidthLst = GetScaledWidth();

            _TextureCoordinates = new List<List<Tuple<float, float>>>(WidthPositions);

			for (int i = 0; i < WidthPositions; i++)
			{
				var coords = new List<Tuple<float, float>>();

				// The inclusive bound gives HeightPositions + 1 entries per column.
				for (int j = 0; j <= HeightPositions; j++)
				{
					// u is the same for every point in a column; this throws if _Centers has fewer
					// entries than there are columns.
					float ti = scaledWidthLst[i];
					float tj = j / _Height_Int;

					var tup = new Tuple<float, float>(ti, tj);
					coords.Add(tup);
				}

				_TextureCoordinates.Add(coords);
			}
		}

        private double GetWholeLength()
        {
            double res = 0;
            // Sum of the segment lengths between consecutive centres; a single centre gives 0.
            for (int i = 0; i < _Centers.Count - 1; i++)
            {
                res += Point3.Distance(_Centers[i], _Centers[i + 1]);
            }

            return res;
		}

		private void DrawQuad(int i, int j)
		{
            // The outer and inner quads use the same corner order and the same normals.
            DrawTextureVertex(i,     j,     _PositionsOut, _Normals);
            DrawTextureVertex(i + 1, j,     _PositionsOut, _Normals);
            DrawTextureVertex(i + 1, j + 1, _PositionsOut, _Normals);
            DrawTextureVertex(i,     j + 1, _PositionsOut, _Normals);
                             
            DrawTextureVertex(i,     j,     _PositionsIn, _Normals);
            DrawTextureVertex(i + 1, j,     _PositionsIn, _Normals);
            DrawTextureVertex(i + 1, j + 1, _PositionsIn, _Normals);
            DrawTextureVertex(i,     j + 1, _PositionsIn, _Normals);
        }

        private void DrawSides()
        {
            // End cap at column 0: each quad joins two neighbouring ring points on the outer
            // surface to the same points on the inner surface, and i + 1 wraps at the last point.
            for (int i = 0; i < _PositionsOut[0].Count; i++)
            {
                DrawTextureVertex(0, i, _PositionsOut, _Normals);
                DrawTextureVertex(0, i + 1, _PositionsOut, _Normals);
                DrawTextureVertex(0, i + 1, _PositionsIn, _Normals);
                DrawTextureVertex(0, i, _PositionsIn, _Normals);
            }

            // The second cap, at the last column.
            int j = _PositionsOut.Count - 1;
            for (int i = 0; i < _PositionsOut[j].Count; i++)
            {
                DrawTextureVertex(j, i, _PositionsOut, _Normals);
                DrawTextureVertex(j, i + 1, _PositionsOut, _Normals);
                DrawTextureVertex(j, i + 1, _PositionsIn, _Normals);
                DrawTextureVertex(j, i, _PositionsIn, _Normals);
            }
        }

        private void DrawTextureVertex(int i, int j, List<List<Point3>> positions, List<List<Vector3>> normals)
        {
            // Texture coordinates are read before wrapping, so j = HeightPositions uses the extra
            // v = 1 entry: with 8 ring points, j = 8 gives v = 1 while the position comes from
            // point 0.
            var texturePos = _TextureCoordinates[i][j];
            GL.TexCoord2(texturePos.Item1, texturePos.Item2);

            j %= HeightPositions;
            // The column index is wrapped as well, though the callers pass at most the last
            // column.
            i %= WidthPositions;

            GL.Normal3(normals[i][j].X, normals[i][j].Y, normals[i][j].Z);
            GL.Vertex3(positions[i][j].X, positions[i][j].Y, positions[i][j].Z);
        }
	}
}
