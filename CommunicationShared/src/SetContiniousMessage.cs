/*
 * Message of type SetContinious carrying one SwitchOn flag fixed at construction.
 */
namespace CommunicationShared
{
  public class SetContiniousMessage : Message
  {
    public bool SwitchOn { get; protected set; }

    public SetContiniousMessage(bool switchOn) : base(MessageType.SetContinious)
    {
      SwitchOn = switchOn;
    }
  }
}
