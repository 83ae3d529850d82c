/*
 * Wraps a triangle mesh with selection state, a flag for collision, and bounds computed from its
 * facets. Drawing is left to the TriangleSetModel base class. Selection is kept as triangle ids,
 * which SelectedFacets turns back into triangles from Facets. The bounding box is worked out again
 * each time it is read, and the same pass also updates the inherited VertexMin and VertexMax
 * arrays.
 */
using MathLib;
using System;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using System.Linq;
using ViewOpenTK.Utils;
using FramePoint;
using ColorTables;


namespace ViewOpenTK.Model3D
{
    public class StlModel : TriangleSetModel
    {
        //collision state
        bool _IsCollided;
        BoundingBox _BoundingBox;
        #region Properties
        /// <summary>
        /// User selected triangle ids 
        /// </summary>
        public List<uint> SelectedTriangles
        {
            // Shares its backing list with SelectedTriangleIds, so a list set through either
            // property is seen by both.
            get { return _selectedTriangles; } set { _selectedTriangles = value; }
        }
        /// <summary>
        /// find closest select point position 
        /// </summary>
        public ObservableCollection<uint> SelectedPointIds
        {
            get { return _selectedPointsIds; } set { _selectedPointsIds = value; }
        }

        /// <summary>
        /// Triangle facet list after applying transformations
        /// </summary>
        public List<MathLib.Triangle> TransformedTriangles { get; set; }
        #endregion

        #region members

        //selected triangles from native stl 
        private List<uint> _selectedTriangles = new List<uint>();
        //selected map info
        private ObservableCollection<uint> _selectedPointsIds = new ObservableCollection<uint>();

        private System.Drawing.Color _NormalColor = System.Drawing.Color.FromArgb(0xFF, System.Drawing.Color.LightGray);
        #endregion

        public StlModel() { }
        public StlModel(List<MathLib.Triangle> facets) : base(facets) { }

        #region Overrides

        public override Frame Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // When both the old and new frames are non-null and equal, the base setter is
                // skipped. The base setter runs only for a frame that differs, or when either side
                // is null.
                if (base.Position != null && value != null && base.Position.Equals(value))
                    return;
                base.Position = value;
            }
        }
        #endregion
        #region properties
        public bool IsCollided
        {
            get { return _IsCollided; }
            set
            { _IsCollided = value; }
        }

        public BoundingBox BoundingBox
        {
            get
            {
                // Every read recomputes the box from all facets and overwrites any value set
                // through the setter.
                _BoundingBox = GetBoundingBox();
                return _BoundingBox;
            }
            set
            {
                _BoundingBox = value;
            }
        }

        public List<uint> SelectedTriangleIds
        {
            get { return _selectedTriangles; }
            set
            {
                _selectedTriangles = value;
            }
        }
        #endregion

        #region Publics

        /// <summary>
        /// Selected triangles
        /// </summary>
        /// <returns>return an empty list if has no triangle selected</returns>
        public List<MathLib.Triangle> SelectedFacets()
        {
            var facets = new List<MathLib.Triangle>();
            // Each id is treated as a position in Facets. The result keeps the order of the
            // selection list and includes duplicates.
            for (var i = 0; i < _selectedTriangles.Count; i++)
            {
                var triangle = Facets[(int)_selectedTriangles[i]];
                facets.Add(triangle);
            }
            return facets;
        }

        public Color NormalColor
        {
            get { return _NormalColor; }
            set
            {
                _NormalColor = value;
            }
        }
        #endregion

        #region Protected

        protected override void RenderModel()
        {
            base.RenderModel();
        }
        protected override BoundingBox GetBoundingBox()
        {
            // Starts with an inverted box so the first facet sets both bounds. With no facets, the
            // box stays inverted: its min is double.MaxValue and its max is double.MinValue.
            var bd = new BoundingBox(new Point3(double.MaxValue), new Point3(double.MinValue));
            foreach (var triangle in Facets)
            {
                bd.Min.X = Math.Min(bd.Min.X, triangle.BoundingBox.Min.X);
                bd.Min.Y = Math.Min(bd.Min.Y, triangle.BoundingBox.Min.Y);
                bd.Min.Z = Math.Min(bd.Min.Z, triangle.BoundingBox.Min.Z);

                bd.Max.X = Math.Max(bd.Max.X, triangle.BoundingBox.Max.X);
                bd.Max.Y = Math.Max(bd.Max.Y, triangle.BoundingBox.Max.Y);
                bd.Max.Z = Math.Max(bd.Max.Z, triangle.BoundingBox.Max.Z);
            }
            // Writes the computed bounds into the inherited min and max arrays, so reading
            // BoundingBox also refreshes them.
            VertexMin[0] = bd.Min.X;
            VertexMin[1] = bd.Min.Y;
            VertexMin[2] = bd.Min.Z;
            VertexMax[0] = bd.Max.X;
            VertexMax[1] = bd.Max.Y;
            VertexMax[2] = bd.Max.Z;
            return bd;
        }


        public static BoundingBox GenerateBoundingBox(IList<Point3> vertices)
        {
            // Same inverted start as above, but with float limits. Each axis of each vertex is
            // checked on its own, so min and max can come from different vertices. An empty list
            // returns the inverted box.
            var bd = new BoundingBox(new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), new Vector3(float.MinValue, float.MinValue, float.MinValue));
            foreach (var vertex in vertices)
            {
                for (var i = 0; i < 3; i++)
                {
                    if (vertex[i] < bd.Min[i])
                    {
                        bd.Min[i] = vertex[i];
                    }

                    if (vertex[i] > bd.Max[i])
                    {
                        bd.Max[i] = vertex[i];
                    }
                }
            }
            return bd;
        }

        #endregion
    }
}
