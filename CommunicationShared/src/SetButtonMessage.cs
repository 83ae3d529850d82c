/*
 * Message of type SetButton carrying DoMaster and DoSlave flags; the parameterless constructor
 * sets both to true.
 */
namespace CommunicationShared
{
  public class SetButtonMessage : Message
  {
    public bool DoMaster { get; protected set; }
    public bool DoSlave { get; protected set; }

    public SetButtonMessage() : base(MessageType.SetButton)
    {
      DoMaster = true;
      DoSlave = true;
    }

    public SetButtonMessage(bool bMaster, bool bSlave) : base(MessageType.SetButton)
    {
      DoMaster = bMaster;
      DoSlave = bSlave;
    }
  }
}
