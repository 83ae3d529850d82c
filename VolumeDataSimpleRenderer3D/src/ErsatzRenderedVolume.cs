/*
 * Rendered volume whose factory methods build the ersatz raycast and marching-cubes variants from
 * the inherited image, mode, cubes image and bounding box.
 */
namespace VolumeDataSimpleRenderer3D
{
	public class ErsatzRenderedVolume : RenderedVolume
	{
		public ErsatzRenderedVolume()
		{
		}

        protected override RaycastVolume CreateRaycastVolume()
        {
            return new ErsatzRaycastVolume(_image, _mode, _boundingBox);
        }

        protected override MarchingCubesVolume CreatreMarchingCubesVolume()
        {
            return new ErsatzMarchingCubesVolume(_cubesImage, _boundingBox);
        }
	}
}
