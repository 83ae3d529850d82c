namespace CommunicationShared
{
    /// <summary>
    /// Unknown is zero and is therefore the default value.
    /// </summary>
    public enum AccessPointStatus
    {
        Unknown = 0,
        Started = 1,
        Stopped = 2
    }
}
