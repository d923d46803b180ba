using System.Collections.Generic;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware.Mainboard;
using Z590Lib.Hardware;

namespace W999Lib.Hardware
{
    /// <summary>
    /// Builds the enabled hardware groups on Open, the mainboard first; each item is reported
    /// through HardwareAdded as it is built.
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
                    list.AddRange(group.Hardware);
                return list.ToArray();
            }
        }

        public void Open()
        {
            if (MainboardEnabled)
                add(new MainboardGroup());
            if (CPUEnabled)
                add(new CPUGroup());
        }

        private void add(IGroup group)
        {
            _groups.Add(group);
            foreach (var hardware in group.Hardware)
                HardwareAdded?.Invoke(hardware);
        }

        public void Close()
        {
            foreach (var group in _groups)
            {
                foreach (var hardware in group.Hardware)
                    HardwareRemoved?.Invoke(hardware);
                group.Close();
            }
            _groups.Clear();
        }
    }
}
