using PubSub;
using System;

namespace MiraNeoDiagnostics.AcquisitionTime
{
    /// <summary>
    /// Times the data blocks of the master and of the slave, each from its network chunks to the
    /// full block, and shows the averages in the window.
    /// </summary>
    internal class AcquisitionTimeController : IDisposable
    {
        private readonly Hub _pubsubhub;
        private AcquisitionTimeViewModel _viewModel;
        private readonly AcquisitionTimeComputer _masterComputer = new AcquisitionTimeComputer();
        private readonly AcquisitionTimeComputer _slaveComputer = new AcquisitionTimeComputer();

        public AcquisitionTimeController(Hub pubsubhub)
        {
            _pubsubhub = pubsubhub;
        }

        /// <summary>
        /// Init must run first, because it creates the view model.
        /// </summary>
        public AcquisitionTimeViewModel GetViewModel()
        {
            return _viewModel;
        }

        public void Init()
        {
            _viewModel = new AcquisitionTimeViewModel();
            _masterComputer.TimeForBlockReady += time => _viewModel.Master = time;
            _slaveComputer.TimeForBlockReady += time => _viewModel.Slave = time;
            SubscribeToEvents();
        }

        protected void SubscribeToEvents()
        {
            if (_pubsubhub != null)
            {
                _pubsubhub.Subscribe<EventNewDataFromNetworkMaster>(this, e => _masterComputer.OnDataCame(e?.Buffer));
                _pubsubhub.Subscribe<EventNewDataBlockFromDeviceCameMaster>(this, e => _masterComputer.OnBlockReceivingFinished());
                _pubsubhub.Subscribe<EventNewDataFromNetworkSlave>(this, e => _slaveComputer.OnDataCame(e?.Buffer));
                _pubsubhub.Subscribe<EventNewDataBlockFromDeviceCameSlave>(this, e => _slaveComputer.OnBlockReceivingFinished());
            }
        }

        protected void UnsubscribeFromEvents()
        {
            _pubsubhub?.Unsubscribe(this);
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
