/*
 * SetSensorMessage subclass that fixes the type to SetQuadro16x4Transmitter.
 */
namespace CommunicationShared
{
  public class SetQuadro16x4TransmitterMessage : SetSensorMessage
  {
    public SetQuadro16x4TransmitterMessage(int sensor) : base(MessageType.SetQuadro16x4Transmitter, sensor)
    {

    }
  }
}
