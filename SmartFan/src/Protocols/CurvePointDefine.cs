/*
 * Holds a fan curve as two 8-byte arrays, Temps and PWMs, laid out sequentially with no padding so
 * it can be marshalled to unmanaged memory. Initialize must allocate both arrays before
 * marshalling. Equality and hashing work on array contents rather than references.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SmartFan.Protocols
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CurvePointDefine: IEquatable<CurvePointDefine>
    {
        /// <summary>
        /// Both ByValArray fields marshal exactly this many bytes inline, giving a 16-byte
        /// unmanaged layout.
        /// </summary>
        const int _count = 8;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = _count)]
        public byte[] Temps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = _count)]
        public byte[] PWMs;

        /// <summary>
        /// 实例化字节数组
        /// 以免为null时，在托管-非托管转换会出错
        /// </summary>
        public void Initialize()
        {
            Temps = new byte[_count];
            PWMs = new byte[_count];
        }

        public override bool Equals(object obj)
        {
            if( obj is CurvePointDefine)
            {
                CurvePointDefine cpd = (CurvePointDefine)obj;
                return this.Equals(cpd);
            }
            return false;
        }

        public bool Equals(CurvePointDefine other)
        {
            // Two separately allocated arrays holding the same bytes compare equal.
            return BytesEqual(this.Temps, other.Temps) && BytesEqual(this.PWMs, other.PWMs);
        }

        public override int GetHashCode()
        {
            var hashCode = 513465312;
            hashCode = hashCode * -1521134295 + GetBytesHashCode(this.Temps);
            hashCode = hashCode * -1521134295 + GetBytesHashCode(this.PWMs);
            return hashCode;
        }

        private static bool BytesEqual(byte[] left, byte[] right)
        {
            // Null equals only null, so a null array and an empty array differ.
            if (left == null || right == null)
                return left == right;
            return left.SequenceEqual(right);
        }

        private static int GetBytesHashCode(byte[] bytes)
        {
            if (bytes == null)
                return 0;
            int hash = 17;
            // Example: {1,2} gives (17*31+1)*31+2 = 16370; larger arrays wrap silently in
            // unchecked arithmetic.
            foreach (var b in bytes)
                hash = hash * 31 + b;
            return hash;
        }

        public static bool operator==(CurvePointDefine left, CurvePointDefine right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CurvePointDefine left, CurvePointDefine right)
        {
            return !(left==right);
        }
    }
}
