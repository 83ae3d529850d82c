/*
 * Read-only Gauss filter settings, given as three integer values in hertz.
 */
namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public interface IFiltrationStageParameters
    {
        int GaussFilterAdcFrequency_Hz { get; }
        int GaussFilterUsFrequency_Hz { get; }
        int GaussFilterBandwidth_Hz { get; }
    }
}
