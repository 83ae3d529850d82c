/*
 * Three A-scan representations, HF, RF and ENVELOPE, numbered 0 to 2.
 */
namespace MiraNeoParameters
{
    public enum AscanRepresentationEnum
    {
        HF,
        RF,
        ENVELOPE
    }
}
