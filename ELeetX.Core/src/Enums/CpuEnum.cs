namespace ELeetX.Core.Enums
{
    /// <summary>
    /// The Intel processor families the boards tell apart by CPUID; Unknown for any other.
    /// </summary>
    public enum CpuEnum
    {
        Unknown,
        RocketLake,
        AlderLake,
        RaptorLake,
        ArrowLake,
    }
}
