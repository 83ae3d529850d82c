using WPFShared;

namespace MiraNeoDiagnostics.AcquisitionTime
{
    /// <summary>
    /// Last averaged block timing of each device, null until its first block has come.
    /// </summary>
    public class AcquisitionTimeViewModel : ViewModelBase
    {
        private TimeForOneDataBlock _Master;
        public TimeForOneDataBlock Master
        {
            get
            {
                return _Master;
            }
            set
            {
                Set(ref _Master, value);
            }
        }

        private TimeForOneDataBlock _Slave;
        public TimeForOneDataBlock Slave
        {
            get
            {
                return _Slave;
            }
            set
            {
                Set(ref _Slave, value);
            }
        }
    }
}
