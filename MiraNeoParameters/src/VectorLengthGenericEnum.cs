/*
 * Generic vector lengths from 1024 to 4096; casting to int yields the length.
 */
namespace MiraNeoParameters
{
    public enum VectorLengthGenericEnum { LENGTH_1024 = 1024, LENGTH_2048 = 2048, LENGTH_4096 = 4096 };
}
