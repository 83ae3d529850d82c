/*
 * Draws a square grid of lines in one plane, GridSize wide with lines every CellSize. Setting
 * either size recomputes the cached offsets and the size ratio. RenderModel fills any cache that
 * is still empty, translates by the half offsets and draws the lines in immediate mode. The cached
 * offsets come from Position at the moment they are computed, so changing Position alone does not
 * update them.
 */
using System;
using MathLib;
using OpenTK;
using FramePoint;
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace ViewOpenTK.Model3D
{
    /// <summary>
    /// Grid model representing a set of horizontal lines at given Z position
    /// </summary>
    public class GridModel : ModelBase
    {
        private Double _GridSize = 5000;
        private Double _CellSize = 100;
        private Double? _DX;
        private Double? _DY;
        private Double? _DZ;
        private Double? _Ratio;

        private Double? _XHalf;
        private Double? _YHalf;
        private Double? _ZHalf;

        #region Properties
        public DrawingMode DrawingMode { get; set; }

        public Double GridSize
        {
            get { return _GridSize; }
            set
            {
                if(_GridSize == value) return;
                _GridSize = value;
                ComputeDeltas();
                ComputeRatio();
            }
        }

        public Double CellSize
        {
            get { return _CellSize; }
            set { 
                if(_CellSize == value) return;
                _CellSize = value; 
                ComputeDeltas();
                ComputeRatio();
            }
        }

        private void ComputeRatio()
        {
            // With the defaults, 5000 / 100 gives a ratio of 50.
            _Ratio = GridSize/CellSize;
        }

        private void ComputeDeltas()
        {
            // The offsets start from the Position coordinates; ComputeHalf then shifts them back
            // by half the grid size.
            _DX = (Position.X / CellSize) * CellSize;
            _DY = (Position.Y / CellSize) * CellSize;
            _DZ = (Position.Z / CellSize) * CellSize;
            ComputeHalf();
        }

        private void ComputeHalf()
        {
            // With Position X at 0 and GridSize 5000, _XHalf is -2500, so the grid spans -2500 to
            // 2500 on X.
            _XHalf = _DX.Value - GridSize/2;
            _YHalf = _DY.Value - GridSize/2;
            _ZHalf = _DZ.Value - GridSize/2;
            // The Z translation ends up 0 whatever Position.Z is.
            _ZHalf = 0;
        }

        #endregion

        public GridModel()
        {
            Visible = true;
            // Position is set before any offsets exist; they are computed lazily on the first
            // render.
            Position = new Frame(0D, 0D, 0D, 0D, 0D, 0D);
            this.DrawingMode = DrawingMode.Normal;
            Color = Color.FromArgb(255, Color.Black);
        }

        #region ModelBase implementation

        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }

        protected override void RenderModel()
        {
            if (!Visible) return;

            if (!_DX.HasValue || !_DY.HasValue || !_DZ.HasValue)
                ComputeDeltas();
            if (!_Ratio.HasValue)
                ComputeRatio();
            if (!_YHalf.HasValue || !_XHalf.HasValue || !_ZHalf.HasValue)
                ComputeHalf();

            GL.PushMatrix();
            GL.Translate(_XHalf.Value, _YHalf.Value, _ZHalf.Value);
            GL.Begin(PrimitiveType.Lines);
            // The line colour is fixed to opaque black here.
            GL.Color4(Color.FromArgb(255, Color.Black));
            // With 5000 and 100, a takes 51 values from 0 to 5000, each adding one line parallel
            // to Y and one parallel to X; CellSize must be positive or the loop never ends.
            for (var a = 0.0D; a <= GridSize; a += CellSize)
            {
                GL.Vertex3(a, 0, 0.0);
                GL.Vertex3(a, GridSize, 0.0);
                GL.Vertex3(0, a, 0.0);
                GL.Vertex3(GridSize, a, 0.0);
            }
            GL.End();
            GL.PopMatrix();
        }


        #endregion


        public override void Clean()
        {
            
        }

        protected override void CreateBuffers()
        {
        }
    }
}
