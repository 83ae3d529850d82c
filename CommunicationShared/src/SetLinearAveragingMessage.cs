/*
 * Message of type SetLinearAveraging carrying one integer averaging value fixed at construction.
 */
namespace CommunicationShared
{
  public class SetLinearAveragingMessage : Message
  {
    public int Averaging { get; protected set; }

    public SetLinearAveragingMessage(int averaging) : base(MessageType.SetLinearAveraging)
    {
      Averaging = averaging;
    }
  }
}
