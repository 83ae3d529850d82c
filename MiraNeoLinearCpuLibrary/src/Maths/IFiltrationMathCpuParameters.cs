/*
 * Gauss filter settings as integer hertz values: ADC frequency, Us frequency and bandwidth.
 */
namespace MiraNeoLinearCpuLibrary.Maths
{
    public interface IFiltrationMathCpuParameters
    {
        int GaussFilterAdcFrequency_Hz { get; }
        int GaussFilterUsFrequency_Hz { get; }
        int GaussFilterBandwidth_Hz { get; }
    }
}
