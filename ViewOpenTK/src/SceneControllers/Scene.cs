/*
 * Scene controller whose picking acts only in vertex mode. There it passes the picked id and the
 * current pickable object's selected point ids to PickObjectOnModel, which requires that object to
 * be an StlModel; every other mode reports no pick.
 */
namespace ViewOpenTK.SceneControllers
{
    using Model3D;

    public class Scene : SceneControllerBase
    {
        #region Properties (1)

        public override DrawingMode PickingType
        {
            get { return _PickingType; }
            set { _PickingType = value; }
        }

        #endregion Properties

        private DrawingMode _PickingType;

        #region Methods (2)

        // Public Methods (2) 

        public override bool ApplyPicking(uint selectedObjectId)
        {
            bool picked = false;
            if (_pickingMode == PickingMode.Vertex)
            {
                // The cast throws if the current pickable object is not an StlModel.
                picked = PickObjectOnModel(((StlModel)CurrentPickableObject).SelectedPointIds, selectedObjectId);
            }
            
            return picked;
        }

        public override bool ApplyPicking(uint selectedObjectId, int mouseX, int mouseY)
        {
            // Mouse coordinates are ignored; only the object id decides the pick.
            return ApplyPicking(selectedObjectId);
        }

        #endregion Methods
    }
}
