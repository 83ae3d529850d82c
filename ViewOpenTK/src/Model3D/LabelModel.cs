/*
 * Draws a text string as a textured quad in 3D space, facing along two given directions. The
 * constructor stores the anchor point, the normalized width and height directions, and a font
 * whose size is ten times the label height. The first RenderModel call, or the first after Clean,
 * sees a negative texture id and calls AttachTexture. AttachTexture draws the text into a bitmap,
 * takes the label width from the bitmap's aspect ratio, computes the four corners and uploads the
 * bitmap as an OpenGL texture. Clean deletes the texture and resets the id, so the next render
 * builds it again.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MathLib;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public class LabelModel : ModelBase
    {
        /// <summary>
        /// A 1x1 bitmap shared by every label, used only to get a Graphics object for
        /// MeasureString.
        /// </summary>
        private static Bitmap measureBmp = new Bitmap(1, 1);
        /// <summary>
        /// Corners in the order anchor, anchor plus width, then plus height, then back by width;
        /// null until the first render builds the texture.
        /// </summary>
        private Point3[] _Corners;
        private readonly Vector3 _TextDirectionWidth;
        private readonly Vector3 _TextDirectionHeight;
        private readonly Point3 _TextPosition;
        /// <summary>
        /// Pixel size of the text bitmap, which sets the aspect ratio used for LabelWidth.
        /// </summary>
        private SizeF _TextSize;
        private Font _Font;
        private string _Label;
        private float _LabelHeight;
        private float _LabelWidth;
        /// <summary>
        /// A value of -1 means no texture exists; RenderModel checks it to build the texture
        /// lazily.
        /// </summary>
        private int _textureID = -1;
        private readonly object _locker = new object();
        /// <summary>
        /// Negative polygon offsets pull the quad's depth toward the viewer, so text lying on a
        /// coplanar surface passes the depth test.
        /// </summary>
        private float _PolygonOffsetFactor = -0.1f;
        private float _PolygonOffsetUnits = -2.0f;

        public string Label
        {
            get { return _Label; }
            private set { _Label = value; }
        }

        public float LabelHeight
        {
            get { return _LabelHeight; }
            private set { _LabelHeight = value; }
        }

        public float LabelWidth
        {
            get { return _LabelWidth; }
            private set { _LabelWidth = value; }
        }

        /// <summary>
        /// The font size is labelHeight * 10 points, so labelHeight 0.5 gives a 5-point font. Font
        /// size sets the texture's pixel resolution, while the world size comes from labelHeight
        /// and the text's aspect ratio.
        /// </summary>
        public LabelModel(string labelText, float labelHeight, Point3 textPosition, Vector3 textDirectionWidth,
            Vector3 textDirectionHeight)
            : base()
        {
            Color = Color.Black;

            _Font = InitFont("Arial", labelHeight * 10, FontStyle.Regular);
            Label = labelText;
            LabelHeight = labelHeight;

            _TextPosition = textPosition;
            // The directions are normalized so that LabelWidth and LabelHeight are world lengths
            // along them.
            _TextDirectionWidth = textDirectionWidth.Normalized;
            _TextDirectionHeight = textDirectionHeight.Normalized;
        }

        /// <summary>
        /// The steps run in order because each needs the one before: the bitmap size gives the
        /// width, and the width gives the corners. For example, a 200x40 bitmap with LabelHeight
        /// 0.5 gives LabelWidth 200 / 40 * 0.5 = 2.5.
        /// </summary>
        private void AttachTexture()
        {
            using (var bmp = ComputeBmp())
            {
                _TextSize = bmp.Size;
                LabelWidth = _TextSize.Width / _TextSize.Height * LabelHeight;
                _Corners = ComputeCorners();
                GenerateTexture(bmp);
            }
        }

        /// <summary>
        /// The four corners lie in the plane spanned by the two directions; corner 3 equals the
        /// anchor plus the height vector.
        /// </summary>
        private Point3[] ComputeCorners()
        {
            var corners = new Point3[4];
            corners[0] = _TextPosition;
            corners[1] = corners[0] + (_TextDirectionWidth * LabelWidth);
            corners[2] = corners[1] + (_TextDirectionHeight * LabelHeight);
            corners[3] = corners[2] - (_TextDirectionWidth * LabelWidth);
            ComputeBoundingBox(corners);
            return corners;
        }

        /// <summary>
        /// Scans the corners for the per-axis minimum and maximum, starting from the extreme double
        /// values so that the first corner replaces both. It also clears the base flag that
        /// requests a bounding-box recompute.
        /// </summary>
        private BoundingBox ComputeBoundingBox(Point3[] corners)
        {
            var bb = new BoundingBox(new Point3(double.MaxValue), new Point3(double.MinValue));
            Vector3 min = bb.Min;
            Vector3 max = bb.Max;

            for (int i = 0; i < corners.Length; ++i)
            {
                min.X = Math.Min(corners[i].X, min.X);
                min.Y = Math.Min(corners[i].Y, min.Y);
                min.Z = Math.Min(corners[i].Z, min.Z);

                max.X = Math.Max(corners[i].X, max.X);
                max.Y = Math.Max(corners[i].Y, max.Y);
                max.Z = Math.Max(corners[i].Z, max.Z);
            }

            _NeedToRecomputeBoundingBox = false;

            return bb;
        }

        private Bitmap ComputeBmp()
        {
            // A transparent background leaves only the glyph pixels visible once RenderModel
            // blends the quad.
            return ConvertTextToImage(Label, (Font) _Font.Clone(),
                Color.Transparent, Color);
        }

        private Font InitFont(string fontName, float fontSize, FontStyle fontStyle)
        {
            // Font rejects sizes of zero or less, so such sizes are raised to 1; a label height of
            // 0 gives a 1-point font.
            if (fontSize <= 0)
            {
                fontSize = 1;
            }

            return new Font(new FontFamily(fontName), fontSize, fontStyle);
        }

        private void GenerateTexture(Bitmap bmp)
        {
            LabelWidth = _TextSize.Width / _TextSize.Height * LabelHeight;

            GL.GenTextures(1, out _textureID);
            GL.BindTexture(TextureTarget.Texture2D, _textureID);
            // Replace mode makes the texel colour override the vertex colour and lighting.
            GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int) TextureEnvMode.Replace);

            // Format32bppArgb is stored in memory as B, G, R, A bytes on little-endian machines,
            // which is why the upload uses Bgra.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height, 0,
                OpenTK.Graphics.OpenGL.PixelFormat.Bgra,
                PixelType.UnsignedByte, data.Scan0);

            bmp.UnlockBits(data);

            // Linear minification with no mipmaps means the single uploaded level is enough for
            // the texture to be complete. The texture is left bound when this method returns.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int) TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int) TextureMinFilter.Linear);

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int) TextureWrapMode.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int) TextureWrapMode.Repeat);
        }

        private Bitmap ConvertTextToImage(string txt, Font font, Color bgcolor, Color fcolor)
        {
            // The lock serialises use of the measuring Graphics taken from the shared bitmap.
            lock (_locker)
            {
                using (var measureGraphics = Graphics.FromImage(measureBmp))
                {
                    _TextSize = ComputeTextSize(txt, font, measureGraphics);
                    // Measured sizes are truncated to whole pixels, so a width of 123.7 becomes
                    // 123.
                    var bmp = new Bitmap((int) _TextSize.Width, (int) _TextSize.Height);
                    using (Graphics graphics = Graphics.FromImage(bmp))
                    {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                        graphics.FillRectangle(new SolidBrush(bgcolor), 0, 0, bmp.Width, bmp.Height);
                        graphics.DrawString(txt, font, new SolidBrush(fcolor), 0, 0);
                        graphics.Flush();
                        // The font passed in is disposed here, so callers pass a copy and the
                        // texture can be built again after Clean.
                        font.Dispose();
                        graphics.Dispose();
                    }

                    return bmp;
                }
            }
        }

        private SizeF ComputeTextSize(string txt, Font font, Graphics measureGraphics)
        {
            return measureGraphics.MeasureString(txt, font);
        }

        public override void Clean()
        {
            // The texture is unbound before it is deleted, and the id is reset to -1 so
            // RenderModel rebuilds it on the next draw.
            if (_textureID >= 0)
            {
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GL.DeleteTextures(1, ref _textureID);
            }

            _textureID = -1;
        }

        protected override BoundingBox GetBoundingBox()
        {
            return ComputeBoundingBox(_Corners);
        }

        /// <summary>
        /// Nothing is needed here, because the quad is sent in immediate mode with GL.Begin/GL.End.
        /// </summary>
        protected override void CreateBuffers()
        {
        }

        protected override void RenderModel()
        {
            if (_textureID < 0)
            {
                AttachTexture();
            }

            GL.Enable(EnableCap.Texture2D);
            // Culling is turned off so the label stays visible from behind.
            GL.Disable(EnableCap.CullFace);
            GL.Enable(EnableCap.Blend);
            // The bitmap is locked with straight (not premultiplied) alpha, so the colour is
            // scaled by its alpha and the transparent background adds nothing.
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.BindTexture(TextureTarget.Texture2D, _textureID);

            GL.Enable(EnableCap.PolygonOffsetFill);
            GL.PolygonOffset(_PolygonOffsetFactor, _PolygonOffsetUnits);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            GL.Begin(PrimitiveType.Quads);
            // Bitmap row 0 is the top of the text and is uploaded first, which OpenGL treats as t
            // = 0. Giving the anchor t = 1 therefore places the anchor at the bottom-left of the
            // text, and corners 2 and 3 at its top.
            GL.TexCoord2(0, 1);
            GL.Vertex3(_Corners[0].X, _Corners[0].Y, _Corners[0].Z);
            GL.TexCoord2(1, 1);
            GL.Vertex3(_Corners[1].X, _Corners[1].Y, _Corners[1].Z);
            GL.TexCoord2(1, 0);
            GL.Vertex3(_Corners[2].X, _Corners[2].Y, _Corners[2].Z);
            GL.TexCoord2(0, 0);
            GL.Vertex3(_Corners[3].X, _Corners[3].Y, _Corners[3].Z);
            GL.End();

            GL.Disable(EnableCap.PolygonOffsetFill);
            // The offset is turned off and zeroed again so later geometry is not shifted.
            GL.PolygonOffset(0, 0);

            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.Texture2D);
        }
    }
}
