namespace ProcessingInterfaces
{
    /// <summary>
    /// Data of the current shot: SectorProcessing reads the speed and raw data from it and
    /// stores the reconstructed image and the computed values back.
    /// </summary>
    public interface ISectorDataContainer
    {
        void GetSpeedData(short[] array);
        void GetRawData(short[] array);
        void SetRecData(ushort[] array);
        void SetComputedValues(bool ovf, int velocity, int delay);
    }
}
