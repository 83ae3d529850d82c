/*
 * Renders a 3D scene in a Windows Forms OpenGL control and turns mouse input into camera moves and
 * picking. The camera is kept as eye, target and up vectors plus a zoom factor. Zoom, Pane and
 * Rotate change these and set _isSceneChanged; the next paint loads the view matrix from them and
 * rebuilds the projection when that flag is set. GL state is set up once by InitGL, called from
 * OnLoad or Load. Every frame, in OnPaint and Paint, runs StartGL, RefreshCamera, SetupViewport if
 * needed, DrawBackground, the controller's models and then EndGL. Picking renders the pickable
 * model in an id mode and reads back one pixel, while Projection and UnProjection map between
 * world and window coordinates with the current GL matrices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Drawing.Imaging;

using ViewOpenTK.Model3D;
using MathLib;
using Vector3 = MathLib.Vector3;
using Matrix4 = OpenTK.Matrix4;

namespace ViewOpenTK
{
    /// <summary>
    /// Сontrol on which a three-dimensional scene is drawn
    /// </summary>
    public class ViewControl : GLControl
    {
        #region Создание класса контрола

        /// <summary>
        /// Near and far clip distances of the perspective projection built in SetupViewport.
        /// Geometry closer than 1 unit or farther than 50000 units from the eye is clipped.
        /// </summary>
        protected const float Z_NEAR = 1.0f;
        protected const float Z_FAR = 50000.0f;
        /// <summary>
        /// Divisor used in Zoom: each unit of zoom input moves the eye by 1/50 of its current
        /// distance to the target.
        /// </summary>
        protected const float DEFAULT_SCENE_SIZE = 50.0f;

        /// <summary>
        /// Set by OnLoad or Load. Painting and resizing do nothing until then.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Camera changes set this flag. The next paint clears it and calls SetupViewport, which is
        /// how a changed _zoom reaches the projection.
        /// </summary>
        private bool _isSceneChanged = false;

        /// <summary>
        /// Supplies the models to draw and receives picking results. The constructor sets
        /// ParentControl on it, so it must not be null.
        /// </summary>
        protected ISceneController _sceneController = null;
        /// <summary>
        /// Chosen in OnMouseDown from the buttons held and reset to Standard in OnMouseUp.
        /// OnMouseMove acts only when it isn't Standard.
        /// </summary>
        private MouseMode _mouseMode = MouseMode.Standard;
        /// <summary>
        /// Last mouse position in client pixels. OnMouseMove briefly stores the drag delta here
        /// before resetting both values to the new position.
        /// </summary>
        private float _fXPrev = 0f, _fYPrev = 0f;
        private Vector3 _CameraLookAt;
        /// <summary>
        /// Holds the latest image from Paint; each call replaces it with a new bitmap.
        /// </summary>
        private Bitmap _bmp;

        public ISceneController SceneController
        {
            get
            {
                return _sceneController;
            }
            set
            {
                _sceneController = value;
            }
        }

        public MouseMode MouseMode
        {
            get { return this._mouseMode; }
            set { this._mouseMode = value; }
        }

        /// <summary>
        /// Uses the same field as BackgroundGradientColor1, but this setter doesn't call
        /// Invalidate, so the change shows only at the next repaint.
        /// </summary>
        public Color BgGradientColor1
        {
            get { return this._bgGradientColor1; }
            set { this._bgGradientColor1 = value; 
            }
        }

        public Color BgGradientColor2
        {
            get { return this._bgGradientColor2; }
            set { this._bgGradientColor2 = value; }
        }

        public float FXPrev
        {
            get { return this._fXPrev; }
            set { this._fXPrev = value; }
        }

        public float FYPrev
        {
            get { return this._fYPrev; }
            set { this._fYPrev = value; }
        }

        /// <summary>
        /// Light 0 has no ambient term and white diffuse and specular. The material arrays give a
        /// mid-grey surface, and shininess 64 is the specular exponent.
        /// </summary>
        private readonly float[] _ambient = { 0.0f, 0.0f, 0.0f, 1.0f };
        private readonly float[] _diffuse = { 1.0f, 1.0f, 1.0f, 1.0f };
        private readonly float[] _specular = { 1.0f, 1.0f, 1.0f, 1.0f };
        private readonly float[] _matAmbient = { 0.3f, 0.3f, 0.3f, 1.0f };
        private readonly float[] _matDiffuse = { 0.6f, 0.6f, 0.6f, 1.0f };
        private readonly float[] _matSpecular = { 0.6f, 0.6f, 0.6f, 1.0f };
        private readonly float[] _matShininess = { 64.0f };

        private Color _bgGradientColor1 = Color.FromArgb(50, 70, 81);
        private Color _bgGradientColor2 = Color.FromArgb(157, 218, 253);

        /// <summary>
        /// Multiplier on the 40 degree field of view in SetupViewport. Values below 1 narrow it and
        /// values above 1 widen it, up to 179 degrees. ResetCamera sets it back to 1.
        /// </summary>
        private float _zoom = 1;

        /// <summary>
        /// Starting box of ±50 on each axis. ResetControl copies these, so a model smaller than
        /// that still gets a camera framed for a 100-unit cube.
        /// </summary>
        protected Vector3 DefaultBoundingBoxMin = new Vector3(-50, -50, -50);
        protected Vector3 DefaultBoundingBoxMax = new Vector3(50, 50, 50);

        /// <summary>
        /// Requests 32-bit color, a 32-bit depth buffer, no stencil, 8 multisamples and a 64-bit
        /// accumulation buffer. The camera values set here are replaced when OnLoad or Load calls
        /// ResetCamera.
        /// </summary>
        public ViewControl(ISceneController scene)
            : base(new GraphicsMode(new ColorFormat(32), 32, 0, 8, new ColorFormat(64)))
        {
            // Buffer swaps don't wait for vertical sync.
            this.VSync = false;

            CameraLookAt = new Vector3(0, 0, 0);
            CameraEye = new Vector3(26, -140, 1);
            CameraUp = new Vector3(0, 0, 1);
            BoundingBoxMin = new Vector3(DefaultBoundingBoxMin);
            BoundingBoxMax = new Vector3(DefaultBoundingBoxMax);

            this._sceneController = scene;
            // Gives the controller a reference back to this control.
            this._sceneController.ParentControl = this;
        }

        /// <summary>
        /// Gradient color 1 of background
        /// </summary>
        public Color BackgroundGradientColor1
        {
            get
            {
                return _bgGradientColor1;
            }
            set
            {
                // An equal color returns early, so no repaint is queued.
                if (value == _bgGradientColor1)
                {
                    return;
                }
                _bgGradientColor1 = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gradient color 2 of background
        /// </summary>
        public Color BackgroundGradientColor2
        {
            get
            {
                return _bgGradientColor2;
            }
            set
            {
                if (value == _bgGradientColor2)
                {
                    return;
                }
                _bgGradientColor2 = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Direction of view.
        /// </summary>
        public Vector3 CameraEye
        {
            get;
            set;
        }

        /// <summary>
        /// Point at which where the camera is directed.
        /// </summary>
        public Vector3 CameraLookAt
        {
            get
            {
                return _CameraLookAt;
            }
            set
            {
                _CameraLookAt = value;
                // Raises OnCameraLookAt on every assignment, including each pan step and each
                // reset.
                RiseOnCameraLookAt(value);
            }
        }

        public event Action<Vector3> OnCameraLookAt;

        private void RiseOnCameraLookAt(Vector3 lookAt)
        {
            if (OnCameraLookAt != null)
            {
                OnCameraLookAt(lookAt);
            }
        }

        /// <summary>
        /// Camera tilt.
        /// </summary>
        public Vector3 CameraUp
        {
            get;
            set;
        }

        /// <summary>
        /// Minimum coordinated of scene.
        /// </summary>
        public Vector3 BoundingBoxMin
        {
            get;
            set;
        }

        /// <summary>
        /// Maximum coordinated of scene.
        /// </summary>
        public Vector3 BoundingBoxMax
        {
            get;
            set;
        }

        public void Dispose()
        {
            // Puts the box and camera back to their defaults before the GL control base is
            // disposed.
            ResetControl();
            try
            {
                base.Dispose(true);
            }
            finally
            {
                base.Dispose();
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Управление камерой
        /// <summary>
        /// Changing the direction of the camera
        /// </summary>
        /// <param name="view">new direction of view</param>
        /// <param name="up">new camera tilt</param>
        public void SetCamera(Vector3 view, Vector3 up)
        {
            // Only the directions change: the eye keeps its distance from the target and up its
            // length. A zero-length input vector cannot be normalized and would leave NaN
            // components.
            CameraEye = CameraLookAt + view.Normalized * (CameraEye - CameraLookAt).Magnitude;
            CameraUp = up.Normalized * CameraUp.Magnitude;

            _isSceneChanged = true;
            Invalidate();
        }

        public void ResetCamera()
        {
            // The target is the box center and the eye starts at twice the box maximum. SetCamera
            // then keeps that distance but moves the eye onto the (1,1,1) diagonal. For the
            // default ±50 box, the target is (0,0,0) and the eye is (100,100,100) at a distance of
            // about 173.2, which already lies on that diagonal.
            CameraLookAt = BoundingBoxMin + (BoundingBoxMax - BoundingBoxMin) * 0.5;
            CameraEye = BoundingBoxMax * 2;
            CameraUp = new Vector3(0, 0, 1);
            
            SetCamera(new Vector3(1, 1, 1), new Vector3(0, 0, 1));
            _zoom = 1;
            _isSceneChanged = true;

            Invalidate();
        }

        #endregion

        /// <summary>
        /// Allows you to calculate the model coordinates withing this scene.
        /// </summary>
        /// <param name="model">3d triangular model.</param>
        public void ComputeBoundingBox(TriangleSetModel model)
        {
            // Grows the box on each axis to include the model and never shrinks it. For example, a
            // model spanning x from -10 to 80 raises max x from 50 to 80 and keeps min x at -50.
            // ResetCamera then reframes the view on the new box.
            for (var i = 0; i < 3; i++)
            {
                if (model.VertexMin[i] < BoundingBoxMin[i]) { BoundingBoxMin[i] = model.VertexMin[i]; }
                if (model.VertexMax[i] > BoundingBoxMax[i]) { BoundingBoxMax[i] = model.VertexMax[i]; }
            }

            ResetCamera();
        }
        /// <summary>
        /// The box gets copies of the defaults, so growth from ComputeBoundingBox leaves
        /// DefaultBoundingBoxMin/Max as they are and a reset shrinks back to ±50.
        /// </summary>
        public void ResetControl()
        {
            BoundingBoxMin = new Vector3(DefaultBoundingBoxMin);
            BoundingBoxMax = new Vector3(DefaultBoundingBoxMax);

            ResetCamera();
        }

        #region Camera Rotation
        public void Zoom(float relativePos)
        {
            // Both the zoom factor and the eye distance change. A wheel notch (delta 120) arrives
            // as -4.08, so _zoom becomes 0.898 of itself and the field of view drops from 40 to
            // about 35.9 degrees. With the eye 100 units away, length is 2, so the eye moves 8.16
            // units toward the target. Positive input moves the eye away instead. No repaint is
            // requested here; callers call Invalidate.
            _zoom *= 1 + 0.025f * relativePos;

            double length = (CameraEye - CameraLookAt).Magnitude / DEFAULT_SCENE_SIZE;
            var pg = (CameraEye - CameraLookAt).Normalized;

            CameraEye += pg * relativePos * length;

            _isSceneChanged = true;
        }

        /// <summary>
        /// Panning the view of the 3D scene
        /// </summary>
        /// <param name="relativePosX">Move X</param>
        /// <param name="relativePosY">Move Y</param>
        public void Pane(float relativePosX, float relativePosY)
        {
            // px is the camera's right axis (up crossed with the target-to-eye vector) scaled by
            // the horizontal drag, and py is the up axis scaled by the vertical drag.
            Vector3 px = Vector3.Cross(CameraUp, CameraEye - CameraLookAt).Normalized * relativePosX;
            Vector3 py = CameraUp.Normalized * relativePosY;

            // Reads the current GL viewport, so this control's context must be current.
            int[] viewport = new int[4];
            GL.GetInteger(GetPName.Viewport, viewport);

            // k is world units per pixel: the eye distance divided by the smaller viewport side.
            // With the eye 200 units away in an 800×400 viewport, k is 0.5, so a 10-pixel drag
            // moves the view 5 units.
            double k = viewport[2] <= viewport[3] ? ((CameraEye - CameraLookAt) / viewport[2]).Magnitude : ((CameraEye - CameraLookAt) / viewport[3]).Magnitude;

            Vector3 p = (px * k + py * k);

            // Eye and target move by the same offset, so the view direction and distance stay
            // unchanged.
            CameraEye += p;
            CameraLookAt += p;

            _isSceneChanged = true;
        }

        /// <summary>
        /// Angles are in degrees. OnMouseMove passes pixel deltas, so one pixel of drag turns the
        /// camera one degree.
        /// </summary>
        public void Rotate(float newXAngle, float newYAngle, float newZAngle)
        {
            // uh is the unit right axis. fi is the unit target-to-eye direction with its component
            // along up removed.
            Vector3 uh = Vector3.Cross(CameraUp, CameraEye - CameraLookAt).Normalized;
            Vector3 fi = Vector3.Cross(uh, CameraUp).Normalized;

            newXAngle = (float)MathHelper.DegreesToRadians(newXAngle);
            newYAngle = (float)MathHelper.DegreesToRadians(newYAngle);
            newZAngle = (float)MathHelper.DegreesToRadians(newZAngle);

            if (Math.Abs(newZAngle) > 0)
            {
                // Roll turns up toward uh by the Z angle; at 90 degrees up becomes uh.
                Vector3 fiZ = uh * (float)Math.Sin(newZAngle) + CameraUp * (float)Math.Cos(newZAngle);
                CameraUp = fiZ.Normalized;
            }

            if (Math.Abs(newXAngle) > 0)
            {
                // fi is unit length, so r is the eye's distance from the target.
                double r = ((CameraEye - CameraLookAt).Magnitude * fi).Magnitude;
                // Pitch swings the eye in the plane of fi and up at distance r. Up is then rebuilt
                // as fi1 × uh, which keeps it perpendicular to the new view.
                Vector3 fi1 = fi * (float)Math.Cos(newXAngle) + CameraUp * (float)Math.Sin(newXAngle);
                CameraEye = CameraLookAt + r * fi1;

                Vector3 fi_uh = Vector3.Cross(fi1, uh).Normalized;
                CameraUp = fi_uh;
                fi = fi1;
            }

            if (Math.Abs(newYAngle) > 0)
            {
                double r = ((CameraEye - CameraLookAt).Magnitude * fi).Magnitude;
                // Yaw turns fi toward the right axis around the target. fi is the forward axis
                // after the pitch, so a call that has both X and Y angles keeps the pitch.
                Vector3 fi2 = fi * (float)Math.Cos(newYAngle) + uh * (float)Math.Sin(newYAngle);
                CameraEye = CameraLookAt + r * fi2;
            }

            _isSceneChanged = true;
        }
        #endregion

        #region Сluck Processing

        /// <summary>
        /// Get value of ID.
        /// </summary>
        /// <param name="drawingMode">Picking mode.</param>
        /// <param name="model">3d triangular model.</param>
        /// <param name="x">
        /// X coordinate.
        /// </param>
        /// <param name="y">
        /// Y coordinate.
        /// </param>
        /// 
        /// <returns>
        /// Value of ID.
        /// </returns>
        public uint PickIdOf(DrawingMode drawingMode, TriangleSetModel model, int x, int y)
        {
            // Starts with all bits set. The white clear below reads back as four 255 bytes, so a
            // click on empty background also returns uint.MaxValue.
            uint idBuffer = uint.MaxValue;

            GL.ClearColor(Color.White);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // In this mode the model draws its ids as colors; the mode is set back to Normal after
            // the read.
            model.DrawingMode = drawingMode;

            #region Render

            // Camera and projection are loaded here because picking can run outside a paint.
            RefreshCamera();
            SetupViewport();

            model.Render();

            #endregion

            // Reads one pixel as four RGBA bytes into the uint. x and y are GL window coordinates
            // with the origin at the bottom-left, as OnMouseUp supplies them.
            GL.ReadPixels<uint>(x, y, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, ref idBuffer);

            model.DrawingMode = DrawingMode.Normal;

            // The back buffer is cleared again and never swapped, so the id image is never shown.
            GL.ClearColor(BackgroundGradientColor1);
            GL.ClearDepth(1.0f);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            return idBuffer;
        }

        #endregion

        protected void RefreshCamera()
        {
            // Builds the view matrix from eye, target and up, narrowed to float, and loads it as
            // the modelview matrix.
            OpenTK.Matrix4 mat = OpenTK.Matrix4.LookAt((float)CameraEye.X, (float)CameraEye.Y, (float)CameraEye.Z,
                                                        (float)CameraLookAt.X, (float)CameraLookAt.Y, (float)CameraLookAt.Z,
                                                        (float)CameraUp.X, (float)CameraUp.Y, (float)CameraUp.Z);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadMatrix(ref mat);

        }

        /// <summary>
        /// GL keeps these settings, so they only need setting once, from InitGL. Two-sided lighting
        /// also lights back faces, using reversed normals.
        /// </summary>
        protected void InitLight()
        {
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, _matAmbient);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Shininess, _matShininess);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Specular, _matSpecular);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, _matDiffuse);

            GL.Light(LightName.Light0, LightParameter.Ambient, _ambient);
            GL.Light(LightName.Light0, LightParameter.Diffuse, _diffuse);
            GL.Light(LightName.Light0, LightParameter.Specular, _specular);
            GL.LightModel(LightModelParameter.LightModelTwoSide, 1.0f);

            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.Light0);
        }

        protected void DrawBackground()
        {
            // Depth test is off so the quad writes no depth and the models drawn after it cover
            // it. Lighting is off so the vertex colors are used as given. All three states are
            // enabled again at the end, whatever they were before.
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.CullFace);
            GL.Disable(EnableCap.Lighting);
            GL.MatrixMode(MatrixMode.Projection);
            // Both matrices are pushed here and popped below, so the camera and projection survive
            // the background pass.
            GL.PushMatrix();
            GL.LoadIdentity();

            // A pixel-sized orthographic projection, flipped so y grows downward: a vertex at y
            // lands at height H - y. Color 1 is the top edge and color 2 the bottom, blended
            // between by smooth shading.
            GL.Ortho(0, ClientRectangle.Width, 0, ClientRectangle.Height, 0, 1);
            GL.Scale(1f, -1f, 1f);
            GL.Translate(0f, -ClientRectangle.Height, 0f);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Begin(PrimitiveType.Quads);

            GL.Color3(BackgroundGradientColor1);
            GL.Vertex2(0, 0);
            GL.Vertex2(ClientRectangle.Width, 0);
            GL.Color3(BackgroundGradientColor2);
            GL.Vertex2(ClientRectangle.Width, ClientRectangle.Height);
            GL.Vertex2(0, ClientRectangle.Height);
            GL.End();
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();

            GL.Enable(EnableCap.CullFace);
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.DepthTest);
        }

        protected void SetupViewport()
        {
            GL.Viewport(ClientRectangle);

            float ratio = (float)ClientRectangle.Width / (float)ClientRectangle.Height;
            GL.MatrixMode(MatrixMode.Projection); //specify
            GL.LoadIdentity();

            // The field of view is 40 degrees times _zoom, capped at 179, and converted to radians
            // by pi/180. For example, _zoom 0.5 gives 20 degrees, and _zoom 5 would give 200 and
            // is capped.
            Matrix4 projRot = Matrix4.CreatePerspectiveFieldOfView(0.0174532925f * Math.Min(179f, 40f * _zoom), ratio, Z_NEAR, Z_FAR);
            GL.LoadMatrix(ref projRot);
            GL.MatrixMode(MatrixMode.Modelview); //back to normal
        }

        protected void InitGL()
        {
            // GL calls need this control's context current.
            MakeCurrent();

            // явные настройки окружения
            GL.ClearColor(BackgroundGradientColor1);

            // включить буфер глубины
            GL.Enable(EnableCap.DepthTest);
            // Lequal lets a surface drawn again at the same depth pass the depth test.
            GL.DepthFunc(DepthFunction.Lequal);

            // устанавливаем плавное закрашивание
            GL.ShadeModel(ShadingModel.Smooth);

            // устанавливаем качественные оптимизации
            GL.Enable(EnableCap.PointSmooth);
            GL.Hint(HintTarget.PolygonSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.LineSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.PointSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);

            // отсекаем задние грани
            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);
            // With color material off, the material arrays from InitLight set the surface color
            // rather than glColor.
            GL.Disable(EnableCap.ColorMaterial);

            // инициализация системы источника света
            InitLight();

            // установить параметры вьюпорта
            SetupViewport();
        }

        /// <summary>
        /// Pairs with EndGL: the modelview matrix pushed here is popped there before the buffers
        /// swap.
        /// </summary>
        protected void StartGL()
        {
            GL.ShadeModel(ShadingModel.Smooth);

            GL.ClearColor(BackgroundGradientColor1);
            GL.ClearDepth(1.0f);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();

            GL.Enable(EnableCap.DepthTest);
        }

        protected void EndGL()
        {
            GL.PopMatrix();

            SwapBuffers();
        }

        /// <summary>
        /// OnLoad сonventional method for gl control.
        /// 
        /// </summary>
        /// 
        /// <param name="e">
        /// Event information to send to registered event handlers. 
        /// </param>
        protected override void OnLoad(EventArgs e)
        {
            // In the designer no GL setup is done, but the control is still marked as loaded.
            // Painting checks DesignMode as well.
            if (!DesignMode)
            {
                InitGL();

                ResetCamera();
            }

            _isLoaded = true;
            base.OnLoad(e);
        }

        /// <summary>
        /// Initializes the gl control.
        /// </summary>
        public void Load()
        {
            // Does the same setup as OnLoad, without the designer check.
            InitGL();

            ResetCamera();

            _isLoaded = true;
        }

        public Bitmap Paint()
        {
            // Returns null before loading, in design mode, or when rendering throws.
            if (!_isLoaded)
            {
                return null;
            }

            try
            {
                if (!DesignMode)
                {
                    // A bitmap of the control's size. 32bpp ARGB is stored in memory as B, G, R, A
                    // bytes, which matches the Bgra read below.
                    _bmp = new Bitmap(this.Width, this.Height);
                    BitmapData data = _bmp.LockBits(new Rectangle(new Point(), this.Size),
                        ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    StartGL();
                    RefreshCamera();

                    if (_isSceneChanged)
                    {
                        _isSceneChanged = false;
                        SetupViewport();
                    }

                    DrawBackground();

                    // Models are drawn in the order the controller returns them.
                    foreach (IModel model in _sceneController.GetModelsOrderedByColor())
                    {
                        model.Render();
                    }

                    // Reads the back buffer before SwapBuffers, while it holds this frame. GL rows
                    // start at the bottom, so the image is flipped vertically afterwards
                    // (Rotate180FlipX is equivalent to a vertical flip).
                    GL.ReadPixels(0, 0, this.Width, this.Height,
                        OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

                    EndGL();
                    _bmp.UnlockBits(data);
                    _bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

                    return _bmp;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and the frame is dropped.
                MessageBox.Show(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// OnPaint сonventional method for gl control.
        /// 
        /// </summary>
        /// 
        /// <param name="e">
        /// Paint event information.
        /// </param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!_isLoaded)
            {
                return;
            }

            try
            {
                if (!DesignMode)
                {
                    // Runs the same frame sequence as Paint, without reading the pixels back.
                    StartGL();
                    RefreshCamera();

                    if (_isSceneChanged)
                    {
                        _isSceneChanged = false;
                        SetupViewport();
                    }

                    DrawBackground();

                    foreach (IModel model in _sceneController.GetModelsOrderedByColor())
                    {
                        model.Render();
                    }

                    EndGL();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            base.OnPaint(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Resizes before loading are ignored.
            if (!_isLoaded)
                return;

            if (!DesignMode)
                SetupViewport();

            base.OnSizeChanged(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Control.MouseButtons holds the buttons pressed right now. Left and right together,
            // or middle, zoom; left alone rotates; right alone pans.
            if (MouseButtons == (MouseButtons.Left | MouseButtons.Right) ||
                MouseButtons == MouseButtons.Middle)
            {
                _mouseMode = MouseMode.Zooming;
            }
            else if (MouseButtons == MouseButtons.Left)
            {
                _mouseMode = MouseMode.Rotating;
            }
            else if (MouseButtons == MouseButtons.Right)
            {
                _mouseMode = MouseMode.Panning;
            }
            else
            {
                _mouseMode = MouseMode.Standard;
            }

            // Anchor from which OnMouseMove measures its deltas.
            _fXPrev = e.X;
            _fYPrev = e.Y;

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Cursor = Cursors.Default;

            _mouseMode = MouseMode.Standard;

            int x = e.X;
            // Flips y to GL's bottom-left origin for ReadPixels.
            int y = ClientRectangle.Height - e.Y;

            // Picking happens only on a left release with a pickable model set. Triangle and
            // vertex modes pass the id on, while point mode picks triangles and also passes the
            // click position.
            if (e.Button == MouseButtons.Left && _sceneController.CurrentPickableObject != null)
            {
                if (_sceneController.PickingType == DrawingMode.PickingTriangles ||
                    _sceneController.PickingType == DrawingMode.PickingVertices)
                {

                    uint id = PickIdOf(_sceneController.PickingType, _sceneController.CurrentPickableObject, x, y);

                    if (_sceneController.ApplyPicking(id))
                    {
                        Invalidate();
                    }
                }
                else if (_sceneController.PickingType == DrawingMode.PickingPoints)
                {
                    uint id = PickIdOf(DrawingMode.PickingTriangles, _sceneController.CurrentPickableObject, x, y);

                    if (_sceneController.ApplyPicking(id, x, y))
                    {
                        Invalidate();
                    }
                }
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (_sceneController.IsInteraction)
            {
                // A notch of delta 120 gives Zoom(-4.08), so wheel forward moves in and wheel back
                // moves out.
                Zoom(-e.Delta * 0.034f);
                Invalidate(false);
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// OnMouseMove сonventional methods for gl control.
        /// 
        /// </summary>
        /// 
        /// <param name="e">
        /// Parameters of mouse press. 
        /// </param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (MouseMode != MouseMode.Standard && _sceneController.IsInteraction)
            {
                Cursor = Cursors.SizeAll;

                switch (_mouseMode)
                {
                    case MouseMode.Panning:
                        {
                            // Deltas from the previous position. Panning negates x, so dragging
                            // right moves the camera left and the scene follows the cursor.
                            _fXPrev = (e.X - _fXPrev) * 1;
                            _fYPrev = (e.Y - _fYPrev) * 1;

                            Pane(-_fXPrev, _fYPrev);
                        }
                        break;
                    case MouseMode.Zooming:
                        {
                            // Zoom uses only vertical motion, divided by 4. Dragging down 20
                            // pixels gives Zoom(5), which moves the eye out.
                            _fYPrev = (e.Y - _fYPrev) / 4f * 1;

                            Zoom(_fYPrev);
                        }
                        break;
                    case MouseMode.Rotating:
                        {
                            _fXPrev = (e.X - _fXPrev) * 1;
                            _fYPrev = (e.Y - _fYPrev) * 1;

                            // Vertical drag pitches and horizontal drag yaws, one degree per
                            // pixel.
                            Rotate(_fYPrev, -_fXPrev, 0);
                        } break;
                }

                // The current position becomes the anchor for the next move.
                _fXPrev = e.X;
                _fYPrev = e.Y;

                Invalidate(false);
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Multiplies v as a row vector by m: each result component is v dotted with one column of
        /// m.
        /// </summary>
        private static OpenTK.Vector4d MultM4V4(Matrix4d m, Vector4d v)
        {
            Vector4d result;

            result.X = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41;
            result.Y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42;
            result.Z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43;
            result.W = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44;

            return result;
        }

        /// <summary>
        /// Converting 3D point to 2D
        /// </summary>
        /// <param name="x_world">X coordinate of 3D point</param>
        /// <param name="y_world">Y coordinate of 3D point</param>
        /// <param name="z_world">Z coordinate of 3D point</param>
        /// <param name="x_screen">X screen coordinat</param>
        /// <param name="y_screen">Y screen coordinat</param>
        public void Projection(double x_world, double y_world, double z_world, out double x_screen, out double y_screen)
        {
            int[] viewport = new int[4];
            GL.GetInteger(GetPName.Viewport, viewport);

            Matrix4d mmdl, proj;
            GL.GetDouble(GetPName.ModelviewMatrix, out mmdl);
            GL.GetDouble(GetPName.ProjectionMatrix, out proj);

            Vector4d vec = new Vector4d(x_world, y_world, z_world, 1);

            // Applies the modelview and then the projection to the point with w = 1, which gives
            // clip coordinates.
            vec = Vector4d.Transform(vec, mmdl);
            vec = Vector4d.Transform(vec, proj);
            // The perspective divide by W. The result is in window coordinates with the origin at
            // the bottom-left.
            Vector2d sc = new Vector2d((vec.X / vec.W), (vec.Y / vec.W));

            // Maps normalized coordinates from -1..1 onto the viewport, so 0 lands at the center.
            // For example, x 0 in an 800-pixel viewport at origin 0 gives 400.
            x_screen = viewport[0] + ((sc.X + 1) / 2.0) * viewport[2];
            y_screen = viewport[1] + ((sc.Y + 1) / 2.0) * viewport[3];
        }

        /// <summary>
        /// Converting 2D point to 3D.
        /// </summary>
        /// <param name="x_screen">X screen coordinat</param>
        /// <param name="y_screen">Y screen coordinat</param>
        /// <param name="z">Z coordinate</param>
        /// <param name="x_world">X coordinate of 3D point</param>
        /// <param name="y_world">Y coordinate of 3D point</param>
        /// <param name="z_world">Z coordinate of 3D point</param>
        public void UnProjection(double x_screen, double y_screen, double z, out double x_world, out double y_world,
                                 out double z_world)
        {
            int[] viewport = new int[4];
            GL.GetInteger(GetPName.Viewport, viewport);

            Matrix4d mvmat, projmat;

            GL.GetDouble(GetPName.ModelviewMatrix, out mvmat);
            GL.GetDouble(GetPName.ProjectionMatrix, out projmat);

            // Reverses the viewport mapping from Projection: the viewport center gives 0, and its
            // edges give -1 and 1.
            Vector2d sc = new Vector2d((2 * (x_screen - viewport[0]) / viewport[2]) - 1,
                                       (((2.0) * (y_screen - viewport[1]) /
                                         ((double)viewport[3])) - 1));
            // The normalized point is scaled by z and given w = 1. It then goes through the
            // inverse projection and inverse modelview, and dividing by the resulting w gives
            // world coordinates.
            Vector4d vec = new Vector4d(sc.X * z, sc.Y * z, z, 1);
            vec = Vector4d.Transform(vec, Matrix4d.Invert(projmat));
            vec = Vector4d.Transform(vec, Matrix4d.Invert(mvmat));
            x_world = vec.X / vec.W;
            y_world = vec.Y / vec.W;
            z_world = vec.Z / vec.W;
        }
    }
}
