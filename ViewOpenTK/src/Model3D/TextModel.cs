/*
 * Draws a text string in screen space at the projected position of a world point. The label object
 * that prints the text is created lazily by AssignLabel on the first visible render and rebuilt
 * when Size changes; it copies Color only at creation. Each render projects Position through the
 * camera, mirrors y against the viewport height and prints inside a 2D block the size of the
 * viewport.
 */
using FramePoint;
using MathLib;
using OpenTK;
using QuickFontOTK;
using System.Drawing;

namespace ViewOpenTK.Model3D
{
    public class TextModel : ModelBase
    {
        public SceneCamera Camera { get; set; }

        public string Text { get; set; }

        private TextLabel _label = null;
        private float _Size = 0;

        public float Size
        {
            get { return _Size; }
            set
            {
                // An equal size returns early, so the label is not rebuilt.
                if (_Size == value)
                {
                    return;
                }
                _Size = value;
                if (_label != null)
                {
                    _label.Dispose();
                    _label = null;
                }
                AssignLabel();
            }
        }

        public TextModel(SceneCamera camera, float size)
        {
            Text = "Text";
            // Assigned to the field rather than the property, so no label is built until the first
            // render.
            _Size = size;

            Position = new Frame();
            Camera = camera;

            Color = Color.FromArgb(255, Color.Black);
        }

        #region Initiation of Model

        public override void Clean()
        {
        }

        protected override void CreateBuffers()
        {
        }
        #endregion // Initiation of Model

        #region Abstract Class Inheritance
        protected override BoundingBox GetBoundingBox()
        {
            return new BoundingBox(_Size, Position.ToPoint3());
        }

        protected override void RenderModel()
        {
            if (!Visible)
            {
                return;
            }

            AssignLabel();

            TextLabel.Begin2D(new Rectangle(0, 0, Camera.View.ViewportWidth, Camera.View.ViewportHeight));
            Point2 winPos = Camera.WorldToDisplay(Position.ToPoint3());
            // y is mirrored against the viewport height: with a height of 600, a display y of 100
            // prints at 500.
            var curPt = new MathLib.Vector2(winPos.X, Camera.View.ViewportHeight - winPos.Y);
            _label.Print(Text, new OpenTK.Vector2((float)curPt.X, (float)curPt.Y));
            TextLabel.End2D();
        }

        private void AssignLabel()
        {
            if (_label == null)
            {
                _label = new TextLabel(_Size);
                // The colour is copied only when the label is created, so later Color changes
                // reach it only after a Size change rebuilds it.
                _label.Options.Color = Color;
            }
        }
        #endregion // Abstract Class Inheritance
    }
}
