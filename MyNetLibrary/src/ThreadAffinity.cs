using System;
using System.Runtime.InteropServices;
using MyNetLibrary.WinRing0;

namespace MyNetLibrary {
    /// <summary>
    /// A processor group and a mask of logical processors in it.
    /// </summary>
    public struct GroupAffinity {
        public GroupAffinity(ushort group, ulong mask) {
            Group = group;
            Mask = mask;
        }

        public ushort Group { get; }
        public ulong Mask { get; }

        public static GroupAffinity Single(ushort group, int index) {
            return new GroupAffinity(group, 1UL << index);
        }
    }

    /// <summary>
    /// The calling thread's processor affinity. Ring0 reaches processors by a mask in the first
    /// group, so only group 0 is valid there.
    /// </summary>
    public static class ThreadAffinity {
        public static int ProcessorGroupCount {
            get {
                try {
                    return Math.Max((int)NativeMethods.GetActiveProcessorGroupCount(), 1);
                } catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) {
                    return 1;
                }
            }
        }

        /// <summary>
        /// True when the mask names processors that Ring0 can run on.
        /// </summary>
        public static bool IsValid(GroupAffinity affinity) {
            return affinity.Group == 0 && affinity.Mask != 0
                && Ring0.CpuidTx(0, 0, out _, out _, out _, out _, affinity.Mask);
        }

        /// <summary>
        /// Moves the calling thread onto affinity; returns the affinity it had (default when the
        /// move failed).
        /// </summary>
        public static GroupAffinity Set(GroupAffinity affinity) {
            var next = new NativeMethods.GROUP_AFFINITY { Mask = (UIntPtr)affinity.Mask, Group = affinity.Group };
            try {
                if (NativeMethods.SetThreadGroupAffinity(NativeMethods.GetCurrentThread(), ref next, out var previous))
                    return new GroupAffinity(previous.Group, (ulong)previous.Mask);
            } catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) {
            }
            return default(GroupAffinity);
        }

        private static class NativeMethods {
            [StructLayout(LayoutKind.Sequential)]
            public struct GROUP_AFFINITY {
                public UIntPtr Mask;
                public ushort Group;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
                public ushort[] Reserved;
            }

            [DllImport("kernel32.dll")]
            public static extern ushort GetActiveProcessorGroupCount();

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetCurrentThread();

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool SetThreadGroupAffinity(IntPtr thread, ref GROUP_AFFINITY groupAffinity, out GROUP_AFFINITY previousGroupAffinity);
        }
    }
}
