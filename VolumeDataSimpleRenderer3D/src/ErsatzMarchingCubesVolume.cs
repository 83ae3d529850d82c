/*
 * Marching-cubes volume whose sampled values are the base value times _gain, rounded and clamped
 * to the 0–65535 range of a UInt16.
 */
using System;
using OpenTK;

namespace VolumeDataSimpleRenderer3D
{
	public class ErsatzMarchingCubesVolume : MarchingCubesVolume
	{
		public ErsatzMarchingCubesVolume(CubesImage image, BoundingBox bb)
			:
				base(image, bb)
		{
		}

		protected override UInt16 GetDataValue(int x, int y, int z)
		{
			var value = (UInt16)(Math.Round(MathHelper.Clamp(base.GetDataValue(x, y, z) * _gain, 0f, 65535f)));
			return value;
		}

	}
}
