/*
 * Plain mutable holder of two flags, a string and an unsigned period, with no logic.
 */
namespace ELeetX.Core.Events
{
    internal class UpdateOnLineInfo
    {
        public bool IsInitCheck;
        public bool IsNowCheck;
        public string LastUpdate;
        public uint General_UpdatePeriod;
    }
}
