/*
 * Hub message carrying an access point's validity and identity strings. The subclass presets the
 * status to GeneralInvalid and sets every string to null.
 */
namespace MiraNeoDiagnostics
{
    public class EventAccessPointStatus
    {
        public EDeviceValidStatus IsValid { get; set; }

        public string IP { get; set; }

        public string MAC { get; set; }

        public string SN { get; set; }

        public string Version { get; set; }
    }

    public class EventAccessPointStatusNullDevice : EventAccessPointStatus
    {
        public EventAccessPointStatusNullDevice() : base()
        {
            IsValid = EDeviceValidStatus.GeneralInvalid;
            IP = null;
            MAC = null;
            SN = null;
            Version = null;
        }
    }
}
