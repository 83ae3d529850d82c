using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// A flat quadrangle (a gate plane): filled with a translucent colour and outlined. Corners go
    /// around the edge in order.
    /// </summary>
    public class RectangleShape
    {
        public Vector3 Point1 { get; set; }
        public Vector3 Point2 { get; set; }
        public Vector3 Point3 { get; set; }
        public Vector3 Point4 { get; set; }

        public Color4 FillColor { get; set; }
        public Color4 BorderColor { get; set; }
        public float BorderWidth { get; set; } = 1f;

        public Vector3 Center
        {
            get { return (Point1 + Point2 + Point3 + Point4) / 4f; }
        }

        public void Render()
        {
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            // The translucent fill does not write depth, so planes behind it still show.
            GL.DepthMask(false);

            GL.Color4(FillColor);
            GL.Begin(PrimitiveType.Quads);
            GL.Vertex3(Point1);
            GL.Vertex3(Point2);
            GL.Vertex3(Point3);
            GL.Vertex3(Point4);
            GL.End();

            GL.DepthMask(true);
            GL.LineWidth(BorderWidth);
            GL.Color4(BorderColor);
            GL.Begin(PrimitiveType.LineLoop);
            GL.Vertex3(Point1);
            GL.Vertex3(Point2);
            GL.Vertex3(Point3);
            GL.Vertex3(Point4);
            GL.End();
            GL.LineWidth(1f);

            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.CullFace);
            GL.Enable(EnableCap.Lighting);
        }
    }
}
