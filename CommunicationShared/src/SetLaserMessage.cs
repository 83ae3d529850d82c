/*
 * Message of type SetLaser carrying one SwitchOn flag value.
 */
namespace CommunicationShared
{
  public class SetLaserMessage : Message
  {
    public bool SwitchOn { get; protected set; }

    public SetLaserMessage(bool switchOn) : base(MessageType.SetLaser)
    {
      SwitchOn = switchOn;
    }
  }
}
