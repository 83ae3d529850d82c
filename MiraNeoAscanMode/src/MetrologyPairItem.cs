namespace MiraNeoAscanMode
{
    /// <summary>
    /// One row of the metrology protocol: a sensor pair with both hardware gains and whether
    /// each gain lies in the tolerance band and each signal passed the window check.
    /// </summary>
    public class MetrologyPairItem
    {
        public string PairName { get; set; }
        public string Gain1 { get; set; }
        public bool GainValidity1 { get; set; }
        public string Gain2 { get; set; }
        public bool GainValidity2 { get; set; }
        public bool WindowValidity1 { get; set; }
        public bool WindowValidity2 { get; set; }
    }
}
