/*
 * Exposes read-only image dimensions, width and height, as integers.
 */
using MiraNeoLinearShaderLibrary.LinearStages;

namespace MiraNeoLinearShaderLibrary
{
    public interface ILinearImageParameters
    {
        int ImageWidth { get; }
        int ImageHeight { get; }
    }
}
