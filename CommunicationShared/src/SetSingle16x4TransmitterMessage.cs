/*
 * SetSensorMessage subclass that fixes the type to SetSingle16x4Transmitter.
 */
namespace CommunicationShared
{
  public class SetSingle16x4TransmitterMessage : SetSensorMessage
  {
    public SetSingle16x4TransmitterMessage(int sensor) : base(MessageType.SetSingle16x4Transmitter, sensor)
    {

    }
  }
}
