/*
 * Checks the embedded controller's first two memory bytes for a fixed pair of values; when both
 * match, SuperIO returns an EC created with 0x50, and otherwise it stays null.
 */
using Z590Lib.Hardware;

namespace X570Lib.Hardware.LPC
{
  internal class LPCIO_EC
  {
    private static object _lockLpcio = new object();

    private ISuperIO _superIO;

    public LPCIO_EC()
    {
      lock (_lockLpcio)
      {
        detectEC();
      }
    }

    public ISuperIO SuperIO
    {
      get { return _superIO; }
    }

    private bool detectEC()
    {
      if (EC.ReadEcMem(0) == 0x42 && EC.ReadEcMem(1) == 0x38)
      {
        _superIO = new EC(0x50);
        return true;
      }

      return false;
    }
  }
}
