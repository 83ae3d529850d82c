using System.Collections.Generic;
using System.Linq;
using MathLib;
using ViewOpenTK.Model3D;


namespace ViewOpenTK
{
    /// <summary>
    /// Basic class for classes representing the instance of a open GL scene
    /// </summary>
    public abstract class SceneControllerBase : ISceneController, System.IDisposable
    {
        protected PickingMode _pickingMode;
        private MouseReactionEnum _mouseReaction;
        private IModelIdPool _ModelIdPool;
        private Dictionary<int, IModel> _Models;
        private BoundingBox _SceneBoundingBox;
        protected List<IModel> RenderableObjects;

        public abstract DrawingMode PickingType { get; set; }
        public abstract bool ApplyPicking(uint selectedObjectId);

        public abstract bool ApplyPicking(uint selectedObjectId, int mouseX, int mouseY);

        public PickingMode PickingMode
        {
            get { return _pickingMode; }
            set { _pickingMode = value; }
        }

        protected SceneControllerBase()
        {
            RenderableObjects = new List<IModel>();
            _ModelIdPool = new ModelIdPoolIncrement();
            _mouseReaction = MouseReactionEnum.Interaction;
            PickingMode = PickingMode.None;
            _Models = new Dictionary<int, IModel>();
            _SceneBoundingBox = new BoundingBox(100);
        }


        #region Disposeable implementation
        public void Dispose()
        {
            // Clean is skipped when no pool is present, since it enumerates the pool's used ids.
            if (_ModelIdPool != null)
            {
                Clean();
                _ModelIdPool.Dispose();
            }
        }
        #endregion

        #region Model management implementation
        /// <summary>
        /// Each model is stored in both RenderableObjects and _Models, and ModelsCount checks that
        /// the two stay the same size. The same model added twice gets two ids.
        /// </summary>
        public int AddModel(IModel model)
        {
            int modelId = _ModelIdPool.GetId();
            RenderableObjects.Add(model);
            _Models.Add(modelId, model);
            return modelId;
        }

        public IModel GetModel(int modelId)
        {
            return GetModel_Int(modelId);
        }

        public void RemoveModel(int modelId)
        {
            // An unknown id gives a null model. Remove then does nothing and Dispose is skipped,
            // but the id is still handed back to the pool.
            IModel model = GetModel_Int(modelId);
            RenderableObjects.Remove(model);
            _Models.Remove(modelId);
            _ModelIdPool.RemoveId(modelId);
            if (model != null)
                model.Dispose();
        }

        private IModel GetModel_Int(int modelId)
        {
            IModel model = null;
            _Models.TryGetValue(modelId, out model);
            return model;
        }

        public void Clean()
        {
            if (_ModelIdPool == null)
                return;
            // The ids are copied with ToList first, because RemoveModel releases ids from the pool
            // while the loop would still be enumerating them.
            foreach (int id in _ModelIdPool.GetUsedIds().ToList())
                RemoveModel(id);
        }

        public List<IModel> GetModelsOrderedByColor()
        {
            // Models are ordered by alpha with the most opaque first. This lets transparent models
            // be drawn after opaque ones. The returned list is a new copy.
            return RenderableObjects.OrderByDescending(o => o.Color.A).ToList();
        }
        #endregion

        public ViewControl ParentControl { get; set; }
        public BoundingBox GetSceneBoundingBox()
        {
            // The box is recomputed on every call and cached in _SceneBoundingBox.
            return _SceneBoundingBox = ComputeSceneBoundingBox();
        }

        public MouseReactionEnum MouseReaction
        {
            get { return _mouseReaction; }
            set { _mouseReaction = value; }
        }

        public bool IsInteraction
        {
            get { return _mouseReaction == MouseReactionEnum.Interaction; }
        }

        public TriangleSetModel CurrentPickableObject { get; set; }

