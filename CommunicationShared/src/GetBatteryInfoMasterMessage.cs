/*
 * Message of type GetBatteryInfoMaster that carries nothing beyond its type.
 */
namespace CommunicationShared
{
  public class GetBatteryInfoMasterMessage : Message
  {
    public GetBatteryInfoMasterMessage() : base(MessageType.GetBatteryInfoMaster)
    {

    }
  }
}
