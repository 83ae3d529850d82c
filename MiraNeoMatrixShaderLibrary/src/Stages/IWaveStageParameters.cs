/*
 * Declares getter-only wave stage settings: one boolean switch and three integers.
 */
namespace MiraNeoMatrixShaderLibrary.Stages
{
	public interface IWaveStageParameters
	{
		bool WaveUseSWCompensation { get; }

		int WaveADCFrequency_Hz { get; }

		int WaveSpeed { get; }

		int WaveDelay { get; }
	}
}
