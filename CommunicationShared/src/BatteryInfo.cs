/*
 * Holds one reading of battery values as plain integers: Status covers the whole, and every other
 * quantity comes as a Left and a Right field. No code here checks or converts the values.
 */
namespace CommunicationShared 
{
    public class BatteryInfo
    {
        public int Status;
        public int ConditionLeft;
        public int ConditionRight;
        public int SafetyLeft;
        public int SafetyRight;
        public int LevelLeft;
        public int LevelRight;
        public int CurrentLeft;
        public int CurrentRight;
        public int RemainingCapacityLeft;
        public int RemainingCapacityRight;
        public int ChargingTimeLeft;
        public int ChargingTimeRight;
        public int ChargeCapacityLeft;
        public int ChargeCapacityRight;
        public int DesignCapacityLeft;
        public int DesignCapacityRight;
        public int TemperatureLeft;
        public int TemperatureRight;
    }
}
