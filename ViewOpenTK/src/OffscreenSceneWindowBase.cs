/*
 * Draws a scene with an offscreen OpenGL renderer and a camera, into a bitmap or into raw color
 * bytes, and turns window-style mouse input into rotation, panning and zoom. RenderToBitmap and
 * RenderColors hand Render to the renderer. Render clears the buffers, applies the camera
 * matrices, paints a gradient background and then draws the subclass's RenderableObjects in a
 * fixed order. Picking renders one model in a flat picking mode over a white clear and reads back
 * a single pixel. PickPoint then maps the mouse position onto the hit triangle in world space. The
 * mouse methods share _mouseMode and the previous position, so a button-down call has to come
 * before moves.
 */
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using OpenTK;

using ViewOpenTK.Model3D;
using Vector3 = MathLib.Vector3;

namespace ViewOpenTK
{
    public abstract class OffscreenSceneWindowBase : IDisposable
    {
        private OffscreenRenderer _renderer;
        private int _width = 300;
        private int _height = 300;

        protected MouseMode _mouseMode;
        /// <summary>
        /// These hold the last mouse position with y already flipped to OpenGL's bottom-up origin.
        /// MouseButtonMove briefly overwrites them with the scaled delta.
        /// </summary>
        protected float _fXPrev, _fYPrev; //Previous position

        public SceneCamera Camera { get; set; }
        public Color BackgroundColorBottom { get; set; }
        public Color BackgroundColorTop { get; set; }
        protected abstract List<IModel> RenderableObjects { get; }

        /// <summary>
        /// The background colors are set before InitGL because InitGL uses BackgroundColorBottom as
        /// the clear color.
        /// </summary>
        protected OffscreenSceneWindowBase()
        {
            _renderer = new OffscreenRenderer();

            Camera = new SceneCamera();
            BackgroundColorBottom = Color.FromArgb(50, 70, 81);
            BackgroundColorTop = Color.FromArgb(157, 218, 253);
            // init OpenGL drawing defaults
            InitGL();

            //Initialze lights and material
            InitLightAndMaterial();

            //resets the camera to default params
            Camera.Reset();
        }

        public virtual void Dispose() { }

        public void SetWindowSize(int width, int height)
        {
            // Each side is clamped to at least 100 pixels, so a 50x400 request becomes 100x400.
            if (width < 100) width = 100;
            if (height < 100) height = 100;

            _width = width;
            _height = height;

            // The camera's viewport size is the value panning later passes to Camera.Pane.
            Camera.View.ViewportWidth = _width;
            Camera.View.ViewportHeight = _height;

            _renderer.SetBitmapSize(_width, _height);
        }

        public void ResetCamera(float x_min, float y_min, float z_min
                               , float x_max, float y_max, float z_max)
        {
            // Camera.Reset runs after the new box is assigned, so the reset is fitted to these
            // bounds.
            Camera.SceneBoundingBox = new BoundingBox(new Point3(x_min, y_min, z_min),
                                                      new Point3(x_max, y_max, z_max));
            Camera.Reset();
        }

        public Bitmap RenderToBitmap()
        {
            return _renderer.Render(() => Render());
        }

        public byte[] RenderColors(out int width, out int height)
        {
            return _renderer.RenderColors(() => Render(), out width, out height);
        }

