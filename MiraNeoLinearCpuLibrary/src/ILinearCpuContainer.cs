/*
 * Combines the image, wave-elimination, filtration, TGC, SAFT and smoothing parameter interfaces
 * into one read-only contract, and adds a write-only InputOverflow flag.
 */
using MiraNeoLinearCpuLibrary.Maths;

namespace MiraNeoLinearCpuLibrary
{
    public interface ILinearCpuContainer: ILinearCpuImageParameters,
        IWaveEMathCpuParameters,
        IFiltrationMathCpuParameters,
        ITgcMathCpuParameters,
        ISaftMathCpuParameters,
        ISmoothingMathCpuParameters
    {
        bool InputOverflow { set; }
    }
}
