/*
 * Combines image dimensions and four stage parameter sets into one contract.
 */
using MiraNeoMatrixShaderLibrary.Stages;

namespace MiraNeoMatrixShaderLibrary
{
	public interface IMatrixImageParameters
	{
		int ImageWidth{ get; }

		int ImageHeight{ get; }

		int ImageCount { get; }
	}

	public interface IMatrixTriangleContainer: IMatrixImageParameters, IWaveStageParameters, IFiltrationStageParameters, ITgcStageParameters, ISaftStageParameters
	{
		/// <summary>
		/// Setter only, so the interface gives no way to read this flag back.
		/// </summary>
		bool InputOverflow { set; }

		int MatrixQuality { get; }
	}
}
