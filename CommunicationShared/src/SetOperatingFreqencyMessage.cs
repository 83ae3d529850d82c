/*
 * Message of type SetOperatingFreqency carrying one integer frequency, fixed when it is
 * constructed.
 */
namespace CommunicationShared
{
  public class SetOperatingFreqencyMessage : Message
  {
    public int Frequency { get; protected set; }

    public SetOperatingFreqencyMessage(int frequency) : base(MessageType.SetOperatingFreqency)
    {
      Frequency = frequency;
    }
  }
}
