namespace ELeetX.Core.Structs
{
    /// <summary>
    /// One SMBIOS structure as the firmware table holds it: the formatted area includes the
    /// four-byte header, so offset 4 is the first byte after it.
    /// </summary>
    public class Structure
    {
        private readonly byte[] _data;

        public Structure(byte type, ushort handle, byte[] data, string[] strings)
        {
            _data = data;
        }

        /// <summary>
        /// 0 past the end of the formatted area.
        /// </summary>
        protected byte GetByte(int offset)
        {
            if (offset >= 0 && offset < _data.Length)
                return _data[offset];
            return 0;
        }
    }
}
