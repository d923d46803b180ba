using System.Collections.Generic;
using Z490Lib.Hardware.CPU;
using Z490Lib.Hardware.Mainboard;
using Z590Lib.Hardware;
using CPUGroup = Z590Lib.Hardware.CPU.CPUGroup;

namespace Z490Lib.Hardware
{
    /// <summary>
    /// Reports the enabled hardware through HardwareAdded on Open: the board first, since the CPUs
    /// need it, then each processor as a GenericCPU over its threads grouped by core.
    /// </summary>
    public class Computer : IComputer
    {
        private readonly List<IHardware> _hardware = new List<IHardware>();

        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }

        public event HardwareEventHandler HardwareAdded;
        public event HardwareEventHandler HardwareRemoved;

        public IHardware[] Hardware => _hardware.ToArray();

        public void Open()
        {
            if (MainboardEnabled)
                add(new MainboardZ490());
            if (CPUEnabled)
            {
                var processors = CPUGroup.GetProcessorThreads();
                for (int i = 0; i < processors.Length; i++)
                    if (processors[i].Length > 0)
                        add(new GenericCPU(i, CPUGroup.GroupThreadsByCore(processors[i]), null));
            }
        }

        private void add(IHardware hardware)
        {
            _hardware.Add(hardware);
            HardwareAdded?.Invoke(hardware);
        }

        public void Close()
        {
            foreach (var hardware in _hardware)
            {
                HardwareRemoved?.Invoke(hardware);
                hardware.Close();
            }
            _hardware.Clear();
        }
    }
}
