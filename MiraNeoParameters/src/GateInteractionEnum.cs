/*
 * Names which of two gates, if any, is involved; None is zero.
 */
namespace MiraNeoParameters
{
    public enum GateInteractionEnum { None = 0, Gate1 = 1, Gate2 = 2 }
}
