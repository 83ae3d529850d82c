using System.Reflection;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// Renders the volume by casting a ray through every pixel the bounding box covers: the
    /// back faces of the box are drawn, and the fragment shader marches from the gated box's
    /// entry to its exit, sampling the volume texture. MIP shows the largest value on the ray,
    /// texture mapping blends the colours of all samples front to back.
    /// </summary>
    public class RaycastVolume
    {
        protected ColorImage _image;
        protected VolumeRaycastMode _mode;
        protected BoundingBox _boundingBox;
        protected ShaderProgram _program;
        protected Texture3D _volumeTexture;
        protected Texture1D _spectrumTexture;
        protected ColorSpectrum _spectrum;

        public Camera SceneCamera { get; set; }
        public float Gain { get; set; }
        public float Threshold { get; set; }
        public float Opacity { get; set; }
        public GatesDescription GatePosition { get; set; }

        public ColorSpectrum Spectrum
        {
            get { return _spectrum; }
            set
            {
                _spectrum = value;
                RefreshSpectrum();
            }
        }

        /// <summary>
        /// Each mode has its own fragment shader, so a new mode builds the program again on the
        /// next Render.
        /// </summary>
        public VolumeRaycastMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value) return;
                _mode = value;
                _program?.Dispose();
                _program = null;
            }
        }

        public RaycastVolume(ColorImage image, VolumeRaycastMode mode, BoundingBox bb)
        {
            _image = image;
            _mode = mode;
            _boundingBox = new BoundingBox(bb.Min, bb.Max);
            SceneCamera = new Camera();
            GatePosition = new GatesDescription(_boundingBox);
            Gain = 1f;
            Opacity = 1f;
        }

        /// <summary>
        /// Uploads the image (again) into the volume texture.
        /// </summary>
        public void Refresh()
        {
            if (_image == null) return;
            if (_volumeTexture == null)
            {
                _volumeTexture = new Texture3D(_image.DimX, _image.DimY, _image.DimZ);
                _volumeTexture.LoadFromData(_image.Pixels);
            }
            else
            {
                _volumeTexture.UpdateFromData(_image.Pixels);
            }
            RefreshSpectrum();
        }

        protected void RefreshSpectrum()
        {
            if (_spectrum == null) return;
            _spectrumTexture?.Dispose();
            _spectrumTexture = new Texture1D(_spectrum.Dim);
            _spectrumTexture.LoadFromData(_spectrum.Pixels);
        }

        public void Dispose()
        {
            _volumeTexture?.Dispose();
            _spectrumTexture?.Dispose();
            _program?.Dispose();
            _volumeTexture = null;
            _spectrumTexture = null;
            _program = null;
        }

        protected virtual void AttachShaders(ShaderProgram program)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            var vert = new Shader(ShaderType.VertexShader);
            vert.LoadFromResources(currentAssembly, "volume_raycast.vs");
            program.AttachShader(vert);

            var frag = new Shader(ShaderType.FragmentShader);
            switch (_mode)
            {
                case VolumeRaycastMode.MIP:
                    frag.LoadFromResources(currentAssembly, "volume_raycast_mip.fs");
                    break;
                case VolumeRaycastMode.TextureMapping:
                    frag.LoadFromResources(currentAssembly, "volume_raycast_texture.fs");
                    break;
            }
            program.AttachShader(frag);
        }

        /// <summary>
        /// Sets the uniforms the shaders share; the program must be enabled.
        /// </summary>
        protected virtual void UpdateUniforms(ShaderProgram program)
        {
            if (program == null)
                return;

            var gateMin = _boundingBox.Min + GatePosition.BoundStart;
            var gateMax = _boundingBox.Min + GatePosition.BoundEnd;

            program.SetUniform("volume_tex", 0);
            program.SetUniform("trfunc_tex", 1);
            program.SetUniform("volume_min", _boundingBox.Min);
            program.SetUniform("volume_size", _boundingBox.Size);
            program.SetUniform("gate_min", gateMin);
            program.SetUniform("gate_max", gateMax);
            program.SetUniform("dims", new Vector3(_image.DimX, _image.DimY, _image.DimZ));
            program.SetUniform("gain", Gain);
            program.SetUniform("opacity", Opacity);
        }

        public void Render()
        {
            if (_volumeTexture == null || _spectrumTexture == null) return;

            if (_program == null)
            {
                _program = new ShaderProgram();
                AttachShaders(_program);
            }
            _program.Enable();
            UpdateUniforms(_program);

            GL.ActiveTexture(TextureUnit.Texture0);
            _volumeTexture.Bind();
            GL.ActiveTexture(TextureUnit.Texture1);
            _spectrumTexture.Bind();
            GL.ActiveTexture(TextureUnit.Texture0);

            GL.Disable(EnableCap.Lighting);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            // Only the back faces are drawn, so every covered pixel casts one ray, also with the
            // camera inside the box.
            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Front);

            DrawBox();

            GL.CullFace(CullFaceMode.Back);
            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.Lighting);

            GL.ActiveTexture(TextureUnit.Texture1);
            _spectrumTexture.UnBind();
            GL.ActiveTexture(TextureUnit.Texture0);
            _volumeTexture.UnBind();
            _program.Disable();
        }

        /// <summary>
        /// The six faces of the bounding box, wound counter-clockwise seen from outside.
        /// </summary>
        private void DrawBox()
        {
            var a = _boundingBox.Min;
            var b = _boundingBox.Max;
            GL.Begin(PrimitiveType.Quads);
            // -X, +X
            GL.Vertex3(a.X, a.Y, a.Z); GL.Vertex3(a.X, a.Y, b.Z); GL.Vertex3(a.X, b.Y, b.Z); GL.Vertex3(a.X, b.Y, a.Z);
            GL.Vertex3(b.X, a.Y, a.Z); GL.Vertex3(b.X, b.Y, a.Z); GL.Vertex3(b.X, b.Y, b.Z); GL.Vertex3(b.X, a.Y, b.Z);
            // -Y, +Y
            GL.Vertex3(a.X, a.Y, a.Z); GL.Vertex3(b.X, a.Y, a.Z); GL.Vertex3(b.X, a.Y, b.Z); GL.Vertex3(a.X, a.Y, b.Z);
            GL.Vertex3(a.X, b.Y, a.Z); GL.Vertex3(a.X, b.Y, b.Z); GL.Vertex3(b.X, b.Y, b.Z); GL.Vertex3(b.X, b.Y, a.Z);
            // -Z, +Z
            GL.Vertex3(a.X, a.Y, a.Z); GL.Vertex3(a.X, b.Y, a.Z); GL.Vertex3(b.X, b.Y, a.Z); GL.Vertex3(b.X, a.Y, a.Z);
            GL.Vertex3(a.X, a.Y, b.Z); GL.Vertex3(b.X, a.Y, b.Z); GL.Vertex3(b.X, b.Y, b.Z); GL.Vertex3(a.X, b.Y, b.Z);
            GL.End();
        }
    }
}