        public int ModelsCount
        {
            get
            {
                // The list and the dictionary are only changed together in AddModel and
                // RemoveModel, so differing counts mean they have drifted apart.
                if ((RenderableObjects != null) && (_Models != null) && (RenderableObjects.Count != _Models.Count))
                    throw new System.Exception("SceneControllerBase: discriptancy in amount of models.");
                return (RenderableObjects == null) ? 0 : RenderableObjects.Count;
            }
        }

        private BoundingBox ComputeSceneBoundingBox()
        {
            // With no models a default box is returned, so callers always get a box to work with.
            if (this.ModelsCount == 0)
                return new BoundingBox(100);
            BoundingBox box = this.RenderableObjects[0].BoundingBox;
            Point3 min = box.Min.ToPoint();
            Point3 max = box.Max.ToPoint();
            for (int index = 1; index < this.ModelsCount; ++index)
            {
                BoundingBox boundingBox = this.RenderableObjects[index].BoundingBox;
                Vector3 vector3_1 = boundingBox.Min;
                Vector3 vector3_2 = boundingBox.Max;
                // Both corners are compared on every axis, so the union stays correct even if a
                // box's Min and Max are swapped.
                min.X = System.Math.Min(min.X, vector3_1.X);
                min.X = System.Math.Min(min.X, vector3_2.X);
                min.Y = System.Math.Min(min.Y, vector3_1.Y);
                min.Y = System.Math.Min(min.Y, vector3_2.Y);
                min.Z = System.Math.Min(min.Z, vector3_1.Z);
                min.Z = System.Math.Min(min.Z, vector3_2.Z);
                max.X = System.Math.Max(max.X, vector3_1.X);
                max.X = System.Math.Max(max.X, vector3_2.X);
                max.Y = System.Math.Max(max.Y, vector3_1.Y);
                max.Y = System.Math.Max(max.Y, vector3_2.Y);
                max.Z = System.Math.Max(max.Z, vector3_1.Z);
                max.Z = System.Math.Max(max.Z, vector3_2.Z);
            }
            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Reports a hit only for a real id (not UInt32.MaxValue) while in one of the selection
        /// modes. The selection list is not changed.
        /// </summary>
        protected bool PickObjectOnModel(uint selectedPoint)
        {
            bool hitOnModel = false;
            if (selectedPoint != System.UInt32.MaxValue)
            {
                if ((MouseReaction == MouseReactionEnum.SelectionMulti) || (MouseReaction == MouseReactionEnum.SelectionSingle))
                    hitOnModel = true;
            }
            else
                hitOnModel = false;
            return hitOnModel;
        }

        /// <summary>
        /// Manage selected ID in selectedObjectIds list ans returns if selectedPoint is among them
        /// </summary>
        /// <param name="selectedObjectIds">The list of selected object ids</param>
        /// <param name="selectedPoint">The selected point </param>
        /// <returns><see cref="bool">False</see> if the object is not on model, otherwise <see cref="bool">True</see> </returns>
        protected bool PickObjectOnModel(IList<uint> selectedObjectIds, uint selectedPoint)
        {
            bool hitOnModel = false;
            if (selectedPoint != System.UInt32.MaxValue)
            {
                if (MouseReaction == MouseReactionEnum.SelectionMulti)
                {
                    if (selectedObjectIds.Contains(selectedPoint))
                        selectedObjectIds.Remove(selectedPoint);
                    else
                        selectedObjectIds.Add(selectedPoint);
                    hitOnModel = true;
                }
                else if (MouseReaction == MouseReactionEnum.SelectionSingle)
                {
                    selectedObjectIds.Clear();
                    selectedObjectIds.Add(selectedPoint);
                    hitOnModel = true;
                }
            }
            else if (MouseReaction != MouseReactionEnum.SelectionMulti)
            {
                selectedObjectIds.Clear();
                hitOnModel = true;
            }
            return hitOnModel;
        }

        /// <summary>
        /// Projects a screen pixel onto a triangle plane and return the x y z coordinates
        /// The P1 P2 P3 points must be in the same order as the triangle vertexes
        /// The function intersects the screen line from the mouse point through P1 with the projected side P2P3,
        /// projects this intersection point on the triangle side P2P3
        /// then projects the mouse point on the line between P1 and that point
        /// </summary>
        /// <param name="tri">The triangle to look for the picked point</param>
        /// <param name="mouseX">X component of the clicked pixel</param>
        /// <param name="mouseY">Y component of the clicked pixel</param>
        /// <returns>Point in the triangle in 3D coordinates</returns>
        protected Point3 PickPointInTriangle(Triangle tri, int mouseX, int mouseY)
        {
            Point2 m = new Point2(mouseX, mouseY);

            // Projection triangle P1 P2 P3 on the screen
            Point3 P1 = tri.Vertices[0];
            Point3 P2 = tri.Vertices[1];
            Point3 P3 = tri.Vertices[2];
            double X, Y;
            ParentControl.Projection(P1.X, P1.Y, P1.Z, out X, out Y);
            Point2 p1 = new Point2((int)X, (int)Y);
            ParentControl.Projection(P2.X, P2.Y, P2.Z, out X, out Y);
            Point2 p2 = new Point2((int)X, (int)Y);
            ParentControl.Projection(P3.X, P3.Y, P3.Z, out X, out Y);
            Point2 p3 = new Point2((int)X, (int)Y);

            // No triangle in 2D
            if ((p1 == p2) || (p2 == p3) || (p3 == p1))
            {
                // Not a 2D triangle but a 2D line or a 2D point
                if ((p1 == p2) && (p2 == p3) && (p3 == p1))
                    return new Point3((P1.X + P2.X + P3.X) / 3.0, (P1.Y + P2.Y + P3.Y) / 3.0, (P1.Z + P2.Z + P3.Z) / 3.0);

                Point2 p, p1p2;
                Point3 P, P1P2;

                p = null; p1p2 = null; P = null; P1P2 = null;
                // The two coinciding vertices are replaced by their world midpoint. The click is
                // then placed along the segment from the remaining vertex to that midpoint.
                if (p1 == p2)
                {
                    p = p3; p1p2 = p1; P = P3; P1P2 = new Point3((P1.X + P2.X) / 2.0, (P1.Y + P2.Y) / 2.0, (P1.Z + P2.Z) / 2.0);
                }
                if (p2 == p3)
                {
                    p = p1; p1p2 = p2; P = P1; P1P2 = new Point3((P2.X + P3.X) / 2.0, (P2.Y + P3.Y) / 2.0, (P2.Z + P3.Z) / 2.0);
                }
                if (p3 == p1)
                {
                    p = p2; p1p2 = p3; P = P2; P1P2 = new Point3((P3.X + P1.X) / 2.0, (P3.Y + P1.Y) / 2.0, (P3.Z + P1.Z) / 2.0);
                }

                return ProjectPointOnLineFromScreenToWorld(p, p1p2, m, P, P1P2);
            }

            Line2 l13 = new Line2(m, p1); // line from mouse point to P1
            Line2 l23 = new Line2(p2, p3); // line from P2 to P3

            // Find the 2D intersaction 
            Point2 I = Line2.Intersection(l13, l23);

            Point3 I2 = ProjectPointOnLineFromScreenToWorld(p2, p3, I, P2, P3);
            return ProjectPointOnLineFromScreenToWorld(p1, I, m, P1, I2);
        }

        /// <summary>
        /// Projects a point from screen to world coordinates
        /// </summary>
        private Point3 ProjectPointOnLineFromScreenToWorld(Point2 p1, Point2 p2, Point2 m, Point3 P1, Point3 P2)
        {
            // The screen ratio |p1m|/|p1p2| is applied to the world length |P1P2|. For example, a
            // click 10 px along a 40 px segment whose world length is 8 gives 2 world units from
            // P1. If p1 equals p2, the divisor is zero.
            double lengthFactor = Point2.Distance(p1, m) / Point2.Distance(p1, p2) * Point3.Distance(P1, P2);
            Vector3 v = new Vector3(P1, P2);
            v.Normalize();

            return P1 + v * lengthFactor;
        }
    }

}
