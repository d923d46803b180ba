/*
 * Picks a bus-clock controller by mainboard model: "E499" and "E497" each get a new Z490Bclk, and
 * any other model leaves bclkCtrl null for the caller to check.
 */
using Z590Lib.Hardware.BCLK;

namespace Z490Lib.Hardware.BCLK
{

    internal class BclkCreate
    {
        public static void CreateBclk(string mainboardModel, out IBclkCtrl bclkCtrl)
        {
            bclkCtrl = null;
            switch (mainboardModel)
            {
                case "E499":
                    bclkCtrl = new Z490Bclk();
                    break;
                case "E497":
                    bclkCtrl = new Z490Bclk();
                    break;
            }
        }
    }
}
