/*
 * Energy-boosting vector lengths up to 8192; each value equals its length.
 */
namespace MiraNeoParameters
{
    public enum VectorLengthEBoostingEnum { LENGTH_1024 = 1024, LENGTH_2048 = 2048, LENGTH_4096 = 4096, LENGTH_8192 = 8192 };
}
