using MyNetLibrary;
using Z590Lib.Hardware;

namespace X570Lib.Hardware.Mainboard
{
    internal class MainboardGroup : IGroup
    {
        #region 멤버변수

        private readonly MainboardX570[] mainboards;

        #endregion

        #region 생성자

        public MainboardGroup(SMBIOS smbios)
        {
            // There is always exactly one slot. It holds null unless the product name exactly
            // matches one of the four names below, so users of Hardware must skip null, as Close
            // does.
            mainboards = new MainboardX570[1];
            string productName = smbios.Board.ProductName;

            if (productName == "X570 FTW" || productName == "X570 DARK" || productName == "X570 FTW WIFI" || productName == "X570 DARK WIFI")
            {
                mainboards[0] = new MainboardX570();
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
            foreach (MainboardX570 item in mainboards)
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
