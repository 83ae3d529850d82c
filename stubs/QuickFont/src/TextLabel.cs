// Stand-in for QuickFontOTK's TextLabel (not served): draws a text into the current GL context.
// The text is drawn by System.Drawing into a bitmap, uploaded as a texture and drawn as a quad in
// the 2D pixel space that Begin2D sets up (origin top-left, y down).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK.Graphics.OpenGL;
using QuickFont;

namespace QuickFontOTK
{
    public class TextLabel : IDisposable
    {
        private readonly float _size;
        private int _texture = -1;
        private string _text;
        private Color _color;
        private Size _textSize;

        public QFontRenderOptions Options { get; } = new QFontRenderOptions();

        public TextLabel(float size)
        {
            _size = size > 0 ? size : 1;
        }

        public static void Begin2D(Rectangle viewport)
        {
            GL.PushAttrib(AttribMask.EnableBit | AttribMask.ColorBufferBit);
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Ortho(viewport.Left, viewport.Right, viewport.Bottom, viewport.Top, -1, 1);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        }

        public static void End2D()
        {
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();
            GL.PopAttrib();
        }

        /// <summary>
        /// Draws the text with its top-left corner at position (pixels, inside Begin2D/End2D).
        /// </summary>
        public void Print(string text, OpenTK.Vector2 position)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (_texture == -1 || text != _text || Options.Color != _color)
            {
                CreateTexture(text);
            }

            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, _texture);
            GL.Color4(1f, 1f, 1f, 1f);
            GL.Begin(PrimitiveType.Quads);
            GL.TexCoord2(0, 0); GL.Vertex2(position.X, position.Y);
            GL.TexCoord2(1, 0); GL.Vertex2(position.X + _textSize.Width, position.Y);
            GL.TexCoord2(1, 1); GL.Vertex2(position.X + _textSize.Width, position.Y + _textSize.Height);
            GL.TexCoord2(0, 1); GL.Vertex2(position.X, position.Y + _textSize.Height);
            GL.End();
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.Disable(EnableCap.Texture2D);
        }

        private void CreateTexture(string text)
        {
            DeleteTexture();
            _text = text;
            _color = Options.Color;

            using (var font = new Font(FontFamily.GenericSansSerif, _size, GraphicsUnit.Pixel))
            {
                using (var measure = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(measure))
                {
                    var measured = g.MeasureString(text, font);
                    _textSize = new Size(Math.Max(1, (int)Math.Ceiling(measured.Width)), Math.Max(1, (int)Math.Ceiling(measured.Height)));
                }
                using (var bmp = new Bitmap(_textSize.Width, _textSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (var g = Graphics.FromImage(bmp))
                    using (var brush = new SolidBrush(_color))
                    {
                        g.Clear(Color.Transparent);
                        g.DrawString(text, font, brush, 0, 0);
                    }
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    _texture = GL.GenTexture();
                    GL.BindTexture(TextureTarget.Texture2D, _texture);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                    GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, bmp.Width, bmp.Height, 0,
                        OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
                    GL.BindTexture(TextureTarget.Texture2D, 0);
                    bmp.UnlockBits(data);
                }
            }
        }

        private void DeleteTexture()
        {
            if (_texture != -1)
            {
                GL.DeleteTexture(_texture);
                _texture = -1;
            }
        }

        public void Dispose()
        {
            DeleteTexture();
        }
    }
}
