/*
 * Message of type SetVectorLength carrying one integer Length fixed at construction.
 */
namespace CommunicationShared
{
  public class SetVectorLengthMessage : Message
  {
    public int Length { get; protected set; }

    public SetVectorLengthMessage(int length) : base(MessageType.SetVectorLength)
    {
      Length = length;
    }
  }
}
