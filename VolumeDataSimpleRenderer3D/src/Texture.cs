/*
 * Wraps one OpenGL texture object of one, two or three dimensions with RGBA8 storage. LoadFromData
 * creates the texture name if needed, allocates a single mip level of the stored size, optionally
 * fills it, and sets linear filtering and edge clamping. UpdateFromData then overwrites that whole
 * level. An id of -1 marks a texture with no GL name, which Bind skips and Dispose sets again.
 */
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    public class Texture
    {
        /// <summary>
        /// -1 until LoadFromData generates a name, and -1 again after Dispose.
        /// </summary>
        private int _id;
        protected int Width;
        protected int Height;
        protected int Depth;

        public int ID
        {
            get { return _id; }
        }

        public TextureTarget Dimension { get; set; }

        public Texture(TextureTarget dimension, int width = 0, int height = 0, int depth = 0)
        {
            _id = -1;
            Width = width;
            Height = height;
            Depth = depth;
            Dimension = dimension;
        }

        /// <summary>
        /// A null or empty array allocates storage without filling it. Otherwise data must hold 4
        /// bytes for each texel of the sizes in use, for example 64 bytes for a 4 by 4 2D texture.
        /// </summary>
        public void LoadFromData(byte[] data = null)
        {
            if (data == null)
                data = new byte[0];

            if (_id == -1)
            {
                GL.GenTextures(1, out _id);
            }

            if (_id == -1)
            {
                 return;
            }

            // Unpack alignment is set to 1 for the upload and set back to 4, the OpenGL default,
            // at the end.
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            Bind();
            if (Dimension == TextureTarget.Texture3D)
            {
                GL.TexStorage3D(TextureTarget3d.Texture3D, 1, SizedInternalFormat.Rgba8, Width, Height, Depth);
                if (data.Length != 0) GL.TexSubImage3D(TextureTarget.Texture3D, 0, 0, 0, 0, Width, Height, Depth, PixelFormat.Rgba, PixelType.UnsignedByte, data);
            }
            else if (Dimension == TextureTarget.Texture2D)
            {
                GL.TexStorage2D(TextureTarget2d.Texture2D, 1, SizedInternalFormat.Rgba8, Width, Height);
                if (data.Length != 0) GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, Width, Height, PixelFormat.Rgba, PixelType.UnsignedByte, data);
            }
            else if (Dimension == TextureTarget.Texture1D)
            {
                GL.TexStorage1D(TextureTarget1d.Texture1D, 1, SizedInternalFormat.Rgba8, Width);
                if (data.Length != 0) GL.TexSubImage1D(TextureTarget.Texture1D, 0, 0, Width, PixelFormat.Rgba, PixelType.UnsignedByte, data);
            }

            // Linear filtering for both minification and magnification needs no mipmaps beyond the
            // single level. Each axis in use clamps to its edge, so texels are never sampled
            // across a wrap.
            GL.TexParameter(Dimension, TextureParameterName.TextureMinFilter, (int) TextureMinFilter.Linear);
            GL.TexParameter(Dimension, TextureParameterName.TextureMagFilter, (int) TextureMagFilter.Linear);
            GL.TexParameter(Dimension, TextureParameterName.TextureWrapS, (int) TextureWrapMode.ClampToEdge);
            if (Dimension == TextureTarget.Texture3D)
            {
                GL.TexParameter(Dimension, TextureParameterName.TextureWrapT, (int) TextureWrapMode.ClampToEdge);
                GL.TexParameter(Dimension, TextureParameterName.TextureWrapR, (int) TextureWrapMode.ClampToEdge);
            }
            else if (Dimension == TextureTarget.Texture2D)
            {
                GL.TexParameter(Dimension, TextureParameterName.TextureWrapT, (int) TextureWrapMode.ClampToEdge);
            }
            UnBind();
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
        }

        public void UpdateFromData(byte[] data)
        {
            // An empty array changes nothing; a null one throws when Length is read. The array
            // must have the same size as the one given to LoadFromData.
            if (data.Length == 0) return;

            Bind();
            if (Dimension == TextureTarget.Texture3D)
            {
                GL.TexSubImage3D(TextureTarget.Texture3D, 0, 0, 0, 0, Width, Height, Depth, PixelFormat.Rgba, PixelType.UnsignedByte,
                    data);
            }
            else if (Dimension == TextureTarget.Texture2D)
            {
                GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, Width, Height, PixelFormat.Rgba, PixelType.UnsignedByte,
                    data);
            }
            else if (Dimension == TextureTarget.Texture1D)
            {
                GL.TexSubImage1D(TextureTarget.Texture1D, 0, 0, Width, PixelFormat.Rgba, PixelType.UnsignedByte, data);
            }
            UnBind();
        }

        public void Bind()
        {
            if (_id == -1) return;

            GL.BindTexture(Dimension, _id);
        }

        public void UnBind()
        {
            GL.BindTexture(Dimension, 0);
        }

        /// <summary>
        /// Deletes the GL texture only once; later calls only unbind the target.
        /// </summary>
        public void Dispose()
        {
            if (_id != -1)
            {
                GL.DeleteTextures(1, ref _id);
                _id = -1;
            }
            UnBind();
        }
    }

    public class Texture1D : Texture
    {
        public Texture1D(int width) : base(TextureTarget.Texture1D, width)
        {
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(TextureTarget.Texture2D, width, height)
        {
        }
    }

    public class Texture3D : Texture
    {
        public Texture3D(int width, int height, int depth) : base(TextureTarget.Texture3D, width, height, depth)
        {
        }
    }
}
