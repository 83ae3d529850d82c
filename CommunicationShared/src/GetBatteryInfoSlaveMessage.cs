/*
 * Message of type GetBatteryInfoSlave that carries nothing beyond its type.
 */
namespace CommunicationShared
{
  public class GetBatteryInfoSlaveMessage : Message
  {
    public GetBatteryInfoSlaveMessage() : base(MessageType.GetBatteryInfoSlave)
    {

    }
  }
}
