/*
 * Gives an LED controller only for mainboard models E499 and E497; any other model gets null.
 */
namespace Z490Lib.Models.LEDs
{
    class LEDCreate
    {
        public static void CreateLED(string mainboardModel, out ILEDCtrl ctrl)
        {
            ctrl = null;
            if (mainboardModel == "E499" || mainboardModel == "E497")
            {
                Z490LEDCtrl led = new Z490LEDCtrl(mainboardModel);
                ctrl = led;
            }
        }
    }
}
