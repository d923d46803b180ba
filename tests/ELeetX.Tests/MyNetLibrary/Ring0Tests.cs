using MachineStandIn;
using MyNetLibrary.WinRing0;
using Xunit;

namespace ELeetX.Tests.MyNetLibrary
{
    // The boards started in this collection also save their settings, into the one user settings
    // file of the process that the "Settings" tests write too: the collection runs alone.
    [CollectionDefinition("Ring0", DisableParallelization = true)]
    public class Ring0Collection
    {
    }

    // Ring0 is static: every test that plugs a machine into it belongs to this collection.
    [Collection("Ring0")]
    public class Ring0Tests
    {
        private static Machine open()
        {
            var machine = new Machine();
            Ring0.Use(machine);
            Ring0.Open();
            return machine;
        }

        [Fact]
        public void MailboxWriteIsReadBack()
        {
            var machine = open();
            machine.SetMailbox(0x10, 1, 0, 0x100);
            machine.SetMailbox(0x10, 2, 0, 0x200);

            Assert.True(Ring0.WaitOcMailboxMutex(1000));
            Assert.True(Ring0.setOverclockingMailbox(0x11, 2, 0, 0xABCD));
            Assert.True(Ring0.getOverclockingMailbox(0x10, 2, 0, out uint data));
            Ring0.ReleaseOcMailboxMutex();
            Assert.Equal(0xABCDu, data);
            Assert.Equal(0x100u, machine.GetMailbox(0x10, 1, 0));
            // MSR 0x150 after the command: not busy, completion code 0, the data in EAX.
            Assert.True(Ring0.Rdmsr(0x150, out uint eax, out uint edx));
            Assert.Equal(0xABCDu, eax);
            Assert.Equal(0u, edx);
        }

        [Fact]
        public void MailboxWaitsWhileBusyAndFailsOnTimeoutOrErrorCode()
        {
            var machine = open();
            machine.SetMailbox(0x10, 0, 0, 5);
            machine.MailboxBusyReads = 3;
            Assert.True(Ring0.getOverclockingMailbox(0x10, 0, 0, out uint data));
            Assert.Equal(5u, data);

            machine.MailboxBusyReads = 1000;
            Assert.False(Ring0.getOverclockingMailbox(0x10, 0, 0, out _));

            machine.MailboxBusyReads = 0;
            Assert.False(Ring0.getOverclockingMailbox(0x10, 7, 0, out _));
            Assert.False(Ring0.setOverclockingMailbox(0x11, 7, 0, 1));
        }

        [Fact]
        public void MchbarComesFromHostBridgeRegister48()
        {
            var machine = open();
            machine.SetPciConfigDword(0, 0, 0, 0x48, 0xFED10001);
            Assert.True(Ring0.getMchbar(out uint mchbar));
            Assert.Equal(0xFED10000u, mchbar);

            machine.SetPciConfigDword(0, 0, 0, 0x48, 0xFED10000);
            Assert.False(Ring0.getMchbar(out _));
        }

        [Fact]
        public void TxCallsRunOnTheThreadOfTheMask()
        {
            var machine = open();
            machine.SetMsr(0x199, 0x20);
            machine.SetMsr(0x199, 0x10, 1ul << 2);

            Assert.True(Ring0.RdmsrTx(0x199, out uint eax, out _, 1ul << 2));
            Assert.Equal(0x10u, eax);
            Assert.True(Ring0.WrmsrTx(0x199, 0x30, 0, 1ul << 2));
            Assert.Equal(0x30ul, machine.GetMsr(0x199, 1ul << 2));
            // Outside the Tx call the thread is back on all processors.
            Assert.True(Ring0.Rdmsr(0x199, out eax, out _));
            Assert.Equal(0x20u, eax);
            Assert.False(Ring0.RdmsrTx(0x199, out _, out _, 0));
        }

        [Fact]
        public void NothingReachesTheMachineWhenRing0IsNotOpen()
        {
            var machine = new Machine();
            machine.SetMsr(0xCE, 0x800);
            machine.SetMailbox(0x10, 0, 0, 5);
            Ring0.Use(machine);

            Assert.False(Ring0.IsOpen);
            Assert.False(Ring0.Rdmsr(0xCE, out _, out _));
            Assert.False(Ring0.getOverclockingMailbox(0x10, 0, 0, out _));
            Assert.False(Ring0.WaitOcMailboxMutex(0));
            Assert.False(Ring0.ReadPciConfigDword(Ring0.GetPciAddress(0, 0, 0), 0, out uint value));
            Assert.Equal(0xFFFFFFFFu, value);
        }
    }
}
