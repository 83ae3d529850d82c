/*
 * Runs the array self-check on one raw frame: splits it into noise and signal buffers, computes
 * per-sensor results, shows them in the view model and saves the frame with the results. Init must
 * come first; it creates the view model through InvokeActionInMainThread, so without a subscriber
 * the view model stays null and SetData or IsActive would fail.
 */
using DataManagement;
using MiraNeoParameters;
using MiraNeoPopupControls;
using System;

namespace MiraNeoDesktop
{
    public class ArraySelfcheckController: IDisposable
    {
        /// <summary>
        /// A raw frame must be exactly 1179648 + 4194304 = 5373952 samples: noise first, then
        /// signals.
        /// </summary>
        private const int NOISE_LENGTH = 1179648;
        private const int SIGNALS_LENGTH = 4194304;

        private short[] _noise = new short[NOISE_LENGTH];
        private short[] _signals = new short[SIGNALS_LENGTH];

        protected SelfcheckViewModel _mainViewModel;
        protected ArraySelfcheckDataManager _dataManager;

        public event Action<ArraySelfcheckController> Disposing;
        public event Action<Action> InvokeActionInMainThread;

        public void Init(string dataPath)
        {
            InvokeActionInMainThread?.Invoke(CreateViewModels);
           _dataManager = new ArraySelfcheckDataManager(dataPath);
        }

        /// <summary>
        /// After Dispose the buffers are null, so SetData must not be called again.
        /// </summary>
        public void Dispose()
        {
            _noise = null;
            _signals = null;
            Disposing?.Invoke(this);
        }
        public SelfcheckViewModel MainViewModel
        {
            get
            {
                return _mainViewModel;
            }
        }

        protected void CreateViewModels()
        {
            _mainViewModel = new SelfcheckViewModel();
            _mainViewModel.Clear();
        }

        public bool IsActive
        {
            get
            {
                return _mainViewModel.IsActve;
            }
        }


        public void SetData(short[] rawData)
        {
            // A null or wrongly sized frame clears the display instead of throwing and is not
            // saved.
            if ((rawData == null) || (rawData.Length != NOISE_LENGTH + SIGNALS_LENGTH))
            {
                _mainViewModel.Clear();
                return;
            }

            // BlockCopy counts bytes, hence the sizeof(short) factors on offsets and lengths.
            Buffer.BlockCopy(rawData, 0, _noise, 0, NOISE_LENGTH * sizeof(short));
            Buffer.BlockCopy(rawData, NOISE_LENGTH * sizeof(short), _signals, 0, SIGNALS_LENGTH * sizeof(short));
            
            ArraySelcheckProcessing.Do(_noise, _signals, out bool[] status, out float[] medb, out float[] simpc);

            _mainViewModel.Update(status, medb, simpc);

            _dataManager.Save(rawData, status, medb, simpc);
        }
    }
}
