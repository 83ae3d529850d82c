namespace CommunicationShared
{
    /// <summary>
    /// Unknown is zero and is therefore the default value.
    /// </summary>
    public enum AccessPointStatus
    {
        Unknown = 0,
        Started = 1,
        Stopped = 2,
        InProgress = 3,

        // Other names the callers use for the started and the stopped state.
        On = Started,
        Running = Started,
        Off = Stopped,
        NotRunning = Stopped
    }
}
