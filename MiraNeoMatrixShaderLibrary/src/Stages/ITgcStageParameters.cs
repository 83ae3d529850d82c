/*
 * Declares getter-only TGC stage settings: two integers and one float.
 */
namespace MiraNeoMatrixShaderLibrary.Stages
{
	public interface ITgcStageParameters
	{
		int TGCAdcFrequency_Hz { get; }

		float TGC { get; }

		int TGCDelay { get; }
	}
}
