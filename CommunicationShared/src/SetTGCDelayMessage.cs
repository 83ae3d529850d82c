/*
 * Message of type SetTGCDelay carrying one integer delay fixed at construction.
 */
namespace CommunicationShared
{
  public class SetTGCDelayMessage : Message
  {
    public int TGCDelay { get; protected set; }

    public SetTGCDelayMessage(int tgcDelay) : base(MessageType.SetTGCDelay)
    {
      TGCDelay = tgcDelay;
    }
  }
}
