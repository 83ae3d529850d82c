/*
 * Message of type SetAscanAveraging carrying one integer averaging value fixed at construction.
 */
namespace CommunicationShared
{
  public class SetAscanAveragingMessage : Message
  {
    public int Averaging { get; protected set; }

    public SetAscanAveragingMessage(int averaging) : base(MessageType.SetAscanAveraging)
    {
      Averaging = averaging;
    }
  }
}
