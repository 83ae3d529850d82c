/*
 * Holds the text of the battery queries as string fields.
 */
namespace CommunicationShared.Constants
{
	public static class BatteryCommands
	{
        /// <summary>
        /// Each value is the literal query text, and multiword ones such as "AVERAGE CURRENT" keep
        /// their inner spaces.
        /// </summary>
        public static string GET_STATUS = "STATUS";
        public static string GET_SAFETY = "SAFETY";
        public static string GET_LEVEL = "LEVEL";
        public static string GET_AVERAGE_CURRENT = "AVERAGE CURRENT";
        public static string GET_REMAINING_CAPACITY = "REMAINING CAPACITY";
        public static string GET_REMAINING_CHARGING_TIME = "REMAINING CHARGING TIME";
        public static string GET_CHARGE_CAPACITY = "CHARGE CAPACITY";
        public static string GET_DESIGN_CAPACITY = "DESIGN CAPACITY";
        public static string GET_TEMPERATURE = "TEMPERATURE";
        
    }
}
