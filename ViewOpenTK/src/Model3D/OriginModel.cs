/*
 * Draws a coordinate-axis marker as three arrows that share the origin and run ArrowLength units
 * along X (red), Y (green) and Z (blue). The constructor builds the arrows. The overridden
 * Visible, Position, initialisation, rendering, cleaning and bounding-box hooks all forward to
 * those three arrows, so the marker holds no geometry or buffers of its own.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MathLib;
using FramePoint;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public class OriginModel : ModelBase
    {
        private ArrowModel _ArrowX;
        private ArrowModel _ArrowY;
        private ArrowModel _ArrowZ;

        private Point3 _P0;
        private Point3 _PX;
        private Point3 _PY;
        private Point3 _PZ;

        private double _ArrowLength;

        public double ArrowLength
        {
            get { return _ArrowLength; }
            private set { _ArrowLength = value; }
        }


        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                // Until InitVertexArray has built the arrows, only the base value is stored; after
                // that, each change is copied to all three arrows.
                if (_ArrowX != null && _ArrowY != null && _ArrowZ != null)
                {
                    _ArrowX.Visible = value;
                    _ArrowY.Visible = value;
                    _ArrowZ.Visible = value;
                }
            }
        }

        public override Frame Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
                if (_ArrowX != null && _ArrowY != null && _ArrowZ != null)
                {
                    // All three arrows take the marker's frame, so they move as one.
                    _ArrowX.Position = value;
                    _ArrowY.Position = value;
                    _ArrowZ.Position = value;
                }
            }
        }


        /// <summary>
        /// The default 35.0f is a float literal widened to the double parameter, and it becomes the
        /// length of each axis arrow.
        /// </summary>
        public OriginModel(double length = 35.0f)
        {
            ArrowLength = length;

            InitVertexArray();
        }

        /// <summary>
        /// The marker creates no GL buffers itself, so cleaning means cleaning each arrow; the
        /// arrows must already exist.
        /// </summary>
        public override void Clean()
        {
            _ArrowX.Clean();
            _ArrowY.Clean();
            _ArrowZ.Clean();
        }

        protected override BoundingBox GetBoundingBox()
        {
            var list = new List<ArrowModel>() {_ArrowX, _ArrowY, _ArrowZ};
            // Min and Max are taken per axis over the three arrow boxes.
            Vector3 min = new Vector3(list.Min(a => a.BoundingBox.Min.X),
                                      list.Min(a => a.BoundingBox.Min.Y),
                                      list.Min(a => a.BoundingBox.Min.Z));
            Vector3 max = new Vector3(list.Max(a => a.BoundingBox.Max.X),
                                      list.Max(a => a.BoundingBox.Max.Y),
                                      list.Max(a => a.BoundingBox.Max.Z));
            // The result reads every arrow's current BoundingBox, so it follows any change to the
            // arrows.
            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Initialising the marker creates each arrow's own buffers.
        /// </summary>
        protected override void CreateBuffers()
        {
            _ArrowX.Init();
            _ArrowY.Init();
            _ArrowZ.Init();
        }


        protected override void RenderModel()
        {
            if (!Visible) return;
            _ArrowX.Render();
            _ArrowY.Render();
            _ArrowZ.Render();
        }


        /// <summary>
        /// For length 35 the arrows run from (0,0,0) to (35,0,0), (0,35,0) and (0,0,35).
        /// </summary>
        private void InitVertexArray()
        {
            _P0 = new Point3(0, 0, 0);
            _PX = new Point3(ArrowLength, 0, 0);
            _PY = new Point3(0, ArrowLength, 0);
            _PZ = new Point3(0, 0, ArrowLength);

            _ArrowX = new ArrowModel(_P0, _PX);
            _ArrowX.Color = Color.Red;

            _ArrowY = new ArrowModel(_P0, _PY);
            _ArrowY.Color = Color.Green;

            _ArrowZ = new ArrowModel(_P0, _PZ);
            _ArrowZ.Color = Color.Blue;
        }
    }
}
