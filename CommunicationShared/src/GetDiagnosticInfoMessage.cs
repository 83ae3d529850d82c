/*
 * Message of type GetDiagnosticInfo that carries one IsMaster flag fixed at construction.
 */
namespace CommunicationShared
{
  public class GetDiagnosticInfoMessage : Message
  {
    public bool IsMaster { get; protected set; }

    public GetDiagnosticInfoMessage(bool isMaster) : base(MessageType.GetDiagnosticInfo)
    {
      IsMaster = isMaster;
    }
  }
}
