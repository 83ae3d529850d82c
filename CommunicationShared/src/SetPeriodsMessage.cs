/*
 * Message of type SetPeriods carrying one float Periods value.
 */
namespace CommunicationShared
{
  public class SetPeriodsMessage : Message
  {
    public float Periods { get; protected set; }

    public SetPeriodsMessage(float periods) : base(MessageType.SetPeriods)
    {
      Periods = periods;
    }
  }
}
