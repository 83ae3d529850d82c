using WPFShared;

namespace SensorControlLibrary
{
    /// <summary>
    /// Result of the array self-check per sensor: passed or not, the signal-to-noise value and the
    /// similarity to the best neighbour.
    /// </summary>
    public class ArraySelfcheckResultViewModel : ViewModelBase
    {
        private bool[] _status;
        private float[] _medb;
        private float[] _simpc;

        public bool[] Status
        {
            get { return _status; }
            protected set { Set(ref _status, value); }
        }

        public float[] Medb
        {
            get { return _medb; }
            protected set { Set(ref _medb, value); }
        }

        public float[] Simpc
        {
            get { return _simpc; }
            protected set { Set(ref _simpc, value); }
        }

        public void Clear()
        {
            this.Status = null;
            this.Medb = null;
            this.Simpc = null;
        }

        public void Update(bool[] status, float[] medb, float[] simpc)
        {
            this.Status = status;
            this.Medb = medb;
            this.Simpc = simpc;
        }
    }
}
