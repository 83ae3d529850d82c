/*
 * Builds a slice slider and a begin/end gate slider for each of the X, Y and Z axes from the
 * parameter items passed in, and exposes each controller's view model for binding. The six
 * controllers are created once in the constructor and kept for the object's lifetime. Each one
 * subscribes to its own items' events, so this class keeps no state beyond the six references.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class SliderController
    {
        #region MVC
        protected SliderSliceController _controllerSliceX;
        protected SliderSliceController _controllerSliceY;
        protected SliderSliceController _controllerSliceZ;

        protected SliderGateController _controllerGateX;
        protected SliderGateController _controllerGateY;
        protected SliderGateController _controllerGateZ;
        #endregion MVC

        #region Init
        public SliderController(
            SliceIndexItem sliceX, SliceIndexItem sliceY, SliceIndexItem sliceZ,
            GateBeginIndexItem gateXBegin, GateEndIndexItem gateXEnd,
            GateBeginIndexItem gateYBegin, GateEndIndexItem gateYEnd,
            GateBeginIndexItem gateZBegin, GateEndIndexItem gateZEnd)
        {
            _controllerSliceX = new SliderSliceController(sliceX);
            _controllerSliceY = new SliderSliceController(sliceY);
            _controllerSliceZ = new SliderSliceController(sliceZ);

            // Each gate controller pairs a begin item with the end item of the same axis. When
            // either runner is dragged, the controller moves the other item's limit from that
            // runner's new index.
            _controllerGateX = new SliderGateController(gateXBegin, gateXEnd);
            _controllerGateY = new SliderGateController(gateYBegin, gateYEnd);
            _controllerGateZ = new SliderGateController(gateZBegin, gateZEnd);
        }


        /// <summary>
        /// Each getter returns the controller's ViewModel as the base type, so bindings see only
        /// the shared members.
        /// </summary>
        public WPFShared.ViewModelBase ViewModelSliceX { get { return _controllerSliceX.ViewModel; } }
        public WPFShared.ViewModelBase ViewModelSliceY { get { return _controllerSliceY.ViewModel; } }
        public WPFShared.ViewModelBase ViewModelSliceZ { get { return _controllerSliceZ.ViewModel; } }

        public WPFShared.ViewModelBase ViewModelGateX { get { return _controllerGateX.ViewModel; } }
        public WPFShared.ViewModelBase ViewModelGateY { get { return _controllerGateY.ViewModel; } }
        public WPFShared.ViewModelBase ViewModelGateZ { get { return _controllerGateZ.ViewModel; } }
        #endregion Init
    }
}
