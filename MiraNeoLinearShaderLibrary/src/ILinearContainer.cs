/*
 * Gathers image size and every linear stage's parameter interface into one contract, plus a
 * write-only InputOverflow flag.
 */
using MiraNeoLinearShaderLibrary.LinearStages;

namespace MiraNeoLinearShaderLibrary
{
    public interface ILinearContainer :
        ILinearImageParameters,
        IWaveEStageParameters,
        IFiltrationStageParameters,
        ITgcStageParameters,
        ISaftStageParameters,
        ISmoothingStageParameters
    {
        bool InputOverflow { set; }
    }
}
