namespace ProcessingInterfaces
{
    /// <summary>
    /// Data of all shots of a map, addressed by index: SectorProcessing reprocesses each of them.
    /// </summary>
    public interface IMapDataContaner
    {
        int GetCount();
        void GetSpeedData(int ind, short[] array);
        void GetRawData(int ind, short[] array);
        void SetRecData(int ind, ushort[] array);
        void SetComputedValues(int ind, bool ovf, int velocity, int delay);
    }
}
