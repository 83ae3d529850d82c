namespace MiraNeoDiagnostics
{
    /// <summary>
    /// Result of checking a device before connecting, as published in EventAccessPointStatus.
    /// </summary>
    public enum EDeviceValidStatus
    {
        Valid,
        NotFound,
        NotSupportedVersion,
        UnexpectedError,
        GeneralInvalid,
        /// <summary>
        /// The firmware is older than the supported one: the name the desktop's warning reads for
        /// what the version check reports as NotSupportedVersion.
        /// </summary>
        FirmwareExpired = NotSupportedVersion
    }
}
