/*
 * Exposes a single read-only setting, the smoothing kernel size.
 */
namespace MiraNeoLinearCpuLibrary.Maths
{
    public interface ISmoothingMathCpuParameters
    {
        int SmoothingKernelSize { get; }
    }
}
