/*
 * Wraps a byte array, and GetArray returns that same array, not a copy.
 */
namespace Kernel.Data
{
  public class BinaryData
  {
    private byte[] fData;

    public BinaryData(byte[] aData)
    {
      fData = aData;
    }

    public byte[] GetArray()
    {
      return fData;
    }
  }
}
