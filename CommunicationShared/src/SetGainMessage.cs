/*
 * Message of type SetGain carrying one integer gain value.
 */
namespace CommunicationShared
{
  public class SetGainMessage : Message
  {
    public int Gain { get; protected set; }

    public SetGainMessage(int gain) : base(MessageType.SetGain)
    {
      Gain = gain;
    }
  }
}
