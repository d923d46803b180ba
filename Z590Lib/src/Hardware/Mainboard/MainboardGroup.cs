/*
 * Decides whether this mainboard is supported and exposes it as hardware. The constructor reads
 * the board product name from SMBIOS and creates a MainboardZ590 only for the four listed Z590
 * names; otherwise the single array slot is left null. Hardware returns that one-element array as
 * it is, null included, so callers must check the entry, and Close skips null slots.
 */
using MyNetLibrary;

namespace Z590Lib.Hardware.Mainboard
{
    internal class MainboardGroup : IGroup
    {
        #region 멤버변수

        private readonly MainboardZ590[] mainboards;

        #endregion

        #region 생성자

        public MainboardGroup(SMBIOS smbios)
        {
            mainboards = new MainboardZ590[1];
            string productName = smbios.Board.ProductName;

            if (productName == "Z590 FTW" || productName == "Z590 DARK" || productName == "Z590 FTW WIFI" || productName == "Z590 DARK WIFI")
            {
                mainboards[0] = new MainboardZ590();
            }
            else
            {
                mainboards[0] = null;
            }
        }
        #endregion

        #region IGroup Member

        public IHardware[] Hardware
        {
            get
            {
                return mainboards;
            }
        }

        public void Close()
        {
            foreach (MainboardZ590 item in mainboards)
            {
                if (item != null)
                {
                    ((IHardware)item).Close();
                }
            }
        }

        #endregion

    }
}
