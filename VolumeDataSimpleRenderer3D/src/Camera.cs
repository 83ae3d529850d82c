using System;

using OpenTK;
using OpenTK.Graphics.OpenGL;
using Color = OpenTK.Graphics.Color4;
namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// Orbit/pan/zoom camera around LookAt; setting SceneBox resets position, LookAt and Up.
    /// </summary>
    public class Camera
    {
        protected const float Z_NEAR = 0.01f;
        protected const float Z_FAR = 10000.0f;
        protected BoundingBox _sceneBox;

        public Vector3 Position { get; protected set; } = default(Vector3);
        public Vector3 Up { get; protected set; } = default(Vector3);
        public Vector3 LookAt { get; protected set; } = default(Vector3);

        public Vector3 Direction {
            get {
                return (LookAt - Position);
            }
        }

        public int ViewportWidth { get; set; }

        public int ViewportHeight { get; set; }

        public Color ClearColor { get; set; }

        public BoundingBox SceneBox {
            get { return _sceneBox; }
            set {
                _sceneBox = value;
                InitCameraPosition ();
            }
        }

        public bool UseOrtho { get; set; }

        protected float _zNear = Z_NEAR;
        protected float _zFar = Z_FAR;
        protected float _zoom = 1f;

        public Camera ()
        {
            ViewportWidth = 32;
            ViewportHeight = 32;
            ClearColor = Color.Black;
            UseOrtho = false;
            LookAt = Vector3.Zero;
            Position = Vector3.Zero;
            Up = Vector3.UnitZ;
            // Assigned last because the SceneBox setter calls InitCameraPosition, which subclasses
            // override.
            SceneBox = new BoundingBox (Vector3.Zero, Vector3.Zero);
        }

        public void Init3DViewport ()
        {
            GL.Enable (EnableCap.DepthTest);
            GL.DepthFunc (DepthFunction.Lequal);
            GL.Enable (EnableCap.CullFace);
            GL.CullFace (CullFaceMode.Back);
            GL.ShadeModel (ShadingModel.Smooth);
        }

        public void ActivateViewport ()
        {
            GL.Viewport (0, 0, ViewportWidth, ViewportHeight);
            // The clear below needs all write masks on, so the caller's masks are saved and
            // restored after it.
            bool[] currColorMask = new bool[4];    
            GL.GetBoolean (GetPName.ColorWritemask, currColorMask);
            bool currDepthMask;    
            GL.GetBoolean (GetPName.DepthWritemask, out currDepthMask);
            bool currStencilMask;    
            GL.GetBoolean (GetPName.StencilWritemask, out currStencilMask);

            GL.ColorMask (true, true, true, true);
            GL.DepthMask (true);
            GL.StencilMask (1);
            GL.Enable (EnableCap.ScissorTest);
            // The scissor limits the clear to this viewport when several cameras share one window.
            GL.Scissor (0, 0, ViewportWidth, ViewportHeight);
            GL.ClearColor (ClearColor);
            GL.ClearDepth (1.0);
            GL.ClearStencil (0);
            GL.Clear (ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            GL.ColorMask (currColorMask[0], currColorMask[1], currColorMask[2], currColorMask[3]);
            GL.DepthMask (currDepthMask);
            GL.StencilMask (Convert.ToUInt32(currStencilMask));
            GL.Disable (EnableCap.ScissorTest);
        }

        public void ApplyMatrices ()
        {
            // This resets whichever matrix mode was current on entry, not the projection matrix
            // chosen next.
            GL.LoadIdentity ();
            GL.MatrixMode (MatrixMode.Projection);
            var projectionMatrix = GetProjectionMatrix ();
            GL.LoadMatrix (ref projectionMatrix);
            GL.MatrixMode (MatrixMode.Modelview);
            Matrix4 modelViewMatrix = GetViewMatrix ();

            GL.LoadMatrix (ref modelViewMatrix);
        }

        public Matrix4 GetViewMatrix ()
        {
            return Matrix4.LookAt (Position, LookAt, Up);
        }

        public virtual Matrix4 GetProjectionMatrix ()
        {
            Matrix4 proj;
            // A ViewportHeight of zero gives an infinite aspect ratio.
            float aspectRatio = ((float)ViewportWidth) / ((float)ViewportHeight);
            if (UseOrtho) {
                // The ortho width is twice the largest of these three coordinate magnitudes, times
                // zoom; for example a value of 50 at zoom 1 gives 100.
                float maxSize = (float)(Math.Max (Math.Abs (SceneBox.Min.X),
                                  Math.Max (Math.Abs (SceneBox.Max.Y), Math.Abs (SceneBox.Max.Z))) * 2.0f * _zoom);
                proj = Matrix4.CreateOrthographic (maxSize, maxSize / aspectRatio, _zNear, _zFar);
            } else {
                // The field of view is 40 degrees times zoom, clamped to 1-179 degrees, so zooming
                // in or out cannot invert or collapse the projection.
                proj = Matrix4.CreatePerspectiveFieldOfView ((float)MathHelper.DegreesToRadians (Math.Max (1f, Math.Min (179.0f, 40f * _zoom))), aspectRatio, _zNear, _zFar);
            }
            return proj;
        }

        public virtual void Zoom (float offset)
        {
            // offset scales both the projection zoom (2.5% per unit) and a dolly of 1/50 of the
            // current distance per unit; a positive offset moves away from LookAt.
            _zoom *= 1 + 0.025f * offset;
            Vector3 viewDir = -Direction;
            float sceneSizeBy50 = viewDir.Length / 50f;
            // If Position equals LookAt, Normalized yields NaN and the camera position becomes
            // invalid.
            Position += viewDir.Normalized () * offset * sceneSizeBy50;
        }

        public virtual void Translate (double relativePosX, double relativePosY)
        {
            Vector3 viewDir = -Direction; // Inverted Direction
            // horizontal direction is cross product of direction
            // and the up vector
            Vector3 horizontalDirection = Vector3.Cross (Up, viewDir).Normalized () * (float)relativePosX;
            // Vertical pan follows Up unnormalised, so it relies on Up staying unit length.
            Vector3 verticalDirection = Up * (float)relativePosY;
            // multiply be depth, so that the user move by 1 pixel of the mouse move by 1 physical pixel not by what is showed on the screen
            // also pan by the relative size of the screen, so bigger window more panning!
            float depth = (viewDir / (Math.Max (ViewportWidth, ViewportHeight))).Length;
            Vector3 deltaMove = horizontalDirection * depth + verticalDirection * depth;
            // apply translation to both position and LookAt point
            Position += deltaMove;
            LookAt += deltaMove;
        }

        public virtual void Rotate (double xAngle, double yAngle, double zAngle)
        {
            // convert angles to radians
            double angleX = MathHelper.DegreesToRadians (xAngle);
            double angleY = MathHelper.DegreesToRadians (yAngle);
            double angleZ = MathHelper.DegreesToRadians (zAngle);
            // get rotated camera position around LookAt point from y-axis
            Vector3 viewDir = -Direction; // Inverted Direction
            Vector3 axis = Up.Normalized ();
            // Rodrigues rotation of the eye offset about Up by the Y angle, keeping the distance
            // to LookAt.
            Vector3 rotatedPoint = viewDir * (float)Math.Cos (angleY) + Vector3.Cross (axis, viewDir) * (float)Math.Sin (angleY) + axis * Vector3.Dot (axis, viewDir) * (float)(1 - Math.Cos (angleY));
            Position = rotatedPoint + LookAt;

            // get rotated camera position around LookAt point from x-axis
            viewDir = -Direction; // Inverted Direction
            // Rotation axis for X is the camera's right-hand axis, taken from the updated
            // direction.
            axis = Vector3.Cross (Up.Normalized (), Direction.Normalized ()).Normalized ();
            rotatedPoint = viewDir * (float)Math.Cos (angleX) + Vector3.Cross (axis, viewDir) * (float)Math.Sin (angleX) + axis * Vector3.Dot (axis, viewDir) * (float)(1 - Math.Cos (angleX));
            Position = rotatedPoint + LookAt;

            // AND FINALLY TO FIX UP ISSUES: get rotated Up vector part 1 : from x-axis and z-axis
            Up = Vector3.Cross (Direction, axis).Normalized (); // From Up vector from cross product of camera UnitVec and Rotation axis

            // get rotated camera position around LookAt point from z-axis
            viewDir = -Direction; // Inverted Direction
            // Rotating about the view direction itself leaves Position unchanged; only the Up
            // rebuild below carries the roll.
            axis = Direction.Normalized ();
            rotatedPoint = viewDir * (float)Math.Cos (angleZ) + Vector3.Cross (axis, viewDir) * (float)Math.Sin (angleZ) + axis * Vector3.Dot (axis, viewDir) * (float)(1 - Math.Cos (angleZ));
            Position = rotatedPoint + LookAt;

            // get rotated Up vector part 2: from x-axis and y-axis
            Vector3 viewUnitVec = Direction;
            Vector3 leftVec = Vector3.Cross (Up, viewUnitVec);
            Vector3 newUpRawVec = Vector3.Cross (viewUnitVec, leftVec);
            Up = newUpRawVec.Normalized (); // From Up vector from cross product of camera UnitVec and Rotation axis
        }

        protected virtual void InitCameraPosition ()
        {
            // Position is derived from box coordinates, not offsets, so a box at the origin with
            // Min equal to Max puts the camera on LookAt.
            LookAt = _sceneBox.Center;
            // Put the source on the -x direction and +y direction and a little bit on +z direction for better view
            Position = new Vector3 (_sceneBox.Min.X * 1.5f,
                                    _sceneBox.Max.X * 2f,
                                    SceneBox.Min.Z * 1.5f);

            var right = -Vector3.UnitZ;
            var dir = Direction.Normalized ();
            var left = Vector3.Cross (right, dir);
            // The reference axis is -Z, so Up comes out as the component of -Z perpendicular to
            // the view direction.
            Up = Vector3.Cross (dir, left).Normalized ();
        }

        public void SetDirection (Vector3 direction)
        {
            // Keeps the current distance to LookAt and places the eye so that it looks along the
            // given direction.
            Set (LookAt - direction.Normalized () * Direction.Length);
        }

        public void Set (Vector3 position)
        {
            Vector3 dir = Direction.Normalized ();
            Vector3 forcedUpVec = Vector3.UnitZ;
            // if camera points directly up or directly down then reset the Up vector forcefully
            // this comparison of exact float works fine because the Normalized vec is Zero or not Zero at all!
            if (dir == Vector3.UnitZ) {
                forcedUpVec = Vector3.UnitY;
            } else if (dir == -Vector3.UnitZ) {
                forcedUpVec = -Vector3.UnitY;
            }

            var left = Vector3.Cross (forcedUpVec, dir);
            Up = Vector3.Cross (dir, left).Normalized ();
            if (position == LookAt) {
                // A position equal to LookAt would make Direction zero and later normalisations
                // NaN.
                position += Vector3.One;     // this is done to avoid the camera going to 0,0,0 when we UpdateSceneRotation with Lookat at 0,0,0 on YUp Render Target
            }
            Position = position;
        }

        public void Set (Vector3 direction, Vector3 up)
        {
            // Moves the eye so that it looks along direction at the current distance; up is taken
            // as given, with no orthogonalisation.
            direction = (direction.Normalized () * Direction.Length);
            Position = LookAt - direction;
            Up = up.Normalized ();
        }

        public Vector2 WorldToScreenCoords (Vector3 pos)
        {
            return WorldToScreenCoords (pos, GetViewMatrix (), GetProjectionMatrix (), ViewportWidth, ViewportHeight);
        }

        public static Vector2 WorldToScreenCoords (Vector3 pos, Matrix4 viewMatrix, Matrix4 projectionMatrix, int screenWidth, int screenHeight)
        {
            // OpenTK uses row vectors, so view * projection applies the view first.
            var v = Vector4.Transform (new Vector4 (pos, 1.0f), viewMatrix * projectionMatrix);
            v = v / v.W;
            v.X = (v.X + 1.0f) * screenWidth / 2.0f;
            // Y is flipped so that 0 is the top row, as in window coordinates; points behind the
            // eye (W ≤ 0) give meaningless results.
            v.Y = (-v.Y + 1.0f) * screenHeight / 2.0f;
            return new Vector2 (v.X, v.Y);
        }
    }

    public class CameraX : Camera
    {
        public CameraX ()
        {
            UseOrtho = true;
            ClearColor = Color.Transparent;
        }

        public override Matrix4 GetProjectionMatrix ()
        {
            // The orthographic extent matches the box's Y-Z face, so the box fills the view at
            // zoom 1 regardless of aspect ratio.
            var res = Matrix4.CreateOrthographic (SceneBox.Size.Y * _zoom, SceneBox.Size.Z * _zoom, _zNear, _zFar);
            return res;
        }

        protected override void InitCameraPosition ()
        {
            LookAt = _sceneBox.Center;
            Up = -Vector3.UnitZ;
            // The eye sits just outside the min-X face, by half the X size plus zNear, so the
            // whole box lies past the near plane.
            Position = LookAt - Vector3.UnitX * ((float)_sceneBox.Size.X / 2f + _zNear);
        }
    }

    public class CameraY : Camera
    {
        public CameraY ()
        {
            UseOrtho = true;
            ClearColor = Color.Transparent;
        }

        public override Matrix4 GetProjectionMatrix ()
        {
            return Matrix4.CreateOrthographic (SceneBox.Size.X * _zoom, SceneBox.Size.Z * _zoom, _zNear, _zFar);
        }

        protected override void InitCameraPosition ()
        {
            LookAt = _sceneBox.Center;
            Up = -Vector3.UnitZ;
            // Subtracting -UnitY places the eye on the +Y side, one full Y size from the centre.
            Position = (LookAt - (-Vector3.UnitY) * _sceneBox.Size.Y);
        }
    }

    public class CameraZ : Camera
    {
        public CameraZ ()
        {
            UseOrtho = true;
            ClearColor = Color.Transparent;
        }

        public override Matrix4 GetProjectionMatrix ()
        {
            return Matrix4.CreateOrthographic (SceneBox.Size.X * _zoom, SceneBox.Size.Y * _zoom, _zNear, _zFar);
        }

        protected override void InitCameraPosition ()
        {
            LookAt = _sceneBox.Center;
            Up = -Vector3.UnitY;
            // The eye is one full Z size below the centre, looking toward +Z.
            Position = (LookAt - Vector3.UnitZ * (float)_sceneBox.Size.Z);
        }
    }
}
