namespace MiraNeoExperimentalMode
{
    /// <summary>
    /// How a point of the LAUS stretch is shown: the transmitter, the receiver, a point the
    /// receiver has already passed, or none of these.
    /// </summary>
    public enum PositionStateEnum { None, Tx, Rx, Done }
}
