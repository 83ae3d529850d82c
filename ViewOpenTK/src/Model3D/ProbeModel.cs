/*
 * Builds and draws a probe shaped as a box, length long along one axis and height deep on the
 * other two. The box is split into two solid TriangleSetModel parts: a short end segment one
 * height long and the remainder. CreateModel computes the corner points from a position and an
 * orthonormal frame derived from the up and direction vectors. It gives each part five faces of
 * two triangles each and initialises both parts. Visibility, highlighting, rendering, Clean and
 * Dispose are all forwarded to the two parts, and highlighting only switches the parts' colours.
 */
using FramePoint;
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ViewOpenTK.Model3D
{
    public class ProbeModel : IModel, IDisposable
    {
        public Frame Position { get; set; }
        public Color Color { get; set; }
        public BoundingBox BoundingBox { get; set; }
        public string Name { get; set; }

        protected bool _visible;
        public bool Visible
        {
            get { return _visible; }
            // Forwards the value to both parts, so the parts must exist: the constructor sets
            // Visible only after CreateModel, and setting it after Dispose would dereference null.
            set
            {
                _visible = value;
                _firstElements.Visible = value;
                _allElements.Visible = value;
            }
        }

        protected TriangleSetModel _firstElements;
        protected TriangleSetModel _allElements;

        protected bool _highlighted;

        /// <summary>
        /// Set highlighted
        /// </summary>
        /// <param name="bHL"></param>
        public void SetHighlighted(bool bHL)
        {
            // Colours are reassigned from the properties below: off gives violet and gold, on
            // gives black and dark orange.
            _highlighted = bHL;
            _firstElements.Color = _FirstElementColor;
            _allElements.Color = _AllElementsColor;
        }

        protected Color _FirstElementColor
        {
            get { return _highlighted ? Color.Black : Color.Violet; }
        }

        protected Color _AllElementsColor
        {
            get { return _highlighted ? Color.DarkOrange : Color.Gold; }
        }

        public ProbeModel(float length, float height, Point3 position, Vector3 up, Vector3 direction)
        {
            Color = Color.FromArgb(255, 255, 255, 255);
            _highlighted = false;
            CreateModel(length, height, position, up, direction);
            Visible = true;
        }

        /// <summary>
        /// Nothing is left to do here because both parts are initialised in CreateModel.
        /// </summary>
        public void Init()
        {
        }

        public void Clean()
        {
            // Clean releases the parts' GL resources but keeps the objects; Dispose also drops the
            // references, after which Render draws nothing.
            if (_firstElements != null)
            {
                _firstElements.Clean();
            }

            if (_allElements != null)
            {
                _allElements.Clean();
            }
        }

        public void Dispose()
        {
            if (_firstElements != null)
            {
                _firstElements.Dispose();
            }

            if (_allElements != null)
            {
                _allElements.Dispose();
            }

            _firstElements = null;
            _allElements = null;
        }

        #region private

        protected void CreateModel(float length, float height, Point3 position, Vector3 up, Vector3 direction)
        {
            //\ if the cube is too thin
            while (length < 4.0 * height)
            {
                // Grows length by 10% and shrinks height by 10% per step until length ≥ 4 ×
                // height; for example 2 and 1 become about 2.93 and 0.66 after four steps.
                length *= 1.1f;
                height *= 0.9f;
            }

            up.Normalize();
            direction.Normalize();
            // right is perpendicular to both inputs, and up is then recomputed from direction and
            // right, so the frame is orthonormal even if the given up was not perpendicular to
            // direction.
            Vector3 right = Vector3.Cross(up, direction).Normalized;
            up = Vector3.Cross(direction, right).Normalized;

            // Outer points lie at ±length/2 along right, and Inner points at -(length/2 - height),
            // where the short segment ends. A leading Min means -height/2 along direction and a
            // trailing Plus or Min gives the side along right. These points lie in the base plane
            // through position.
            Point3 OuterPlus = position
                + (height / 2.0) * direction
                + (length / 2.0) * right; 
            Point3 OuterMinPlus = position
                - (height / 2.0) * direction
                + (length / 2.0) * right; 

            Point3 InnerPlus = position
                + (height / 2.0) * direction
                - (length / 2.0 - height) * right;
            Point3 InnerMinPlus = position
                - (height / 2.0) * direction
                - (length / 2.0 - height) * right;

            Point3 OuterMin = position
                + (height / 2.0) * direction
                - (length / 2.0) * right; 
            Point3 OuterMinMin = position
                - (height / 2.0) * direction
                - (length / 2.0) * right; 

            //\ upped by the height of the cube
            Point3 OuterPlusUp = position + height * up
                + (height / 2.0) * direction
                + (length / 2.0) * right; 
            Point3 OuterMinPlusUp = position + height * up
                - (height / 2.0) * direction
                + (length / 2.0) * right; 
            Point3 InnerPlusUp = position + height * up
                + (height / 2.0) * direction
                - (length / 2.0 - height) * right;
            Point3 InnerMinPlusUp = position + height * up
                - (height / 2.0) * direction
                - (length / 2.0 - height) * right;

            Point3 OuterMinUp = position + height * up
                + (height / 2.0) * direction
                - (length / 2.0) * right; 
            Point3 OuterMinMinUp = position + height * up
                - (height / 2.0) * direction
                - (length / 2.0) * right; 

            //\ sides
            var sidesFirstElements = new List<Triangle>();
            // Short segment: its end face at -length/2, then the -direction side, the top, the
            // +direction side and the bottom. The face at the Inner boundary is left out because
            // the other part meets it there.
            sidesFirstElements.AddRange(CreateQuad(OuterMinMin, OuterMin, OuterMinMinUp, OuterMinUp));
            sidesFirstElements.AddRange(CreateQuad(InnerMinPlus, OuterMinMin, InnerMinPlusUp, OuterMinMinUp));
            sidesFirstElements.AddRange(CreateQuad(InnerMinPlusUp, OuterMinMinUp, InnerPlusUp, OuterMinUp));
            sidesFirstElements.AddRange(CreateQuad(InnerPlusUp, OuterMinUp, InnerPlus, OuterMin));
            sidesFirstElements.AddRange(CreateQuad(InnerPlus, OuterMin, InnerMinPlus, OuterMinMin));

            var sidesAllElements = new List<Triangle>();
            // Long segment with the same five faces, its end face at +length/2.
            sidesAllElements.AddRange(CreateQuad(OuterPlus, OuterMinPlus, OuterPlusUp, OuterMinPlusUp));
            sidesAllElements.AddRange(CreateQuad(OuterMinPlus, InnerMinPlus, OuterMinPlusUp, InnerMinPlusUp));
            sidesAllElements.AddRange(CreateQuad(OuterMinPlusUp, InnerMinPlusUp, OuterPlusUp, InnerPlusUp));
            sidesAllElements.AddRange(CreateQuad(OuterPlusUp, InnerPlusUp, OuterPlus, InnerPlus));
            sidesAllElements.AddRange(CreateQuad(OuterPlus, InnerPlus, OuterMinPlus, InnerMinPlus));

            _firstElements = new TriangleSetModel(sidesFirstElements);
            _firstElements.DisplayMode = PolygonDisplayMode.Solid;
            _firstElements.DrawingMode = DrawingMode.Normal;
            _firstElements.Color = Color.Violet;
            _firstElements.Init();

            _allElements = new TriangleSetModel(sidesAllElements);
            _allElements.DisplayMode = PolygonDisplayMode.Solid;
            _allElements.DrawingMode = DrawingMode.Normal;
            _allElements.Color = Color.Gold;
            _allElements.Init();
        }

        private List<Triangle> CreateQuad(Point3 p00, Point3 p01, Point3 p10, Point3 p11)
        {
            //\ first triangle p00, p10, p01
            var p2 = new Triangle(p00, p10, p01);
            // The second triangle shares the p01–p10 diagonal; with p00 = (0,0), p01 = (1,0), p10
            // = (0,1) and p11 = (1,1), both triangles run clockwise, so the quad has a single
            // winding.
            var p1 = new Triangle(p11, p01, p10);

            var t = new List<Triangle>() { p2, p1 };
            return t;
        }

        public void Render()
        {
            if (!Visible)
            {
                return;
            }

            if (_firstElements != null)
            {
                // The short segment is drawn before the rest, each part applying its own colour.
                _firstElements.Render();
            }

            if (_allElements != null)
            {
                _allElements.Render();
            }
        }
        #endregion // private
    }
}
