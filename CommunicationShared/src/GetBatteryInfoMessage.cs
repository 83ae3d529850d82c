/*
 * Message of type GetBatteryInfo that carries nothing beyond its type.
 */
namespace CommunicationShared
{
  public class GetBatteryInfoMessage : Message
  {
    public GetBatteryInfoMessage() : base(MessageType.GetBatteryInfo)
    {

    }
  }
}
