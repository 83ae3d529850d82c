/*
 * Message of type SetEnergyBoosting carrying one integer Length fixed at construction.
 */
namespace CommunicationShared
{
  public class SetEnergyBoostingMessage : Message
  {
    public int Length { get; protected set; }

    public SetEnergyBoostingMessage(int length) : base(MessageType.SetEnergyBoosting)
    {
      Length = length;
    }
  }
}
