/*
 * Message of type SetPairGateTimes carrying two integer times, Time1 and Time2, both fixed at
 * construction.
 */
namespace CommunicationShared
{
  public class SetPairGateTimesMessage : Message
  {
    public int Time1 { get; protected set; }
    public int Time2 { get; protected set; }

    public SetPairGateTimesMessage(int time1, int time2) : base(MessageType.SetPairGateTimes)
    {
      Time1 = time1;
      Time2 = time2;
    }
  }
}
