//https://en.wikipedia.org/wiki/ISA_(bus)
//https://en.wikipedia.org/wiki/Embedded_controller
//https://wiki.osdev.org/ISA
//https://forum.osdev.org/viewtopic.php?f=13&t=13679

namespace Z590Lib.Hardware.LPC
{
    public class LPCIO_EC
    {
        private ISuperIO _superIO = null;

        public LPCIO_EC()
        {
            // The static lock keeps concurrent constructions from probing EC memory at the same
            // time.
            lock (_lockLpcio)
            {
                detectEC();
            }
        }

        public ISuperIO SuperIO { get { return _superIO; } }

        private bool detectEC()
        {
            // SuperIO stays null unless the first two EC memory bytes match the expected signature
            // characters.
            if (EC.ReadEcMem(0) == 'B' && EC.ReadEcMem(1) == '8')
            {
                _superIO = new EC(0x50);    // monitor 92D, support only 1 voltage
                return true;
            }
            return false;
        }

        private static object _lockLpcio = new object();
    }
}
