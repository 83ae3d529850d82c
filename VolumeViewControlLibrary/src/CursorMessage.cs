using System;
using RenderingEngine;
using WPFShared;

namespace VolumeViewControlLibrary
{
    /// <summary>
    /// A message to change the rendering mode of the 3D rendering view
    /// </summary>
    public class ChangeViewModeMessage : Message
    {
        public enum ViewModeEnum
        {
            MIP,
            TEXTURE,
            ISO,
            SLICES
        }
        /// <summary>
        /// Which 3D render mode the receiving view should switch to.
        /// </summary>
        public ViewModeEnum ViewMode;

    }

    /// <summary>
    /// A message to Show or hide the volume bounding box for the 3D rendering view
    /// </summary>
    public class ShowVolumeBoundingBoxMessage : Message
    {
        /// <summary>
        /// True shows the bounding box, false hides it.
        /// </summary>
        public Boolean Show;
    }

    /// <summary>
    /// A message to Show or hide the navigation icon for 3D rendering view
    /// </summary>
    public class ShowNavigatorMessage : Message
    {
        public Boolean Show;
    }

    /// <summary>
    /// A message to switch application that use all gates or not in rendering
    /// </summary>
    public class UseAllGates : Message
    {
        /// <summary>
        /// True turns on use of all gates in rendering.
        /// </summary>
        public Boolean Use;
    }
}
