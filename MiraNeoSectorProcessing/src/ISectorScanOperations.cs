/*
 * Contract for attaching or releasing a SectorProcessing instance and passing it speed and raw
 * short arrays.
 */
using ProcessingInterfaces;

namespace MiraNeoSectorProcessing
{
    public interface ISectorScanOperations
    {
        void SetSectorProcessing(SectorProcessing sectorProcessing);
        void ReleaseSectorProcessing();
        void SetData(short[] speedData, short[] rawData);
    }
}
