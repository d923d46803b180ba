using MyNetLibrary;
using System.Collections.Generic;
using X570Lib.Hardware.CPU;
using X570Lib.Hardware.Mainboard;
using Z590Lib.Hardware;

namespace X570Lib.Hardware
{
    /// <summary>
    /// Builds the enabled hardware groups on Open: the mainboard first, so that the CPUs, which
    /// need it, find it; each item is reported through HardwareAdded as it is built.
    /// </summary>
    public class Computer : IComputer
    {
        private readonly List<IGroup> _groups = new List<IGroup>();

        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }

        public event HardwareEventHandler HardwareAdded;
        public event HardwareEventHandler HardwareRemoved;

        public IHardware[] Hardware
        {
            get
            {
                var list = new List<IHardware>();
                foreach (var group in _groups)
                    foreach (var hardware in group.Hardware)
                        if (hardware != null)
                            list.Add(hardware);
                return list.ToArray();
            }
        }

        public void Open()
        {
            if (MainboardEnabled)
                add(new MainboardGroup(SMBIOS.Instance));
            if (CPUEnabled)
                add(new CPUGroup());
        }

        private void add(IGroup group)
        {
            _groups.Add(group);
            foreach (var hardware in group.Hardware)
                if (hardware != null)
                    HardwareAdded?.Invoke(hardware);
        }

        public void Close()
        {
            foreach (var group in _groups)
            {
                foreach (var hardware in group.Hardware)
                    if (hardware != null)
                        HardwareRemoved?.Invoke(hardware);
                group.Close();
            }
            _groups.Clear();
        }
    }
}
