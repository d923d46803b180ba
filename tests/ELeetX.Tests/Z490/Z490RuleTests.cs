using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;
using Xunit;
using Z490Lib.Hardware.MCU;
using Z490Lib.Models;
using Z490Lib.ViewModels.Mains;

namespace ELeetX.Tests.Z490Module
{
    /// <summary>
    /// The rules the board's jobs rest on.
    /// </summary>
    [Collection("Ring0")]
    public class Z490RuleTests
    {
        [Fact]
        public void RatiosMustNotRiseAndStayInRange()
        {
            var board = Z490Board.Start();
            var cpu = ELeetXCtrl.Instance.CPU;
            Assert.Equal(new[] { 8, 83 }, cpu.CoreRatioRange.Take(2));
            Assert.False(cpu.SetCoreRatios(new List<int> { 50, 52, 50, 50, 50, 50, 50, 50 }));
            Assert.False(cpu.SetCoreRatios(new List<int> { 84, 50, 50, 50, 50, 50, 50, 50 }));
            Assert.False(cpu.SetCoreRatios(new List<int> { 50, 50, 50, 50, 50, 50, 50, 7 }));
            Assert.True(cpu.SetCoreRatios(new List<int> { 50, 50, 50, 50, 50, 50, 50, 45 }));
            Assert.Equal((0x2D32ul, 0x0807ul), (board.GetMsr(0x1AD), board.GetMsr(0x1AE)));
            // The ring may not pass the lowest core ratio.
            Assert.False(cpu.SetMeshRatio(46));
            Assert.True(cpu.SetMeshRatio(45));
        }

        [Fact]
        public void AdaptiveVcoreStaysWithinTheBoardsLimit()
        {
            Z490Board.Start();
            var vcore = ELeetXCtrl.Instance.CPU.VoltageControls.Single(v => v.Name == "Vcore");
            var target = new VoltageItemVM(vcore, VoltageItemVM.VoltageType.Target, false);
            var offset = new VoltageItemVM(vcore, VoltageItemVM.VoltageType.Offset, false);
            int signal = 0;
            target.VoltageChanged += (s, e) => signal = e;
            offset.SelectedIndex = offset.VoltageItems.IndexOf("0.100");
            // The SMBIOS limit is 1.400 V: 1.350 V + 0.100 V is flagged, 1.300 V + 0.100 V is not.
            target.SelectedIndex = target.VoltageItems.IndexOf("1.350");
            Assert.Equal(-1, signal);
            target.SelectedIndex = target.VoltageItems.IndexOf("1.300");
            Assert.NotEqual(-1, signal);
        }

        [Fact]
        public void FlashesTheMcuAndChecksItsSum()
        {
            var board = Z490Board.Start();
            var device = board.AddSmbusDevice(0x58, new SmbusMcu((byte)ProductID.Z490, (byte)ProductID.IAP, 1, 32));
            string file = Path.GetTempFileName();
            try
            {
                var mcu = Z490Mcu.Instance;
                Assert.True(mcu.EnableWrite(false)); // a disabled write answers 0xFE, not 0xFC
                Assert.False(device.IsWriteEnabled);

                var image = Enumerable.Range(0, 100).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(file, image);
                Assert.Equal(StatusCode.STATUS_SUCCESS, mcu.UpdateFirmware(file));
                Assert.Equal(image, device.Flash.Take(100));
                Assert.False(device.IsProgrammer);

                // A block lost on the way: the sum the MCU reads back no longer matches the image's.
                mcu.FirmwareUpdating += (s, block) => device.Set(181, 0xBA, 1, 0, 0, 0);
                Assert.Equal(StatusCode.STATUS_CHECKSUM_ERROR, mcu.UpdateFirmware(file));
            }
            finally
            {
                File.Delete(file);
                board.AddSmbusDevice(0x58, board.Mcu);
            }
        }
    }
}
