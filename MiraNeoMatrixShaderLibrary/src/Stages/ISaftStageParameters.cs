/*
 * Declares getter-only settings for the Saft stage: five floats, one flag and one integer length.
 */
namespace MiraNeoMatrixShaderLibrary.Stages
{
	public interface ISaftStageParameters
	{
		float SaftHeight_mm { get; }

		float SaftLeft_mm { get; }

		float SaftDelay { get; }

		float SaftSpeed { get; }

		float SaftADCFrequency_Hz { get; }

		bool SaftCrackDetection { get; }

		int SaftSignalLength { get; }
	}
}
