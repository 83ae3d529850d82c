using System;
using System.Collections.Generic;
using System.IO;
using ControlAdornerLayer;
using DataManagement;
using MiraNeoInterfaces;
using WPFShared;

namespace MiraNeoExperimentalMode
{
    /// <summary>
    /// Experimental LAUS mode: the LAUS screen's requests arm the device's LAUS function, and each
    /// block of LAUS data is saved for the selected transmitter-receiver pair, which is then marked
    /// measured and the selection moves on to the next pair.
    /// </summary>
    public class ExperimentalController : IMiraDesktopController
    {
        public event Action<Action> InvokeActionInMainThread;
        public event Action<IMiraDesktopController> Disposing;
        /// <summary>
        /// Raised when the LAUS function changes; the host then sends the measuring state that
        /// IsTFM and IsPlain select.
        /// </summary>
        public event Action LausFunctionChangedEvent;

        public Action<bool, string> ActivateBusy { get; set; }
        public IReportingControllerScreenshot ReportingController { get; set; }

        /// <summary>
        /// LAUS with total focusing: every transmitter fires and all receivers record.
        /// </summary>
        public bool IsTFM { get; protected set; }
        /// <summary>
        /// Plain LAUS; nothing on the LAUS screen selects it.
        /// </summary>
        public bool IsPlain { get; protected set; }

        protected ParameterConfig _config;
        protected string _lausPath;
        protected LausViewModel _lausViewModel;

        public ViewModelBase SubMenuViewModel => null;
        public ViewModelBase InfoViewModel => null;
        public ViewModelBase MainViewModel => _lausViewModel;
        public ViewModelBase PanelViewModel => null;

        public void Initialize(ParameterConfig config)
        {
            _config = config;
            InvokeActionInMainThread?.Invoke(CreateViewModels);
        }

        /// <summary>
        /// The host joins the flat wave, chirp and LAUS folders with '#'; LAUS data goes to the
        /// third, which is made here.
        /// </summary>
        public void SetDataPath(string dataPath)
        {
            _lausPath = dataPath.Split('#')[2];
            FileSystemHelper.CreateDirectoryIfNotExists(_lausPath);
        }

        protected void CreateViewModels()
        {
            _lausViewModel = new LausViewModel();
            _lausViewModel.DoLausMeasurementEvent += LausViewModel_DoLausMeasurementEvent;
            _lausViewModel.ClearLausMeasurementEvent += LausViewModel_ClearLausMeasurementEvent;
        }

        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _lausViewModel.SetAdornerLayer(controller);
        }

        public void UpdateGuiLanguage()
        {
            _lausViewModel?.RefreshDataBindings();
        }

        public void SetAsActive()
        {
        }

        public void SetAsPassive()
        {
        }

        private void LausViewModel_DoLausMeasurementEvent(bool isExtendedLength, int measurementNumber,
                                                          List<int> transmitters, List<int> receivers)
        {
            IsTFM = true;
            LausFunctionChangedEvent?.Invoke();
        }

        /// <summary>
        /// One file per data block: laus_T_R_N.bin, T and R the pair's positions from 1, N the block.
        /// </summary>
        public void SetLausData(short[] data1, short[] data2, short[] data3, short[] data4)
        {
            int tr = _lausViewModel.Transmitter;
            int re = _lausViewModel.Receiver;
            short[][] blocks = { data1, data2, data3, data4 };
            for (int n = 0; n < blocks.Length; n++)
            {
                if (blocks[n] != null)
                {
                    FileHelper.SaveDataToFile(Path.Combine(_lausPath, GetFilePrefix(tr, re) + (n + 1) + ".bin"),
                                              DataTypeConvertor.ToBytes(blocks[n]));
                }
            }

            InvokeActionInMainThread?.Invoke(() =>
            {
                _lausViewModel.SetExist(tr, re, true);
                _lausViewModel.GoToNextPosition();
            });
        }

        /// <summary>
        /// -1, -1 clears every pair.
        /// </summary>
        private void LausViewModel_ClearLausMeasurementEvent(int tr, int re)
        {
            string pattern = tr < 0 ? "laus_*.bin" : GetFilePrefix(tr, re) + "*.bin";
            foreach (string file in Directory.GetFiles(_lausPath, pattern))
            {
                File.Delete(file);
            }

            if (tr < 0)
                _lausViewModel.SetExist(false);
            else
                _lausViewModel.SetExist(tr, re, false);
        }

        protected static string GetFilePrefix(int tr, int re)
        {
            return "laus_" + (tr + 1) + "_" + (re + 1) + "_";
        }

        public void Dispose()
        {
            if (_lausViewModel != null)
            {
                _lausViewModel.DoLausMeasurementEvent -= LausViewModel_DoLausMeasurementEvent;
                _lausViewModel.ClearLausMeasurementEvent -= LausViewModel_ClearLausMeasurementEvent;
            }
            Disposing?.Invoke(this);
        }
    }
}
