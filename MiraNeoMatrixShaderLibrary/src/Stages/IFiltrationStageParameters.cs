/*
 * Declares three getter-only integer settings grouped for the filtration stage.
 */
namespace MiraNeoMatrixShaderLibrary.Stages
{
	public interface IFiltrationStageParameters
	{
		int GaussFilterAdcFrequency_Hz { get; }

		int GaussFilterUsFrequency_Hz { get; }

		int GaussFilterBandwidth_Hz { get; }
	}
}
