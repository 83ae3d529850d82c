/*
 * Message of type SetMeasuringState carrying one integer state fixed at construction.
 */
namespace CommunicationShared
{
  public class SetMeasuringStateMessage : Message
  {
    public int State { get; protected set; }

    public SetMeasuringStateMessage(int state) : base(MessageType.SetMeasuringState)
    {
      State = state;
    }
  }
}
