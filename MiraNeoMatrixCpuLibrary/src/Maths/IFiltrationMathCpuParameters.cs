/*
 * Read-only Gauss filter settings in hertz: ADC frequency, GaussFilterUsFrequency_Hz and
 * bandwidth.
 */
namespace MiraNeoMatrixCpuLibrary.Maths
{
    public interface IFiltrationMathCpuParameters
    {
        int GaussFilterAdcFrequency_Hz { get; }
        int GaussFilterUsFrequency_Hz { get; }
        int GaussFilterBandwidth_Hz { get; }
    }
}
