/*
 * Orientation renderer whose volume is swapped for an ErsatzRenderedVolume; the facet dictionary
 * is passed to the base.
 */
namespace VolumeDataSimpleRenderer3D
{
	public class ErsatzVolumeDataRendererWithOrientation : VolumeDataRendererWithOrientation
	{
		public ErsatzVolumeDataRendererWithOrientation(FacetDictionary dictionary = null)
			:
				base(dictionary)
		{
			_volume = new ErsatzRenderedVolume();
		}
	}
}
