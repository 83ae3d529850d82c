/*
 * SetSensorMessage subclass that fixes the type to SetSingle8x4Transmitter.
 */
namespace CommunicationShared
{
  public class SetSingle8x4TransmitterMessage : SetSensorMessage
  {
    public SetSingle8x4TransmitterMessage(int sensor) : base(MessageType.SetSingle8x4Transmitter, sensor)
    {

    }
  }
}
