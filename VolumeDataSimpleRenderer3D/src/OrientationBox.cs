using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using QuickFontOTK;

namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// The navigator: a cube of edge boxSize around the origin whose facets are tinted by
    /// their axis (X red, Y green, Z blue) and labelled from the facet dictionary, so the view
    /// direction of the world camera can be read from it.
    /// </summary>
    public class OrientationBox
    {
        private static readonly string[] FacetKeys = { "+X", "-X", "+Y", "-Y", "+Z", "-Z" };
        private static readonly Vector3[] FacetNormals =
        {
            Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ
        };
        private static readonly Color4[] FacetColors =
        {
            new Color4(200, 80, 80, 255), new Color4(140, 50, 50, 255),
            new Color4(80, 200, 80, 255), new Color4(50, 140, 50, 255),
            new Color4(80, 80, 200, 255), new Color4(50, 50, 140, 255)
        };

        private readonly float _size;
        private readonly FacetDictionary _facets;
        private readonly TextLabel[] _labels = new TextLabel[6];

        public OrientationBox(int boxSize, FacetDictionary dictionary)
        {
            _size = boxSize / 2f;
            _facets = dictionary ?? new FacetDictionary();
        }

        public void Dispose()
        {
            foreach (var label in _labels)
            {
                label?.Dispose();
            }
        }

        public void Render()
        {
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.DepthTest);
            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            GL.Begin(PrimitiveType.Quads);
            for (int i = 0; i < 6; i++)
            {
                GL.Color4(FacetColors[i]);
                foreach (var corner in FacetCorners(i))
                {
                    GL.Vertex3(corner);
                }
            }
            GL.End();

            RenderLabels();
            GL.Enable(EnableCap.Lighting);
        }

        /// <summary>
        /// Corners of facet i, counter-clockwise seen from outside.
        /// </summary>
        private Vector3[] FacetCorners(int i)
        {
            var n = FacetNormals[i];
            // Two axes in the facet plane whose cross product is the normal.
            var u = n.X != 0 ? Vector3.UnitY : Vector3.UnitX;
            var v = Vector3.Cross(n, u);
            var c = n * _size;
            u *= _size;
            v *= _size;
            return new[] { c - u - v, c + u - v, c + u + v, c - u + v };
        }

        /// <summary>
        /// Writes the label of each facet that faces the camera at the facet's projected centre.
        /// </summary>
        private void RenderLabels()
        {
            Matrix4 modelView, projection;
            GL.GetFloat(GetPName.ModelviewMatrix, out modelView);
            GL.GetFloat(GetPName.ProjectionMatrix, out projection);
            int[] viewport = new int[4];
            GL.GetInteger(GetPName.Viewport, viewport);

            TextLabel.Begin2D(new Rectangle(0, 0, viewport[2], viewport[3]));
            for (int i = 0; i < 6; i++)
            {
                var normalEye = Vector3.TransformNormal(FacetNormals[i], modelView);
                var centerEye = Vector3.TransformPosition(FacetNormals[i] * _size, modelView);
                // Facing the camera when the normal points back toward the eye.
                if (Vector3.Dot(normalEye, centerEye) >= 0) continue;

                var clip = Vector4.Transform(new Vector4(centerEye, 1f), projection);
                if (clip.W <= 0) continue;
                float x = (clip.X / clip.W + 1f) * viewport[2] / 2f;
                float y = (1f - clip.Y / clip.W) * viewport[3] / 2f;

                string text;
                if (!_facets.TryGetValue(FacetKeys[i], out text)) text = FacetKeys[i];
                if (_labels[i] == null)
                {
                    _labels[i] = new TextLabel(Math.Max(8f, viewport[3] / 8f));
                    _labels[i].Options.Color = Color.White;
                }
                _labels[i].Print(text, new Vector2(x - viewport[3] / 16f, y - viewport[3] / 16f));
            }
            TextLabel.End2D();
        }
    }
}
