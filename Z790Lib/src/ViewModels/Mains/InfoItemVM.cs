/*
 * Represents one label-and-value row of an information display. The label is either passed in as
 * text or derived from a PropertyNameEnum through a fixed mapping. Info is the only part that
 * changes afterwards and notifies bindings.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using ELeetX.Core.Structs;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace Z790Lib.ViewModels.Mains
{
    internal class InfoItemVM : BindableBase
    {
        /// <summary>
        /// Leaves PropertyName at its enum default, so rows built this way carry only their text
        /// label.
        /// </summary>
        public InfoItemVM(string name, string info)
        {
            Name = name;
            Info = info;
        }

        /// <summary>
        /// The label is computed once here from the enum value and is not recomputed if anything
        /// changes later.
        /// </summary>
        public InfoItemVM(PropertyNameEnum name, string info, bool isCommand = false)
        {
            PropertyName = name;
            Name = propertyNameConverter(name);
            Info = info;
        }

        public PropertyNameEnum PropertyName { get; }

        /// <summary>
        /// Turns known property names into readable labels and falls back to the enum's own name
        /// for anything not listed, so an unlisted member still shows its identifier as its label.
        /// </summary>
        private string propertyNameConverter(PropertyNameEnum propertyName)
        {

            switch (propertyName)
            {
                case PropertyNameEnum.NBFreq:
                    return "NB Frequency";
                case PropertyNameEnum.DRAMFreq:
                    return "DRAM Frequency";
                case PropertyNameEnum.CmdRate:
                    return "Command Rate";

                // The five sensor names share one lookup keyed by the name itself, so their labels
                // come from GetTempMonitorName rather than from this switch.
                case PropertyNameEnum.TempSensorC1:
                case PropertyNameEnum.TempSensorC2:
                case PropertyNameEnum.TempSensor1:
                case PropertyNameEnum.TempSensor2:
                case PropertyNameEnum.TempSensor3:
                    return SmartFan.UI.Models.Common.GetTempMonitorName(propertyName);
                case PropertyNameEnum.VCore12:
                    return "+12V";

                case PropertyNameEnum.EevboardModel:
                    return "Model";

                // BIOS
                case PropertyNameEnum.BIOSVersion:
                    return "BIOS Version";
                case PropertyNameEnum.BIOSReleaseDate:
                    return "Date";

                // Graphic Interface
                case PropertyNameEnum.GraphicInterfaceVersion:
                    return "Graphic Interface Version";
                case PropertyNameEnum.GraphicInterfaceTransferRate:
                    return "Transfer Rate";
                case PropertyNameEnum.GraphicInterfaceMaxSupported:
                    return "Max. Supported";

                // CPU
                case PropertyNameEnum.Name:
                    return "Code Name";
                case PropertyNameEnum.ExtendedFamily:
                    return "Ext. Family";
                case PropertyNameEnum.ExtendedModel:
                    return "Ext. Model";

                // Cache
                case PropertyNameEnum.L1Data:
                    return "L1 Data";
                case PropertyNameEnum.L1Inst:
                    return "L1 Inst.";
                case PropertyNameEnum.L2C:
                    return "Level 2";
                case PropertyNameEnum.L3C:
                    return "Level 3";

                case PropertyNameEnum.Spec:
                    return "Spec.";
                case PropertyNameEnum.MaxTDP:
                    return "Max TDP";

                // DDR
                case PropertyNameEnum.MemType:
                    return "Type";
                case PropertyNameEnum.CHANNELS:
                    return "Channels #";
                case PropertyNameEnum.PcrT_RRD_L:
                    return "Row to Row Delay Long (tRRD_L)";
                case PropertyNameEnum.PcrT_RRD_S:
                    return "Row to Row Delay Short (tRRD_S)";
                case PropertyNameEnum.PcrT_FAW:
                    return "Four Activate Window (tFAW)";
                case PropertyNameEnum.WCL:
                    return "CAS# Write Latency (tCWL)";
                case PropertyNameEnum.PcrT_RFC:
                    return "Refresh Cmd Delay (tRFC)";

                default:
                    return propertyName.ToString();
            }
        }


        /// <summary>
        /// Set only by a constructor, so it never needs to raise a notification.
        /// </summary>
        public string Name { get; private set; }

        private string _info = "";

        public string Info
        {
            get { return _info; }
            // Assigning the same text again raises no PropertyChanged.
            set { if (_info != value) SetProperty(ref _info, value); }
        }
    }

}
