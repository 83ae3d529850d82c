/*
 * Integer codes 1 to 5 for the master and slave connection layouts.
 */
namespace CommunicationShared.Constants
{
	public static class ConnectionConfigurations
	{
        public const int MASTER_8x4 = 1;
        public const int MASTER_16x4 = 2;
        public const int MASTER_8x8 = 3;
        public const int SLAVE_16x4 = 4;
        public const int SLAVE_8x8 = 5;
    }
}
