/*
 * Groups the image, wave, filtration, TGC and SAFT parameter interfaces into two composite
 * contracts. Both add a write-only InputOverflow flag, and the triangle variant also exposes
 * MatrixQuality.
 */
using MiraNeoMatrixCpuLibrary.Maths;

namespace MiraNeoMatrixCpuLibrary
{
    public interface IMatrixCpuFullContainer : IMatrixCpuImageParameters, IWaveMathCpuParameters,
        IFiltrationMathCpuParameters, ITgcMathCpuParameters, ISaftMathCpuParameters
    {
        bool InputOverflow { set; }

    }

    public interface IMatrixCpuImageParameters
    {
        int ImageWidth { get; }
        int ImageHeight { get; }
        int ImageCount { get; }
    }

    public interface IMatrixCpuTriangleContainer : IMatrixCpuImageParameters, IWaveMathCpuParameters,
        IFiltrationMathCpuParameters, ITgcMathCpuParameters, ISaftMathCpuParameters
    {
        bool InputOverflow { set; }
        int MatrixQuality { get; }

    }
}
