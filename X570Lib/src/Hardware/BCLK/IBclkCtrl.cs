namespace X570Lib.Hardware.BCLK
{
    /// <summary>
    /// The board's base clock, in hundredths of MHz (10000 = 100.00 MHz): its limits, its step and
    /// the value last read.
    /// </summary>
    public interface IBclkCtrl
    {
        int BCLK { get; }
        int BclkMin { get; }
        int BclkMax { get; }
        float BclkStep { get; }
        int GetBclk();
        bool SetBclk(int setBclk);
    }
}
