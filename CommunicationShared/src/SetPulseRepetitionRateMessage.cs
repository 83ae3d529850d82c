/*
 * Message of type SetPulseRepetitionRate carrying one float rate fixed at construction.
 */
namespace CommunicationShared
{
  public class SetPulseRepetitionRateMessage : Message
  {
    public float Rate { get; protected set; }

    public SetPulseRepetitionRateMessage(float rate) : base(MessageType.SetPulseRepetitionRate)
    {
      Rate = rate;
    }
  }
}