        /// <summary>
        /// Change Drawing mode and set mouse reference
        /// </summary>
        public void MouseButtonDownRotating(int x, int y)
        {
            // Flips y from a top-left window origin to OpenGL's bottom-left origin. With a height
            // of 300, y=0 becomes 299.
            y = _height - y - 1;
            _mouseMode = MouseMode.Rotating;
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseButtonDownPanning(int x, int y)
        {
            y = _height - y - 1;
            _mouseMode = MouseMode.Panning;
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseButtonDownZooming(int x, int y)
        {
            y = _height - y - 1;
            _mouseMode = MouseMode.Zooming;
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseButtonMove(int x, int y)
        {
            y = _height - y - 1;
            // The y flip runs even when no button mode is active. Moves with no active mode change
            // nothing.
            if (_mouseMode == MouseMode.Standard) return;

            switch (_mouseMode)
            {
                case MouseMode.Panning:
                    // A drag from x=100 to x=110 gives (110-100)*0.37 = 3.7, and the camera pans
                    // by -3.7 horizontally.
                    _fXPrev = (x - _fXPrev) * 0.37f;
                    _fYPrev = (y - _fYPrev) * 0.37f;
                    var width = Camera.View.ViewportWidth;
                    var height = Camera.View.ViewportHeight;
                    Camera.Pane(-_fXPrev, -_fYPrev, width, height);
                    break;
                case MouseMode.Zooming:
                    // Zoom uses only vertical motion at a quarter of the rate. An 8-pixel drag
                    // gives 8*0.37/4 = 0.74, which becomes ZoomRelative(-0.74).
                    _fYPrev = (y - _fYPrev) * 0.37f / 4;
                    Camera.ZoomRelative(-_fYPrev);
                    break;
                case MouseMode.Rotating:
                    _fXPrev = (x - _fXPrev) * 0.37f;
                    _fYPrev = (y - _fYPrev) * 0.37f;
                    Camera.Rotate(-_fYPrev, -_fXPrev, 0);
                    break;
            }

            // Restores the raw current position as the reference for the next move, replacing the
            // deltas stored above.
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseButtonUp()
        {
            _mouseMode = MouseMode.Standard;
        }

        public void MouseWheelTurn(int delta)
        {
            // A wheel delta of 120 gives ZoomRelative(-4.08). The sign is inverted, so a positive
            // delta zooms with a negative amount.
            Camera.ZoomRelative(0.034f * -delta);
        }

        /// <summary>
        /// Expects x and y already in bottom-up OpenGL coordinates. PickPoint and PickTriangle flip
        /// y before calling. The result is the pixel's four RGBA bytes read into one uint.
        /// </summary>
        public uint PickIdOf(TriangleSetModel model, DrawingMode drawingMode, int x, int y)
        {
            if (!model.Visible) return UInt32.MaxValue;

            // A pixel left at the white clear reads back as all bytes 255, which is
            // UInt32.MaxValue. That value falls outside any triangle index, so callers treat it as
            // no hit.
            uint id = UInt32.MaxValue; //Default value is white, which corresponds to no picking
            
            // Saves the enable flags and color-buffer state, including the clear color, so the
            // render that follows sees them unchanged after PopAttrib.
            GL.PushAttrib(AttribMask.EnableBit | AttribMask.ColorBufferBit);
            // Lighting, blending, dithering, fog, texturing and stippling are switched off so the
            // pixel holds exactly the color the model writes in picking mode. Culling is off so
            // back faces can be hit too.
            GL.Disable(EnableCap.Fog);
            GL.Disable(EnableCap.Texture2D);
            GL.Disable(EnableCap.Dither);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.LineStipple);
            GL.Disable(EnableCap.PolygonStipple);
            GL.Disable(EnableCap.CullFace);
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.AlphaTest);

            GL.ClearColor(System.Drawing.Color.White);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            Camera.ApplyMatrices();
            
            model.DrawingMode = drawingMode;
            model.Render();
            // The model's mode is restored to Normal whatever it was before this call.
            model.DrawingMode = DrawingMode.Normal;

            //ReadPixels, from the Back Buffer (the frame we are constructing)
            //Read 1 pixel, of the size of a byte (the color component of a pixel)
            GL.ReadPixels(x, y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, ref id);
            GL.PopAttrib();

            return id;
        }

        public void PickPoint(TriangleSetModel model, int x, int y, out Point3 p, out Vector3 v)
        {
            y = _height - y - 1;

            p = null;
            v = null;

            uint triangle_index = PickIdOf(model, DrawingMode.PickingTriangles, x, y);
            // Rejects UInt32.MaxValue and any other value that is not a triangle index. Vertices
            // holds three entries per triangle.
            if (triangle_index >= model.Vertices.Length / 3)
            {
                return;
            }

            //Normals
            v = model.Normals[triangle_index*3];

            p = PickPointInTriangle(model.Vertices[triangle_index * 3], model.Vertices[triangle_index * 3 + 1], model.Vertices[triangle_index * 3 + 2], x, y);
        }

        /// <summary>
        /// Projects the three world vertices to the screen and finds the world point under mouse m
        /// by interpolating along lines in screen space. In the general case it extends the line
        /// from p1 through m until it meets edge p2-p3 at p. It maps p into world point P on that
        /// edge, then maps m onto the segment P1-P.
        /// </summary>
        private Point3 PickPointInTriangle(Point3 P1, Point3 P2, Point3 P3, int mouseX, int mouseY)
        {
            Point2 m = new Point2(mouseX, mouseY);
            Point2 p1 = Camera.WorldToDisplay(P1);
            Point2 p2 = Camera.WorldToDisplay(P2);
            Point2 p3 = Camera.WorldToDisplay(P3);

            // One or more projected vertices coincide, so the triangle appears as a line or a
            // point on screen.
            if (p1 == p2 || p2 == p3 || p3 == p1)
            {
                // All three land on one pixel, so the vertex average is returned.
                if (p1 == p2 && p2 == p3 && p3 == p1)
                {
                    return (P1+P2+P3)/3;
                }

                Point2 p_a = null;
                Point2 p_b = null;
                Point3 p_c = null;
                Point3 p_d = null;

                // The two coinciding vertices are merged at their world midpoint, and m is mapped
                // along the segment from the remaining vertex to that midpoint.
                if (p1 == p2)
                {
                    p_a = p3;
                    p_b = p1;

                    p_c = P3;
                    p_d = (P1 + P2) / 2;
                }

                if (p2 == p3)
                {
                    p_a = p1;
                    p_b = p2;

                    p_c = P1;
                    p_d = (P2 + P3) / 2;
                }

                if (p3 == p1)
                {
                    p_a = p2;
                    p_b = p3;

                    p_c = P2;
                    p_d = (P3 + P1) / 2;
                }

                return ProjectPointOnLineFromScreenToWorld(p_a, p_b, m, p_c, p_d);
            }
            else
            {
                Point2 p = Line2.Intersection(new Line2(m, p1), new Line2(p2, p3));

                Point3 P = ProjectPointOnLineFromScreenToWorld(p2, p3, p, P2, P3);

                return ProjectPointOnLineFromScreenToWorld(p1, p, m, P1, P);
            }
        }

        private Point3 ProjectPointOnLineFromScreenToWorld(Point2 p1, Point2 p2, Point2 m, Point3 P1, Point3 P2)
        {
            // The screen fraction of the way from p1 to m is applied to the world segment's
            // length. If m is halfway from p1 to p2 and the world segment is 4 units long, the
            // result lies 2 units from P1 toward P2.
            double distance_in_world = Point2.Distance(p1, m) / Point2.Distance(p1, p2) * Point3.Distance(P1, P2);
            Vector3 vector = new Vector3(P1, P2);
            vector.Normalize();
            return P1 + vector * distance_in_world;
        }

        public bool PickTriangle(TriangleSetModel model, int x, int y, out uint id)
        {
            y = _height - y - 1;

            // id stays 0 when nothing is hit, so the return value, not id, tells whether a
            // triangle was picked.
            id = 0;

            uint triangle_index = PickIdOf(model, DrawingMode.PickingTriangles, x, y);
            if (triangle_index >= model.Vertices.Length / 3)
            {
                return false;
            }

            id = triangle_index;
            return true;
        }

        #region Drawing logic
        /// <summary>
        /// Sets the fixed-function state the renderer relies on: depth test with less-or-equal,
        /// smooth shading, and back-face culling. Color-material is disabled, so lit colors come
        /// from the material state.
        /// </summary>
        protected void InitGL()
        {
            GL.ClearColor(BackgroundColorBottom);

            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);

            GL.ShadeModel(ShadingModel.Smooth);
            GL.Enable(EnableCap.PointSmooth);
            GL.Hint(HintTarget.PolygonSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.LineSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.PointSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);
            GL.Disable(EnableCap.ColorMaterial);
        }

        protected void InitLightAndMaterial()
        {
            MaterialParameters material_params = new MaterialParameters()
            {
                Ambient = new float[] { 0.3f, 0.3f, 0.3f, 1.0f },
                Diffuse = new float[] { 0.6f, 0.6f, 0.6f, 1.0f },
                Specular = new float[] { 0.6f, 0.6f, 0.6f, 1.0f },
                Shininess = new float[] { 64 }
            };

            // Light0 has no ambient term of its own and contributes full white diffuse and
            // specular light.
            LightParameters light_parameters = new LightParameters()
            {
                Ambient = new float[] { 0.0f, 0.0f, 0.0f, 1.0f },
                Diffuse = new float[] { 1.0f, 1.0f, 1.0f, 1f },
                Specular = new float[] { 1.0f, 1.0f, 1.0f, 1f },
            };

            //Set parameters
            GL.Light(LightName.Light0, LightParameter.Ambient, light_parameters.Ambient);
            GL.Light(LightName.Light0, LightParameter.Diffuse, light_parameters.Diffuse);
            GL.Light(LightName.Light0, LightParameter.Specular, light_parameters.Specular);

            // Two-sided lighting lights back faces as well.
            GL.LightModel(LightModelParameter.LightModelTwoSide, 1.0f);

            //Start
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.Light0);
        }

