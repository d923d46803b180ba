using System.Text;
using System.Text.RegularExpressions;
using MyNetLibrary.WinRing0;

namespace MyNetLibrary {
    public enum Vendor {
        Unknown,
        Intel,
        AMD,
    }

    /// <summary>
    /// The CPUID leaves of one logical processor, read through Ring0 on that processor, with its
    /// signature (family, model, stepping) and its package and core.
    /// </summary>
    public class CPUID {
        /// <summary>
        /// The processor at index thread of group; null when there is none.
        /// </summary>
        public static CPUID Get(int group, int thread) {
            if (thread >= 64)
                return null;
            var affinity = GroupAffinity.Single((ushort)group, thread);
            if (!ThreadAffinity.IsValid(affinity) || !cpuid(0, 0, affinity.Mask, out uint eax, out uint ebx, out _, out _) || (eax == 0 && ebx == 0))
                return null;
            return new CPUID(thread, affinity);
        }

        private static bool cpuid(uint leaf, uint subleaf, ulong mask, out uint eax, out uint ebx, out uint ecx, out uint edx) {
            return Ring0.CpuidTx(leaf, subleaf, out eax, out ebx, out ecx, out edx, mask);
        }

        private CPUID(int thread, GroupAffinity affinity) {
            Thread = thread;
            Affinity = affinity;

            cpuid(0, 0, affinity.Mask, out uint maxLeaf, out uint ebx, out uint ecx, out uint edx);
            var vendor = new StringBuilder();
            foreach (uint register in new[] { ebx, edx, ecx })
                for (int i = 0; i < 4; i++)
                    vendor.Append((char)((register >> (8 * i)) & 0xFF));
            switch (vendor.ToString()) {
                case "GenuineIntel":
                    Vendor = Vendor.Intel;
                    break;
                case "AuthenticAMD":
                    Vendor = Vendor.AMD;
                    break;
            }
            Data = readLeaves(0, maxLeaf);
            cpuid(0x80000000, 0, affinity.Mask, out uint maxExtLeaf, out _, out _, out _);
            ExtData = readLeaves(0x80000000, maxExtLeaf > 0x80000000 ? maxExtLeaf : 0x80000000);

            var brand = new StringBuilder();
            for (uint leaf = 2; leaf <= 4 && leaf < ExtData.GetLength(0); leaf++)
                for (int r = 0; r < 4; r++)
                    for (int i = 0; i < 4; i++)
                        brand.Append((char)((ExtData[leaf, r] >> (8 * i)) & 0xFF));
            BrandString = brand.ToString().Replace('\0', ' ').Trim();
            Name = nameOf(BrandString);

            uint signature = Data.GetLength(0) > 1 ? Data[1, 0] : 0;
            Family = (signature >> 8) & 0x0F;
            Model = (signature >> 4) & 0x0F;
            Stepping = signature & 0x0F;
            ExtFamily = ((signature >> 20) & 0xFF) + Family;
            ExtModel = ((signature >> 12) & 0xF0) + Model;

            // Topology from the x2APIC leaf 0x0B (level 0: threads of a core, level 1: cores of a
            // package), else from the initial APIC ID of leaf 1 with one thread per core.
            uint apicId = Data.GetLength(0) > 1 ? Data[1, 1] >> 24 : 0;
            int threadBits = 0, coreBits = 0;
            if (maxLeaf >= 0x0B && cpuid(0x0B, 0, affinity.Mask, out uint eax0, out _, out _, out uint x2apicId) && eax0 != 0) {
                cpuid(0x0B, 1, affinity.Mask, out uint eax1, out _, out _, out _);
                apicId = x2apicId;
                threadBits = (int)(eax0 & 0x1F);
                coreBits = (int)(eax1 & 0x1F) - threadBits;
            } else if (Data.GetLength(0) > 1) {
                coreBits = bitsFor((Data[1, 1] >> 16) & 0xFF);
            }
            CoreId = (apicId >> threadBits) & ((1u << coreBits) - 1);
            ProcessorId = apicId >> (threadBits + coreBits);
        }

        private uint[,] readLeaves(uint first, uint last) {
            var data = new uint[last - first + 1, 4];
            for (uint i = 0; i <= last - first; i++) {
                cpuid(first + i, 0, Affinity.Mask, out uint eax, out uint ebx, out uint ecx, out uint edx);
                data[i, 0] = eax;
                data[i, 1] = ebx;
                data[i, 2] = ecx;
                data[i, 3] = edx;
            }
            return data;
        }

        private static int bitsFor(uint count) {
            int bits = 0;
            while (count > (1u << bits))
                bits++;
            return bits;
        }

        // "Intel(R) Core(TM) i9-11900K CPU @ 3.50GHz" gives "Intel Core i9-11900K".
        private static string nameOf(string brand) {
            int at = brand.IndexOf('@');
            if (at >= 0)
                brand = brand.Substring(0, at);
            foreach (string word in new[] { "(R)", "(TM)", "(tm)", " CPU", " Processor" })
                brand = brand.Replace(word, "");
            brand = Regex.Replace(brand, @"\d+-Core", "");
            while (brand.Contains("  "))
                brand = brand.Replace("  ", " ");
            return brand.Trim();
        }

        /// <summary>The index of the logical processor in its group (its affinity bit).</summary>
        public int Thread { get; }

        public GroupAffinity Affinity { get; }

        public Vendor Vendor { get; } = Vendor.Unknown;

        /// <summary>The standard leaves: Data[leaf, 0..3] = EAX, EBX, ECX, EDX.</summary>
        public uint[,] Data { get; }

        /// <summary>The extended leaves: ExtData[leaf - 0x80000000, 0..3].</summary>
        public uint[,] ExtData { get; }

        public string BrandString { get; }
        public string Name { get; }

        public uint Family { get; }
        public uint Model { get; }
        public uint Stepping { get; }
        public uint ExtFamily { get; }
        public uint ExtModel { get; }

        public uint ProcessorId { get; }
        public uint CoreId { get; }
    }
}
