/*
 * Exposes a single read-only integer, the smoothing kernel size.
 */
namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public interface ISmoothingStageParameters
    {
        int SmoothingKernelSize { get; }
    }
}
