/*
 * Gives the shared 2D message handling a VolumeDataBscanRenderingContext, which CreateOTK3DContext
 * creates and stores in the inherited _context.
 */
using Rules;

using RenderingEngine;
using OpenTKBasedRenderer3D;

using ColorTables;

namespace VolumeViewControlLibrary
{
    public class VolumeDataBscanRenderingEngine : VolumeData2DRenderingEngine
    {

        #region PRIVATE VARIABLES

 		#endregion

		#region PROTECTED OVERRIDES

		protected override IRenderingContextDataOTK3D CreateOTK3DContext()
		{
			return _context = new VolumeDataBscanRenderingContext();
		}

		#endregion
	}
}