        #region Drawing logic
        /// <summary>
        /// The order matters. The clear wipes the previous frame, the camera matrices must be
        /// current before scene models draw, and the background goes down before the scene so the
        /// scene covers it.
        /// </summary>
        protected void Render()
        {
            StartGL();

            //Camera transformations
            Camera.ApplyMatrices();

            DrawBackground();

            //Envoke function defined by child class
            RenderScene();
        }

        protected void StartGL()
        {
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);
        }

        protected void DrawBackground()
        {
            // With depth testing disabled, OpenGL does not write depth, so the background quad
            // never hides scene geometry drawn after it.
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.CullFace);
            GL.Disable(EnableCap.Lighting);

            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            // The ortho, scale and translate combine to map y=0 to the top of the viewport and
            // y=_height to the bottom, so window-style coordinates apply.
            GL.Ortho(0, _width, 0, _height, 0, 1);
            GL.Scale(1, -1, 1);
            GL.Translate(0, -_height, 0);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();

            GL.Begin(PrimitiveType.Quads);

            // The first two vertices form the top edge and take BackgroundColorTop. Smooth shading
            // then blends down to BackgroundColorBottom.
            GL.Color3(BackgroundColorTop);
            GL.Vertex2(0, 0);
            GL.Vertex2(_width, 0);
            GL.Color3(BackgroundColorBottom);
            GL.Vertex2(_width, _height);
            GL.Vertex2(0, _height);

