/*
 * Abstract base for messages carrying one sensor number; each subclass supplies the type.
 */
namespace CommunicationShared
{
  public abstract class SetSensorMessage : Message
  {
    public int Sensor { get; protected set; }

    public SetSensorMessage(MessageType type, int sensor) : base(type)
    {
      Sensor = sensor;
    }
  }
}
