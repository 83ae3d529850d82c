/*
 * Gathers the image parameters and the wave, filtration, TGC and SAFT stage parameters into one
 * type, plus a write-only input overflow flag.
 */
using OpenTK.Graphics.OpenGL;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary
{
    public interface IMatrixFullContainer :
        IMatrixImageParameters,
        Stages.IWaveStageParameters,
        Stages.IFiltrationStageParameters,
        Stages.ITgcStageParameters,
        Stages.ISaftStageParameters
    {
        bool InputOverflow { set; }
    }
}
