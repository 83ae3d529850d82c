/*
 * Draws a list of 3D points as single-pixel dots in the model's color, with alpha blending handled
 * by the base class helpers. The constructor packs the points into a float array, CreateBuffers
 * uploads it, and RenderModel skips drawing until a buffer id exists. Clean deletes the buffer and
 * resets the id so the model can be uploaded again.
 */
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;

namespace ViewOpenTK.Model3D
{
	/// <summary>
	/// Points model
	/// </summary>
	public class PointsModel : ModelBase
	{
		#region Members
		private float[] _verticesData;

		//vertex
		private int _vertexVbo = -1;

		#endregion
		public PointsModel(List<Point3> points)
		{
			this.Color = System.Drawing.Color.Green;
			InitVertexArray(points);
		}

		#region Publics
		public override void Clean()
		{
			if (_vertexVbo != -1)
			{
				GL.DeleteBuffers(1, ref _vertexVbo);
				_vertexVbo = -1;
			}
			
			// Cleared even when no buffer was held, so the initiated flag never claims a buffer
			// that has been deleted.
			_isInitiated = false;
		}
		#endregion

		#region Privates
		/// <summary>
		/// Points model render
		/// </summary>
		private void RenderPoints()
		{
			//start render
			CheckAndEnableBleding();
			//Vertex
			GL.EnableClientState(ArrayCap.VertexArray);
			// The buffer bound here supplies the vertex pointer that follows. It is unbound at the
			// end so it does not leak into the next model's draw.
			GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
			GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
			
			//pre render
			GL.Disable(EnableCap.Lighting);
			GL.PointSize(1);
			// Rebuilds the color with its own alpha value. For example, a color with alpha 128 is
			// drawn half transparent when the blending helper has blending turned on.
			GL.Color4(System.Drawing.Color.FromArgb(this.Color.A, this.Color));

			GL.DrawArrays(PrimitiveType.Points, 0, this._verticesData.Length / 3);

			//translate back
			GL.PointSize(1);

			//post render
			GL.Enable(EnableCap.Lighting);
			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
			GL.DisableClientState(ArrayCap.VertexArray);
			CheckAndDisableBlending();
		}

		#endregion

		#region Protected
		/// <summary>
		/// Copies X, Y and Z of each point into consecutive slots, so the array holds three floats
		/// per point.
		/// </summary>
		protected void InitVertexArray(List<Point3> points)
		{
			_verticesData = new float[3 * points.Count];
			for (int i = 0; i < points.Count; i++)
			{
				_verticesData[3 * i + 0] = (float)points[i].X;
				_verticesData[3 * i + 1] = (float)points[i].Y;
				_verticesData[3 * i + 2] = (float)points[i].Z;
			}
		}

		protected override void CreateBuffers()
		{
			//Vertex
			_vertexVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _verticesData, DATA_SIZE_FLOAT, "Vertex");
		}

		protected override void RenderModel()
		{
			if (_vertexVbo == -1)
				return;
			//Render model
			RenderPoints();
		}
		#endregion

		protected override BoundingBox GetBoundingBox()
		{
			return box;
		}
	}
}
