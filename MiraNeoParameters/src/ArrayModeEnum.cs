/*
 * Names the two array modes, LINEAR and MATRIX, numbered 0 and 1.
 */
namespace MiraNeoParameters
{
    public enum ArrayModeEnum
    {
        LINEAR,
        MATRIX
    }
}
