/*
 * Serves as the base for every drawable model, holding its colour, visibility, position frame,
 * name and bounding box, and runs rendering in a fixed order. Render skips invisible models and
 * runs Init once so the subclass's CreateBuffers can upload its data. StartRender then pushes the
 * matrix stack and applies the Position frame, the subclass's RenderModel draws, and EndRender
 * pops the stack. Subclasses implement Clean to free GL resources and clear _isInitiated, so the
 * next Render recreates them, and Dispose calls Clean.
 */
using System;
using System.Drawing;
using FramePoint;
using MathLib;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public abstract class ModelBase : IModel, IDisposable
    {
        #region Fields
        protected const int DATA_SIZE_FLOAT = sizeof(float);
        protected const int DATA_SIZE_INT = sizeof(int);
        protected bool _isInitiated;
        protected bool _NeedToRecomputeBoundingBox = true;
        /// <summary>
        /// Default box from Point3(-10) to Point3(10), which several subclasses return unchanged
        /// from GetBoundingBox.
        /// </summary>
        protected BoundingBox box = new BoundingBox(new Point3(-10), new Point3(10));

        protected Color _Color = Color.FromArgb(255, Color.Gray);

        #endregion

        #region Constructors

        protected ModelBase()
        {
            Visible = true;
            Position = new Frame(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
        }
        #endregion

        #region Virtual members
        abstract public void Clean();
        #endregion

        #region Properties

        public virtual BoundingBox BoundingBox
        {
            get
            {
                // While the flag is true, every read calls GetBoundingBox, so a value stored
                // through the setter is replaced on the next read.
                if (_NeedToRecomputeBoundingBox)
                    box = GetBoundingBox();
                return box;
            }
            set { box = value; }
        }

        public virtual Color Color
        {
            get { return _Color; }
            set { _Color = value; }
        }

        public virtual bool Visible { get; set; }
        public virtual Frame Position { get; set; }
        public string Name { get; set; }

        #endregion

        #region Members implementation

        public void Init()
        {
            // The guard ensures CreateBuffers runs only once until Clean clears the flag.
            if (_isInitiated) return;

            CreateBuffers();

            // The flag is set only after CreateBuffers returns, so an exception there, such as the
            // size check in GLHelper, leaves it false and the next Render tries again.
            _isInitiated = true;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Performs rendering the model
        /// </summary>
        public void Render()
        {
            if (!Visible) return;

            if (!_isInitiated) Init();

            StartRender();

            RenderModel();

            EndRender();

        }

        #endregion

        #region Render helper methods

        protected void CheckAndDisableBlending()
        {
            // This undoes CheckAndEnableBleding only when alpha is below 255, so both calls must
            // see the same Color.A.
            if (this.Color.A < 255)
            {
                // For negative color reasons
                GL.Disable(EnableCap.Blend);
                GL.DepthMask(true);

                GL.Disable(EnableCap.PointSmooth);
                GL.Disable(EnableCap.LineSmooth);
                GL.Disable(EnableCap.PolygonSmooth);
            }
        }

        protected void CheckAndEnableBleding()
        {
            // For negative color reasons
            GL.Enable(EnableCap.DepthTest);
            // A colour with alpha 128, for example, blends at about half strength with what is
            // behind it, and depth writes are turned off for it.
            if (this.Color.A < 255)
            {

                GL.Enable(EnableCap.PointSmooth);
                GL.Enable(EnableCap.LineSmooth);
                GL.Enable(EnableCap.PolygonSmooth);

                GL.Enable(EnableCap.Blend);
                GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                GL.DepthMask(false);
            }
        }

        protected void StartRender()
        {
            // Push into the stack;
            GL.PushMatrix();

            //  Set matrix for Location
            GL.MatrixMode(MatrixMode.Modelview);
            // GL multiplies each call on the right, so a vertex is turned by C degrees about X
            // first, then B about Y, then A about Z, and then moved by X, Y, Z.
            GL.Translate(Position.X, Position.Y, Position.Z); // Move to a new position
            GL.Rotate(Position.A, Vector3d.UnitZ);
            GL.Rotate(Position.B, Vector3d.UnitY);
            GL.Rotate(Position.C, Vector3d.UnitX);

            GL.PushMatrix(); // Push Location chages into the stack;
        }

        protected void EndRender()
        {
            // The two pops match the two pushes in StartRender, which leaves the stack as deep as
            // it was before StartRender.
            GL.PopMatrix(); // Pop Location chages from the stack;
            GL.LoadIdentity(); // Reset Rotate and Translate for View matrix
            GL.PopMatrix(); // Pop Rotate chages from the stack;
        }
        #endregion

        #region Overriden members
        protected abstract BoundingBox GetBoundingBox();
        protected abstract void CreateBuffers();
        protected abstract void RenderModel();

        #endregion


        #region IDisposable pattern implemetation
        private bool disposed = false;


        /// <summary>
        /// Release the resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only the disposing path calls Clean, which issues GL calls; the finalizer's call
                // with false does nothing.
                if (disposing)
                {
                    // Free any other managed objects here.
                    Clean();
                    GC.SuppressFinalize(this);
                    disposed = true;
                }               
            }
        }



        
        public void Dispose()
        {
            Dispose(true);
        }

        ~ModelBase()
        {
            Dispose(false);
        }

        #endregion
    }
}
