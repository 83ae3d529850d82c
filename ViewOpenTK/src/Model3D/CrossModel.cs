/*
 * Draws three line segments through the local origin along the X, Y and Z axes, each running from
 * -LineLength to +LineLength, in immediate mode. Nothing is uploaded to the GPU, so CreateBuffers
 * and Clean are empty and the bounding box stays at the base default.
 */
using System.Drawing;
using MathLib;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D 
{
    public class CrossModel : ModelBase
    {
        #region Fields
        private double _LineLength = 10.0d;
        private float _LineWidth = 1.0f;
        #endregion

        #region Constructors
        /// <summary>
        /// The sizes are fixed here because both setters are private; the defaults give segments 20
        /// units long and 1 pixel wide.
        /// </summary>
        public CrossModel(double lineLength=10.0f, float lineWidth=1.0f)
        {
            this.LineLength = lineLength;
            this.LineWidth = lineWidth;
            this.Color = Color.Red;
        }
        #endregion

        #region Properties
        public double LineLength
        {
            get { return _LineLength; }
            private set { _LineLength = value; }
        }

        public float LineWidth
        {
            get { return _LineWidth; }
            private set {_LineWidth = value; }
        }
        #endregion

        #region Overridden methods
        public override void Clean () {}
        #endregion

        #region Overriden members
        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }

        protected override void CreateBuffers()
        {
        }

        protected override void RenderModel()
        {
            // Draw descartes axes

            GL.LineWidth(LineWidth);
            // Each pair of vertices below forms one separate segment, one pair per axis.
            GL.Begin(PrimitiveType.Lines);

            GL.Vertex3(-LineLength, 0, 0);
            GL.Vertex3(LineLength, 0, 0);

            GL.Vertex3(0, -LineLength, 0);
            GL.Vertex3(0, LineLength, 0);

            GL.Vertex3(0, 0, -LineLength);
            GL.Vertex3(0, 0, LineLength);

            GL.End();
        }
        #endregion
    }
}