            GL.End();

            GL.MatrixMode(MatrixMode.Projection);
            // Popping both matrices restores the camera matrices applied before DrawBackground.
            GL.PopMatrix();

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();

            GL.Enable(EnableCap.CullFace);
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.DepthTest);
        }

        /// <summary>
        /// Objects are sorted by descending alpha before splitting, so among transparents the more
        /// opaque draw first. Labels draw after all triangle models, and TextModel objects draw
        /// last.
        /// </summary>
        protected void RenderScene()
        {
            //rendering:
            //1 - First Triangle-based Opaque (alpha == 255)
            //2 - Next Triangle-based transparent objects (alpha < 255)
            //3 - Labels
            //4 - LabelTexts

            List<IModel> renderable_objects = RenderableObjects.OrderByDescending(o => o.Color.A).ToList();

            //Label needs to be in a list
            var labels = renderable_objects.Where(x => x.GetType() == typeof(LabelModel)).ToList();
            //Transparents
            var transparents = renderable_objects.Where(x => x.GetType() != typeof(LabelModel) && x.Color.A < 255).ToList();
            //Opaques
            var opaques = renderable_objects.Where(x => x.GetType() != typeof(TextModel) && 
                                                        x.GetType() != typeof(LabelModel) &&
                                                        x.Color.A == 255).ToList();
            //Labels' text: rendered last, so that they are in top
            var labelTexts = renderable_objects.Where(x => x.GetType() == typeof(TextModel)).ToList();

            foreach (IModel o in opaques)
                o.Render();

            foreach (IModel o in transparents)
                o.Render();

            foreach (IModel o in labels)
                o.Render();

            foreach (IModel o in labelTexts)
                o.Render();
        }
        #endregion
        #endregion Drawing Logic

        #region Projection

        /// <summary>
        /// Calculates point in screen of a certain point (x, y, z) in a world
        /// </summary>
        public static void Projection(double x_world, double y_world, double z_world, out double x_screen, out double y_screen)
        {
            //get the view port
            int[] viewPort = new int[4];
            // Maps a world point through modelview and projection, divides by W, and converts from
            // the -1..1 range to viewport pixels. With viewport x 0 and width 300, a result of 0
            // in that range gives x_screen 150.
            GL.GetInteger(GetPName.Viewport, viewPort);

            //get modelview matrix
            Matrix4d modelViewMatrix;
            GL.GetDouble(GetPName.ModelviewMatrix, out modelViewMatrix);

            //get projection matrix
            Matrix4d projectionMatrix;
            GL.GetDouble(GetPName.ProjectionMatrix, out projectionMatrix);

            Vector4d p = new Vector4d(x_world, y_world, z_world, 1);
            Vector4d p1 = Vector4d.Transform(p, modelViewMatrix);
            Vector4d p2 = Vector4d.Transform(p1, projectionMatrix);
            
            Vector2d p3 = new Vector2d(p2.X / p2.W, p2.Y / p2.W);

            x_screen = viewPort[0] + (p3.X + 1) / 2 * viewPort[2];
            y_screen = viewPort[1] + (p3.Y + 1) / 2 * viewPort[3];
        }

        /// <summary>
        /// Clculates point in world a certain point (x, y) in screen
        /// </summary>
        public static void UnProjection(double x_screen, double y_screen, double z,
            out double x_world, out double y_world, out double z_world)
        {
            //get the view port
            int[] viewPort = new int[4];
            GL.GetInteger(GetPName.Viewport, viewPort);

            //get modelview matrix
            Matrix4d modelViewMatrix;
            GL.GetDouble(GetPName.ModelviewMatrix, out modelViewMatrix);

            //get projection matrix
            Matrix4d projectionMatrix;
            GL.GetDouble(GetPName.ProjectionMatrix, out projectionMatrix);

            // Converts screen pixels back to the -1..1 range and scales x and y by z, which is
            // also used as the third component.
            Vector2d p1 = new Vector2d(2 * (x_screen - viewPort[0]) / viewPort[2] - 1, 2*(y_screen-viewPort[1])/viewPort[3] - 1);
            Vector4d p2 = new Vector4d(p1.X * z, p1.Y * z, z, 1);
            
            // The inverse projection is applied first and the inverse modelview second, the
            // reverse of Projection's order, before the final divide by W.
            Matrix4d m1 = Matrix4d.Invert(projectionMatrix);
            Vector4d p3 = Vector4d.Transform(p2, m1);

            Matrix4d m2 = Matrix4d.Invert(modelViewMatrix);
            Vector4d p4 = Vector4d.Transform(p3, m2);

            x_world = p4.X / p4.W;
            y_world = p4.Y / p4.W;
            z_world = p4.Z / p4.W;
        }

        #endregion
    }
}
