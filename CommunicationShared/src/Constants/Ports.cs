/*
 * Port numbers for the command, data, button, battery and identity connections to a device.
 */
namespace CommunicationShared.Constants
{
    public static class Ports
    {
        public static ushort COMMAND_PORT = 2757;
        public static ushort DATA_PORT = 2758;
        public static ushort BUTTON_PORT = 2759;
        public static ushort BATTERY_PORT = 2760;

        public static ushort IDENTITY_PORT = 2755;
    }
}
