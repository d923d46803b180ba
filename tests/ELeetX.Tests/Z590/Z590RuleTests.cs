using System;
using System.Collections.Generic;
using System.Linq;
using MyNetLibrary;
using Xunit;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.PerCore;
using Z590Lib.Models;
using Z590Lib.Models.LEDs.LightingEffects;
using static MyNetLibrary.SMBIOS;

namespace ELeetX.Tests.Z590Module
{
    /// <summary>
    /// The rules the board's jobs rest on.
    /// </summary>
    [Collection("Ring0")]
    public class Z590RuleTests
    {
        [Fact]
        public void RatiosMustNotRiseAndStayInRange()
        {
            Z590Board.Start();
            var cpu = ELeetXCtrl.Instance.CPU;
            Assert.Equal(new[] { 35, 83 }, cpu.CoreRatioRange.Take(2)); // minimum from MSR 0xCE
            Assert.False(cpu.SetCoreRatios(new List<int> { 50, 52, 50, 50, 50, 50, 50, 50 }));
            Assert.False(cpu.SetCoreRatios(new List<int> { 84, 50, 50, 50, 50, 50, 50, 50 }));
            Assert.False(cpu.SetCoreRatios(new List<int> { 50, 50, 50, 50, 50, 50, 50, 34 }));
            Assert.True(cpu.SetCoreRatios(new List<int> { 50, 50, 50, 50, 50, 50, 50, 45 }));
            // The ring may not pass the lowest core ratio.
            Assert.False(cpu.SetMeshRatio(46));
            Assert.True(cpu.SetMeshRatio(45));
        }

        [Fact]
        public void VoltagesAreEncodedInMailboxUnits()
        {
            Z590Board.Start();
            Assert.Equal(1280, new MailboxVolCtrl(0).CalcOutputReg(1250));
            var perCore = (PerCoreCtrl)ELeetXCtrl.Instance.PerCoreCtrl;
            uint eax = perCore.VcoreToMailbox(new CoreVoltage { IsOverride = true, TargetVol = 1300, OffsetVol = -50 });
            Assert.Equal(0x7CDu << 21 | 1 << 20 | 1331u << 8, eax);
            var back = perCore.MailboxToVcore(eax);
            Assert.Equal((true, 1300, -50), (back.IsOverride, back.TargetVol, back.OffsetVol));

            // Adaptive target plus offset may not pass the limit.
            var vcore = ELeetXCtrl.Instance.CPU.VoltageControls.Single(v => v.Name == "Vcore");
            vcore.IsOverrideUI = false;
            vcore.OffsetUI = "0.050";
            Assert.True(vcore.IsVoltageIncorrect(ControlMode.AdaptiveTarget, "1.480"));
            Assert.False(vcore.IsVoltageIncorrect(ControlMode.AdaptiveTarget, "1.440"));
        }

        [Fact]
        public void EffectProfilesHoldTheirSettingsWithoutEquals()
        {
            var stack = new ColorStack { Direction = Direction.RightToLeft, ColorsCount = 3, Speed = 20 };
            string profile = stack.GetProfile();
            Assert.Equal("255,20,3,Red|Orange|Yellow|Lime|Cyan|Blue|Magenta,RightToLeft", profile);

            var loaded = new ColorStack();
            var raised = new List<LightEffect>();
            loaded.ValueChanged += (s, e) => raised.Add(e);
            loaded.SetProfile(profile);
            Assert.Equal((Direction.RightToLeft, 3, 20), (loaded.Direction, loaded.ColorsCount, loaded.Speed));
            Assert.Empty(raised);
            loaded.Brightness = 10;
            Assert.Equal(LightEffect.ColorStack, Assert.Single(raised));

            var temperature = new Temperature { TempL = 20, TempM = 50, TempH = 80, ColorL = "Blue", ColorM = "Green", ColorH = "Red" };
            Assert.Equal("0,20,50,80,Blue,Green,Red", temperature.GetProfile());
            Assert.Equal(LightEffect.StaticOff, new StaticOn(true).LightEffect);
        }

        [Fact]
        public void SmbiosStructuresAreParsed()
        {
            var device = new byte[30];
            BitConverter.GetBytes((ushort)(0x8000 | 512)).CopyTo(device, 0x0C - 4);   // 512 KB
            var large = new byte[30];
            BitConverter.GetBytes((ushort)0x7FFF).CopyTo(large, 0x0C - 4);
            BitConverter.GetBytes(65536u).CopyTo(large, 0x1C - 4);                     // 64 GB, extended
            var oem = new byte[] { 1, (byte)SystemInfoMode.VcoreAdaptiveOffset, 0xF4, 0x81, 0x2C, 0x01, 0, 0 };
            var table = Z590Board.structure(2, new byte[] { 1, 2, 5 }, "Maker", "Z590 FTW")
                .Concat(Z590Board.structure(17, device)).Concat(Z590Board.structure(17, new byte[30]))
                .Concat(Z590Board.structure(17, large)).Concat(Z590Board.structure(0xE0, oem)).ToList();
            SMBIOS.Use(new byte[] { 0, 3, 4, 0 }.Concat(BitConverter.GetBytes(table.Count)).Concat(table).ToArray());

            var smbios = SMBIOS.Instance;
            Assert.Equal(("Maker", "Z590 FTW", null), (smbios.Board.ManufacturerName, smbios.Board.ProductName, smbios.Board.Version));
            Assert.Equal((512ul + 65536 * 1024, 2, (ushort)0b101), (smbios.MemorySize, smbios.MemoryCount, smbios.MemoryChannelsMask));
            Assert.True(smbios.IsExtremeOCMode);
            var offset = smbios.SystemInfos[SystemInfoMode.VcoreAdaptiveOffset];
            Assert.Equal((-500, 300), (-(offset.Min & 0x7FFF), offset.Max));
        }

        [Fact]
        public void BlockTransfersFailWithoutADevice()
        {
            Z590Board.Start();
            var smbus = Z590Lib.Hardware.SMBUS.SMBUS.Instance;
            var data = new byte[1];
            Assert.True(smbus.WriteBlock(0xD2, 0x20, new byte[] { 1, 2, 3 }));
            Assert.True(smbus.ReadBlock(0xD2, 0x20, ref data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
            // Nothing answers at 0x70.
            Assert.False(smbus.WriteBlock(0x70, 0x20, new byte[] { 1, 2, 3 }));
            Assert.False(smbus.ReadBlock(0x70, 0x20, ref data));
        }
    }
}
