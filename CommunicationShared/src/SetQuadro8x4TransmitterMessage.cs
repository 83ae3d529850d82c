/*
 * SetSensorMessage subclass that fixes the type to SetQuadro8x4Transmitter.
 */
namespace CommunicationShared
{
  public class SetQuadro8x4TransmitterMessage : SetSensorMessage
  {
    public SetQuadro8x4TransmitterMessage(int sensor) : base(MessageType.SetQuadro8x4Transmitter, sensor)
    {

    }
  }
}
