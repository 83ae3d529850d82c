/*
 * Read-only image width and height for the linear CPU pipeline.
 */
namespace MiraNeoLinearCpuLibrary
{
    public interface ILinearCpuImageParameters
    {
        int ImageWidth { get; }
        int ImageHeight { get; }
    }
}
