/*
 * Marks whether the single metrology gate is involved; None is zero.
 */
namespace MiraNeoParameters
{
    public enum MetrologyGateInteractionEnum { None = 0, Gate = 1 }
}
