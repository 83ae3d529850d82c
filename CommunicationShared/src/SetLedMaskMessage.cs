/*
 * Message of type SetLedMask holding one integer bit mask, given directly or built from a bool
 * array.
 */
namespace CommunicationShared
{
  public class SetLedMaskMessage : Message
  {
    public int Mask { get; protected set; }

    public SetLedMaskMessage(int mask) : base(MessageType.SetLedMask)
    {
      Mask = mask;
    }

    /// <summary>
    /// Index i sets bit i, so {true, false, true} gives 5.
    /// </summary>
    public SetLedMaskMessage(bool[] maskArray) : base(MessageType.SetLedMask)
    {
      var mask = 0;
      for (var i = 0; i < maskArray.Length; i++)
      {
        if (maskArray[i])
        {
          mask += 1 << i;
        }
      }
      Mask = mask;
    }
  }
}
