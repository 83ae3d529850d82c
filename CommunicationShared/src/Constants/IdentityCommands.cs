/*
 * Text constants for the blink, serial number, MAC address and version commands.
 */
namespace CommunicationShared.Constants
{
	public static class IdentityCommands
	{
        public static string SET_BLINK = "BLINK";
        public static string GET_SERIAL = "SERIAL";
        public static string GET_MAC = "MAC";
        public static string GET_VERSION = "VERSION";
    }
}
