/*
 * Ortho renderer for one view side whose volume is swapped for an ErsatzRenderedVolume.
 */
namespace VolumeDataSimpleRenderer3D
{
	public class ErsatzVolumeDataOrthoRendering : VolumeDataOrthoRendering
	{
		public ErsatzVolumeDataOrthoRendering(ViewSideEnum viewSide = ViewSideEnum.X)
			:
				base(viewSide)
		{
			_volume = new ErsatzRenderedVolume();
		}
	}
}
