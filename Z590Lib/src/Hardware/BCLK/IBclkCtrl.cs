namespace Z590Lib.Hardware.BCLK
{
    /// <summary>
    /// The board's base clock, in hundredths of MHz (10000 = 100.00 MHz).
    /// </summary>
    public interface IBclkCtrl
    {
        int BclkMin { get; }
        int BclkMax { get; }
        int GetBclk();
        bool SetBclk(int setBclk);
    }
}
