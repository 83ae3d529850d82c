/*
 * Message of type SetAmplification carrying one flag, ToAdd20dB, fixed at construction.
 */
namespace CommunicationShared
{
  public class SetAmplificationMessage : Message
  {
    public bool ToAdd20dB { get; protected set; }

    public SetAmplificationMessage(bool toAdd20dB) : base(MessageType.SetAmplification)
    {
      ToAdd20dB = toAdd20dB;
    }
  }
}
