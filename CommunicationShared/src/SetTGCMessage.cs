/*
 * Message of type SetTGC carrying one float TGC value.
 */
namespace CommunicationShared
{
  public class SetTGCMessage : Message
  {
    public float TGC { get; protected set; }

    public SetTGCMessage(float tgc) : base(MessageType.SetTGC)
    {
      TGC = tgc;
    }
  }
}
