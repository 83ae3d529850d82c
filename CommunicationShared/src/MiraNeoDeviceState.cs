/*
 * Holds four integer device settings. Every get and set takes the same private lock, so single
 * reads and writes are serialized across threads.
 */
namespace CommunicationShared
{
    /**
     * Contains the state of the device
     */
    public class MiraNeoDeviceState
    {
        /// <summary>
        /// One lock is shared by all four properties. A caller's read followed by a write is still
        /// two separately locked steps.
        /// </summary>
        protected object _locker = new object();

        protected int _nextAscanAveraging;
        public int NextAscanAveraging
        {
            get { lock (_locker) { return _nextAscanAveraging; } }
            set { lock (_locker) { _nextAscanAveraging = value; } }
        }

        protected int _ascanAveraging;
        public int AscanAveraging
        {
            get { lock (_locker) { return _ascanAveraging; } }
            set { lock (_locker) { _ascanAveraging = value; } }
        }

        protected int _flatwaveCount;
        public int FlatwaveCount
        {
            get { lock (_locker) { return _flatwaveCount; } }
            set { lock (_locker) { _flatwaveCount = value; } }
        }

        protected int _lausCount;
        public int LausCount
        {
            get { lock (_locker) { return _lausCount; } }
            set { lock (_locker) { _lausCount = value; } }
        }

        public MiraNeoDeviceState()
        {
        }
    }
}
