/*
 * Keeps the catalogue of saved shot measurements and the one measurement currently on screen, and
 * moves that measurement between its runtime, autosaved and offline states. Initialize scans the
 * measurement folders through MeasurementOperationsHelper and sorts each measurement into an 8x4,
 * a 16x4 or a licence-restricted list; the list that matches the connection type is exposed as
 * active and the rest as passive. The save, rename, delete, new and default commands ask for
 * confirmation through adorner popups and sometimes a keyboard popup. They then change the folders
 * on disk, the lists and the ParameterConfig, and raise the events the UI listens to. Initialize
 * must run before any list is read or changed, and SetAdornerLayer must be called before any
 * command that shows a popup.
 */
using ControlAdornerLayer;
using DataManagement;
using GuiTranslation.Languages;
using log4net;
using LicensingEngine;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiraNeoGuiBasic;
using MiraNeoParameters;
using MiraNeoPopupControls;
using ProcessingInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WPFShared;

namespace DataManagement
{
    public abstract class ShotDataManager
    {
        /// <summary>
        /// Callback that shows or hides the busy indicator: it is called with true and a loading
        /// message when a load starts, and with false and an empty string from HideBusyIndicator.
        /// </summary>
        public Action<bool, string> ActivateBusy;

        protected ParameterConfig _config;
        protected MeasurementOperationsHelper _measurementOperationsHelper;

        protected AdornerLayerController _adorner;

        /// <summary>
        /// Measurements whose configuration type is 8x4; this list stays null until Initialize
        /// runs.
        /// </summary>
        protected List<DataItemModel> _measurements8x4;
        protected List<DataItemModel> _measurements16x4;
        /// <summary>
        /// Measurements that need a licensed feature (EBoosting or Developer) the current licence
        /// lacks; they appear only in MeasurementsPassive.
        /// </summary>
        protected List<DataItemModel> _measurementsFeature;

        /// <summary>
        /// The single measurement container shared by every command; its IsRuntime, IsAutosaved and
        /// IsOffline flags decide which branch each command takes.
        /// </summary>
        protected ShotMeasurementContainer _currentMeasurement;

        public event Action EmptyDataEvent;
        public event Action OfflineDataEvent;
        public event Action DataListRefreshEvent;
        public event Action DataBeginLoading;
        /// <summary>
        /// The argument is HideBusyIndicator, so subscribers decide when the busy indicator is
        /// cleared after loading finishes.
        /// </summary>
        public event Action<Action> DataEndLoading;
        public event Action<DataOperationResult> DataPoolChangedEvent;

        public event Action<DataItemModel> DataDescriptionChanged;

        /// <summary>
        /// ModeFolderName and GetFolderNamesToSkip are called here, before any derived constructor
        /// body has run, so overrides must not rely on fields that the derived class sets.
        /// </summary>
        public ShotDataManager(ParameterConfig config, string path)
        {
            _config = config;

            KeyboardVM = new KeyboardReplacementViewModel();

            // The helper works under path and ModeFolderName and uses "tmp" as the name of its
            // temporary folder; each file operation below goes through this one instance.
            _measurementOperationsHelper = new MeasurementOperationsHelper(path, ModeFolderName, "tmp");
            var skipFolders = GetFolderNamesToSkip();
            // A null skip list is allowed and simply adds no exclusions.
            if (skipFolders != null)
            {
                foreach (var f in skipFolders)
                {
                    _measurementOperationsHelper.AddFolderNameToSkip(f);
                }
            }

            _currentMeasurement = new ShotMeasurementContainer(_measurementOperationsHelper);
            // Forwarded to DataDescriptionChanged; Dispose removes this subscription again.
            _currentMeasurement.DataDescriptionChanged += MeasurementContainer_DataDescriptionChanged;
        }

        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _adorner = controller;
        }

        protected abstract bool IsCrack { get; }
        protected abstract string ModeFolderName { get; }

        #region Keyboard

        protected KeyboardReplacementViewModel KeyboardVM { get; set; }

        protected void ShowKeyboardPopup()
        {
            _adorner.ShowKeyboardPopup(KeyboardVM);
            // A click outside the popup closes it in the same way as cancel.
            _adorner.MouseOutsideCallback = Keyboard_MouseOutside;
        }
        /// <summary>
        /// Clearing both callbacks stops a stale apply or cancel closure from firing when the popup
        /// is next shown for a different command; TextName is left as it was, so apply callbacks
        /// can still read it after this runs.
        /// </summary>
        protected void Keyboard_MouseOutside()
        {
            KeyboardVM.ApplyCallback = null;
            KeyboardVM.CancelCallback = null;
            _adorner.Close();
        }


        #endregion

        /// <summary>
        /// A folder counts as valid only when its configuration loads and has a null items list; a
        /// configuration that fails to load or that has items returns false.
        /// </summary>
        private bool CheckMeasurementConfigurationValid(string filePath, MapFileOperations mfo)
        {
            var cfg = mfo.LoadConfiguration(filePath);
            if (cfg == null)
                return false;
            if (cfg.items == null)
                return true;
            return false;
        }

        public void Initialize()
        {
            // Licence checks are read once here and decide which measurements go to the feature
            // list below.
            bool hasEboost = _config.FeaturesContainer.HasFeature(LicensingEngine.FeatureType.EBoosting);
            bool hasDeveloper = _config.FeaturesContainer.HasFeature(LicensingEngine.FeatureType.Developer);

            var mfo = new MapFileOperations();
            var folders = _measurementOperationsHelper.GetAvailableFolders();
            if (folders != null)
            {
                // Check if MapMask of all available folders is valid
                foreach (var path in folders.ToList())
                {
                    if (!CheckMeasurementConfigurationValid(path, mfo))
                    { 
                        folders.Remove(path);
                    }
                }
            }

            var foundMeasurements = _measurementOperationsHelper.GetMeasurementsFromFileSystem(folders);

            _measurements8x4 = new List<DataItemModel>();
            _measurements16x4 = new List<DataItemModel>();
            _measurementsFeature = new List<DataItemModel>();
            var sfo = new ShotFileOperations();
            if (foundMeasurements != null)
            {
                // A measurement whose shot configuration fails to load, or a newer one whose
                // configuration_type is neither 8x4 nor 16x4, goes into none of the three lists
                // and so never appears.
                foreach (DataItemModel diModel in foundMeasurements)
                {
                    var di = diModel as DataItemModel;
                    string path = _measurementOperationsHelper.GetFullFolderPath(di.DataName);
                    var cfg = sfo.LoadConfiguration(path);
                    // check
                    if (cfg != null)
                    {
                        // The feature checks come before the version split, so a restricted
                        // measurement lands only in _measurementsFeature whatever its layout.
                        if (!hasEboost && cfg.config.IsEBoosting())
                        {
                            _measurementsFeature.Add(di);
                            continue; // skip
                        }
                        if (!hasDeveloper && cfg.config.IsDeveloper())
                        {
                            _measurementsFeature.Add(di);
                            continue; // skip
                        }
                        // Versions 1.0 and 1.2 carry no configuration type, so the layout is taken
                        // from the raw data size instead.
                        if (cfg.config.version == "1.0" || cfg.config.version == "1.2")
                        {
                            byte[] rawData = sfo.LoadRawData(path);
                            // 2 * 1024 * 112 is 229,376 bytes; a raw file of exactly that length
                            // is filed as 8x4 and any other length, for example 458,752, as 16x4.
                            if (rawData.Length == 2 * 1024 * 112) // ver 1 -> 8x4
                            {
                                _measurements8x4.Add(di);
                            }
                            else
                            {
                                _measurements16x4.Add(di);
                            }
                        }
                        else // > ver 1
                        {
                            if (cfg.config.configuration_type == (int)ConfigurationTypeEnum.TYPE_8x4)
                                _measurements8x4.Add(di);
                            if (cfg.config.configuration_type == (int)ConfigurationTypeEnum.TYPE_16x4)
                                _measurements16x4.Add(di);
                        }
                    }
                }
            }

            // The lists are sorted by the current SortType, which is name ascending by default.
            ResortAllDataLists();
        }

        protected abstract int ShotDimY_pt { get; }

        /// <summary>
        /// Wraps each model of the list that matches the connection type in a new DataItemViewModel
        /// on every enumeration; when the connection is neither type the result is null.
        /// </summary>
        public IEnumerable<DataItemViewModel> MeasurementsActive
        {
            get
            {
                if (_config.ConnectionConfiguration.IsType8x4)
                    return _measurements8x4.Select((m) => new DataItemViewModel(m));
                else if (_config.ConnectionConfiguration.IsType16x4)
                    return _measurements16x4.Select((m) => new DataItemViewModel(m));
                return null;
            }
        }

        /// <summary>
        /// Holds the other layout's measurements followed by the licence-restricted ones, so the
        /// feature items are always appended last whatever the sort order; it is null when the
        /// connection is neither type.
        /// </summary>
        public IEnumerable<DataItemViewModel> MeasurementsPassive
        {
            get
            {
                var featList = _measurementsFeature.Select((m) => new DataItemViewModel(m));

                if (_config.ConnectionConfiguration.IsType8x4)
                    return _measurements16x4.Select((m) => new DataItemViewModel(m)).Concat(featList);
                else if (_config.ConnectionConfiguration.IsType16x4)
                    return _measurements8x4.Select((m) => new DataItemViewModel(m)).Concat(featList);

                return null; 
            }
        }

        public void Activate()
        {
        }

        /// <summary>
        /// Any autosaved measurement is settled first through the save-or-discard prompt, and only
        /// after that is an opened offline measurement dropped back to runtime parameters.
        /// </summary>
        public async Task Deactivate()
        {
            // check for AutoSave
            await CheckAutoSavedData();

            if (_currentMeasurement.IsOffline)
            {
                RestoreRuntimeMeasurement();
            }
        }

        public DataSortTypeEnum SortType { get; protected set; } = DataSortTypeEnum.NAME_ASCENDING;

        /// <summary>
        /// Toggles between name ascending and descending; from any date sort it starts again at
        /// ascending, then re-sorts all lists and tells the UI to refresh.
        /// </summary>
        public void DoSortName()
        {
            switch (SortType)
            {
                case DataSortTypeEnum.NAME_ASCENDING:
                    SortType = DataSortTypeEnum.NAME_DESCENDING;
                    break;
                case DataSortTypeEnum.NAME_DESCENDING:
                    SortType = DataSortTypeEnum.NAME_ASCENDING;
                    break;
                default:
                    SortType = DataSortTypeEnum.NAME_ASCENDING;
                    break;
            }
            ResortAllDataLists();

            DataListRefreshEvent?.Invoke();
        }
        /// <summary>
        /// The same toggle as DoSortName, but on DateTime.
        /// </summary>
        public void DoSortDate()
        {
            switch (SortType)
            {
                case DataSortTypeEnum.DATE_ASCENDING:
                    SortType = DataSortTypeEnum.DATE_DESCENDING;
                    break;
                case DataSortTypeEnum.DATE_DESCENDING:
                    SortType = DataSortTypeEnum.DATE_ASCENDING;
                    break;
                default:
                    SortType = DataSortTypeEnum.DATE_ASCENDING;
                    break;
            }
            ResortAllDataLists();

            DataListRefreshEvent?.Invoke();
        }
        /// <summary>
        /// Returns a new sorted list rather than sorting in place, so callers must store the
        /// result; any SortType other than the four handled ones throws.
        /// </summary>
        protected List<DataItemModel> SortDataList(List<DataItemModel> list)
        {
            switch (SortType)
            {
                case DataSortTypeEnum.NAME_ASCENDING:
                    return list.OrderBy(o => o.DataName).ToList();
                case DataSortTypeEnum.NAME_DESCENDING:
                    return list.OrderByDescending(o => o.DataName).ToList();
                case DataSortTypeEnum.DATE_ASCENDING:
                    return list.OrderBy(o => o.DateTime).ToList();
                case DataSortTypeEnum.DATE_DESCENDING:
                    return list.OrderByDescending(o => o.DateTime).ToList();
                default:
                    throw new Exception();
            }
        }
        protected void ResortAllDataLists()
        {
            _measurements8x4 = SortDataList(_measurements8x4);
            _measurements16x4 = SortDataList(_measurements16x4);
            _measurementsFeature = SortDataList(_measurementsFeature);
        }

        /// <summary>
        /// Does nothing unless the current measurement is autosaved; otherwise the user chooses
        /// between keeping it and discarding it, and in both cases the container is cleared and
        /// EmptyDataEvent fires.
        /// </summary>
        public async Task CheckAutoSavedData()
        {
            if (!_currentMeasurement.IsAutosaved)
                return;

            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationSaveRuntime);
            if (isConfirm)
            {
                // A null name is passed on to the container, which decides what name the kept
                // measurement gets.
                _currentMeasurement.SetMeasurementName(name: null);

                // Both flags are tested separately, so the item is added to whichever lists match
                // the connection type; if neither matches, it is saved but not listed.
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    _measurements8x4.Add(_currentMeasurement.DataDescription);
                    _measurements8x4 = SortDataList(_measurements8x4);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    _measurements16x4.Add(_currentMeasurement.DataDescription);
                    _measurements16x4 = SortDataList(_measurements16x4);
                }

                DataListRefreshEvent?.Invoke();
            }
            else
            {
                // Declining deletes the folder that holds the autosaved data.
                _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
            }

            _currentMeasurement.ClearMeasurement();

            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// Unlike CheckAutoSavedData, this looks only at the disk: it asks whether the helper still
        /// holds an autosaved temp folder, without regard to the container's state.
        /// </summary>
        public async Task CheckLastAutoSavedData()
        {
            if (!_measurementOperationsHelper.IsAutoSavedMeasurementExists())
            {
                return;
            }
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationSaveRuntime);
            if (isConfirm)
            {
                // Renaming the temp folder with a null name turns it into a regular measurement
                // and returns its model for the list.
                DataItemModel dataItem = _measurementOperationsHelper.RenameTmpFolder(null);
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    _measurements8x4.Add(dataItem);
                    _measurements8x4 = SortDataList(_measurements8x4);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    _measurements16x4.Add(dataItem);
                    _measurements16x4 = SortDataList(_measurements16x4);
                }

                DataListRefreshEvent?.Invoke();
            }
            else
            {
                // Declining deletes the leftover temp folder.
                _measurementOperationsHelper?.RemoveAutosavedTempMeasurementFolder();
            }
        }

        /// <summary>
        /// Selecting the id of the measurement already loaded acts as a deselect and goes back to
        /// runtime; any other id loads that measurement.
        /// </summary>
        public void SelectData(int id)
        {
            if (id == _currentMeasurement.ID)
            {
                RestoreRuntimeMeasurement();
            }
            else
            {
                LoadSelectedMeasurement(id);
            }
        }
        /// <summary>
        /// Clears the container, switches the config back to internal parameters, then tells
        /// listeners there is no selection and no data, in that order.
        /// </summary>
        protected void RestoreRuntimeMeasurement()
        {
            _currentMeasurement.ClearMeasurement();
            _config.SetInternalParameters();
            DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType = DataOperationTypeEnum.UNSELECT });
            EmptyDataEvent?.Invoke();
        }
        /// <summary>
        /// Runs as async void, so callers cannot await it and exceptions other than the one caught
        /// below are not returned to the caller.
        /// </summary>
        protected async void LoadSelectedMeasurement(int id)
        {
            // An autosaved measurement has to be kept or discarded before the container is
            // cleared, or its data would be lost without asking.
            await CheckAutoSavedData();
            await Task.Run(() => { _currentMeasurement.ClearMeasurement(); });

            if (_config.ConnectionConfiguration.IsType8x4)
            {
                DataItemModel di = _measurements8x4.Find(m => m.ID == id);
                // If the folder of the chosen item is gone from disk, loading stops here with the
                // container already cleared.
                if (!_measurementOperationsHelper.IsMeasurementExists(di.DataName))
                    return;

                _currentMeasurement.DataDescription = di;
            }
            if (_config.ConnectionConfiguration.IsType16x4)
            {
                DataItemModel di = _measurements16x4.Find(m => m.ID == id);
                if (!_measurementOperationsHelper.IsMeasurementExists(di.DataName))
                    return;

                _currentMeasurement.DataDescription = di;
            }

            ShotConfiguration measConfig = null;
            try
            {
                // The busy indicator is shown before DataBeginLoading so that it is visible while
                // the loading runs on the thread pool.
                ActivateBusy?.Invoke(true, GuiResource.InfoLoading);
                DataBeginLoading?.Invoke();
                measConfig = await Task.Run(() => { return measConfig = _currentMeasurement.LoadMeasurement(); });
            }
            catch (Exception ex)
            {
                // A failed load is only traced; measConfig stays null, and the next step ends the
                // loading state.
                Trace.TraceWarning($"Exception in LoadSelectedMeasurement({id}):{ex}");
            }
            // проверяем прогрузился ли конфиг
            if (measConfig == null)
            {
                // The busy indicator is hidden only through DataEndLoading subscribers, which get
                // HideBusyIndicator as a callback.
                DataEndLoading?.Invoke(HideBusyIndicator);
                return;
            }
            try
            {
                // The loaded shot configuration replaces the external parameters on a background
                // thread; the IsCrack of the subclass picks which parameter set is used.
                await Task.Run(() => { _config.SetExternalParameters(measConfig, IsCrack); });
                DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType = DataOperationTypeEnum.SELECT, DataItem = _currentMeasurement.DataDescription });
                OfflineDataEvent?.Invoke();
            }
            finally
            {
                // The finally block ends the loading state even if applying the parameters or one
                // of the handlers throws.
                DataEndLoading?.Invoke(HideBusyIndicator);
            }
        }

        private void HideBusyIndicator()
        {
            ActivateBusy?.Invoke(false, string.Empty);
        }

        #region Database Functions

        /// <summary>
        /// Returns true when the name is free or the user agrees to overwrite it; if overwritten,
        /// the old entry is removed from the matching list and its folder is deleted before the
        /// caller saves.
        /// </summary>
        protected async Task<bool> CheckNewName(string name)
        {
            if (_measurementOperationsHelper.IsMeasurementExists(name))
            {
                var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
                var ownerIsConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationOverwriteDataset);
                if (!ownerIsConfirm)
                    return false;

                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    DataItemModel di4 = _measurements8x4.Find(m => m.DataName == name);
                    _measurements8x4.Remove(di4);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    DataItemModel di16 = _measurements16x4.Find(m => m.DataName == name);
                    _measurements16x4.Remove(di16);
                }

                _measurementOperationsHelper.RemoveMeasurementFolder(name);

                DataListRefreshEvent?.Invoke();
            }
            return true;
        }

        /// <summary>
        /// Saving needs SAFT data; an autosaved measurement asks for a new name, while an offline
        /// one is saved again in place.
        /// </summary>
        public void DoDatasetSave()
        {
            if (!HasSaftData)
                return;

            if (_currentMeasurement.IsAutosaved)
            {
                // Cancel only closes the popup; apply closes it first and then saves under the
                // typed name, and an empty name is ignored.
                KeyboardVM.CancelCallback = Keyboard_MouseOutside;
                KeyboardVM.ApplyCallback = () =>
                {
                    Keyboard_MouseOutside();
                    string name = KeyboardVM.TextName;
                    if (!string.IsNullOrEmpty(name))
                    {
                        SaveRuntimeMeasurement(name);
                    }
                };
                // The name is prefilled with the mode folder followed by a backslash, so the user
                // types the rest of a path under that folder.
                KeyboardVM.TextName = ModeFolderName + "\\";
                ShowKeyboardPopup();
                
            }
            else if (_currentMeasurement.IsOffline)
            {
                ResaveOfflineMeasurement();
            }
        }
        /// <summary>
        /// The name is checked for an overwrite before the measurement is given it, so a declined
        /// overwrite leaves the autosaved data untouched.
        /// </summary>
        protected async void SaveRuntimeMeasurement(string name)
        {
            var isConfirm = await CheckNewName(name);
            if (!isConfirm)
                return;

            _currentMeasurement.SetMeasurementName(name);
            if (_config.ConnectionConfiguration.IsType8x4)
            {
                _measurements8x4.Add(_currentMeasurement.DataDescription);
                _measurements8x4 = SortDataList(_measurements8x4);
            }
            if (_config.ConnectionConfiguration.IsType16x4)
            {
                _measurements16x4.Add(_currentMeasurement.DataDescription);
                _measurements16x4 = SortDataList(_measurements16x4);
            }

            // After saving, the container is cleared, so the screen goes back to an empty runtime
            // state rather than showing the saved measurement.
            _currentMeasurement.ClearMeasurement();

            DataListRefreshEvent?.Invoke();
            EmptyDataEvent?.Invoke();
        }
        protected async void ResaveOfflineMeasurement()
        {
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationResaveDataset);
            if (!isConfirm)
                return;

            // Writes the current config's shot configuration and parameters back into the opened
            // measurement, after confirmation.
            _currentMeasurement.ResaveReconstruction(_config.GetShotConfiguration(IsCrack), _config.GetShotParameters(IsCrack));
        }
        /// <summary>
        /// Renaming applies only to offline measurements; autosaved and runtime states do nothing.
        /// </summary>
        public void DoDatasetRename()
        {
            if (_currentMeasurement.IsAutosaved)
            {
                return;
            }
            else if (_currentMeasurement.IsOffline)
            {
                KeyboardVM.CancelCallback = Keyboard_MouseOutside;
                KeyboardVM.ApplyCallback = () =>
                {
                    Keyboard_MouseOutside();
                    string name = KeyboardVM.TextName;
                    // An empty name or one equal to the current name is ignored, so no overwrite
                    // prompt is shown for an unchanged name.
                    if (!string.IsNullOrEmpty(name) && _currentMeasurement.DataName != name)
                    {
                        RenameOfflineMeasurement(name);
                    }
                };
                KeyboardVM.TextName = _currentMeasurement.DataName;
                ShowKeyboardPopup();
                
            }
        }
        /// <summary>
        /// The list is only re-sorted, not added to, because it already holds the item that
        /// LoadSelectedMeasurement placed in the container.
        /// </summary>
        protected async void RenameOfflineMeasurement(string name)
        {
            var isConfirm = await CheckNewName(name);
            if (!isConfirm)
                return;

            if (_currentMeasurement.SetMeasurementName(name))
            {
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    _measurements8x4 = SortDataList(_measurements8x4);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    _measurements16x4 = SortDataList(_measurements16x4);
                }

                DataListRefreshEvent?.Invoke();

                // SELECT is raised again so listeners pick up the renamed item.
                DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType = DataOperationTypeEnum.SELECT, DataItem = _currentMeasurement.DataDescription });
            }
        }
        /// <summary>
        /// Copies the current measurement's folder into a folder the user picks; the method returns
        /// without copying if the dialog is cancelled.
        /// </summary>
        public void DoDatasetShare()
        {
            var coDialog = new CommonOpenFileDialog();
            coDialog.IsFolderPicker = true;
            if (coDialog.ShowDialog() != CommonFileDialogResult.Ok)
                return;

            var path = coDialog.FileName;

            _measurementOperationsHelper.CopyMeasurementFolder(_currentMeasurement.DataName, path);
        }
        public void DoDatasetDelete()
        {
            if (_currentMeasurement.IsOffline)
            {
                RemoveOfflineMeasurement();
            }
        }
        /// <summary>
        /// The list entry and folder are found through the current measurement's ID; afterwards the
        /// config goes back to internal parameters and the screen is emptied.
        /// </summary>
        protected async void RemoveOfflineMeasurement()
        {
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationDeleteDataset);
            if (!isConfirm)
                return;

            if (_config.ConnectionConfiguration.IsType8x4)
            {
                DataItemModel di4 = _measurements8x4.Find(m => m.ID == _currentMeasurement.ID);
                _measurements8x4.Remove(di4);
                _measurementOperationsHelper.RemoveMeasurementFolder(di4.DataName);
            }
            if (_config.ConnectionConfiguration.IsType16x4)
            {
                DataItemModel di16 = _measurements16x4.Find(m => m.ID == _currentMeasurement.ID);
                _measurements16x4.Remove(di16);
                _measurementOperationsHelper.RemoveMeasurementFolder(di16.DataName);
            }

            _config.SetInternalParameters();
            _currentMeasurement.ClearMeasurement();

            DataListRefreshEvent?.Invoke();
            EmptyDataEvent?.Invoke();
        }
        /// <summary>
        /// In the runtime state there is nothing to replace, so the method returns; an autosaved
        /// measurement is discarded, and an offline one starts a new runtime measurement from its
        /// parameters.
        /// </summary>
        public void DoDatasetNew()
        {
            if (_currentMeasurement.IsRuntime)
            {
                return;
            }
            else if (_currentMeasurement.IsAutosaved)
            {
                ClearRuntimeMeasurement();
            }
            else if (_currentMeasurement.IsOffline)
            {
                CloneOfflineMeasurement();
            }
        }
        /// <summary>
        /// After confirmation, deletes the autosaved folder and clears the container.
        /// </summary>
        protected async void ClearRuntimeMeasurement()
        {
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationCreateCurrent);
            if (!isConfirm)
                return;

            _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
            _currentMeasurement.ClearMeasurement();

            EmptyDataEvent?.Invoke();
            
        }
        /// <summary>
        /// The offline measurement's shot parameters are cloned before the switch to internal
        /// parameters, so the new runtime measurement starts with the settings of the dataset that
        /// was open.
        /// </summary>
        protected async void CloneOfflineMeasurement()
        {
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationCreateCurrent);
            if (!isConfirm)
                return;

            _currentMeasurement.ClearMeasurement();
            DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType = DataOperationTypeEnum.UNSELECT });
            _config.CloneShotParameters(IsCrack);
            _config.SetInternalParameters();

            EmptyDataEvent?.Invoke();
        }
        /// <summary>
        /// Resets to default shot parameters; the autosaved and offline states also drop the
        /// current measurement, while the runtime state keeps its data.
        /// </summary>
        public void DoDatasetDefault()
        {
            if (_currentMeasurement.IsRuntime)
            {
                CreateDefaultMeasurement_Runtime();
            }
            else if (_currentMeasurement.IsAutosaved)
            {
                CreateDefaultMeasurment_Autosaved();
            }
            else if (_currentMeasurement.IsOffline)
            {
                CreateDefaultMeasurment_Offline();
            }
        }
        protected async void CreateDefaultMeasurement_Runtime()
        {
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationCreateDefault);
            if (!isConfirm)
                return;

            // устанавливаем заводские настройки
            _config.SetShotDefaultParameters();
        }
        protected async void CreateDefaultMeasurment_Autosaved()
        {
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationCreateDefault);
            if (!isConfirm)
                return;

            // удаляем временный (автосохраняемый) файл
            _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
            _currentMeasurement.ClearMeasurement();
            // устанавливаем заводские настройки
            _config.SetShotDefaultParameters();

            EmptyDataEvent?.Invoke();
        }
        protected async void CreateDefaultMeasurment_Offline()
        {
            var helper = new AdornerPopupWindowHelper() { Adorner = _adorner };
            var isConfirm = await helper.ShowConfirmationWindow(GuiResource.ConfirmationCreateDefault);
            if (!isConfirm)
                return;

            // The offline measurement is deselected and the switch to internal parameters happens
            // before the defaults are applied, so the defaults end up in the runtime parameter
            // set.
            _currentMeasurement.ClearMeasurement();

            DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType = DataOperationTypeEnum.UNSELECT });
            _config.SetInternalParameters();
            _config.SetShotDefaultParameters();

            EmptyDataEvent?.Invoke();
        }
        /// <summary>
        /// Discards an autosaved measurement without asking; other states are left unchanged.
        /// </summary>
        public void ThrowAwayCurrentMeasurement()
        {
            if (_currentMeasurement.IsAutosaved)
            {
                _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
                _currentMeasurement.ClearMeasurement();

                EmptyDataEvent?.Invoke();
            }
        }

        #endregion

        #region from Model

        /// <summary>
        /// Exposes the current container through the interface for sector data.
        /// </summary>
        public ISectorDataContainer SectorDataContainer
        {
            get
            {
                return _currentMeasurement;
            }
        }
        public bool HasRawData 
        {
            get
            {
                return _currentMeasurement.HasRawData;
            }
        }
        public bool HasSaftData
        {
            get
            {
                return _currentMeasurement.HasSaftData;
            }
        }

        public bool IsRuntime
        { 
            get 
            {
                return _currentMeasurement.IsRuntime;
            }
        }

        /// <summary>
        /// Passes newly captured runtime speed and raw samples on to the current container.
        /// </summary>
        public void SetRuntimeRawData(short[] speedData, short[] rawData)
        {
            _currentMeasurement.SetRawData(speedData, rawData);
        }

        /// <summary>
        /// Only a runtime measurement is written: it gets a new temp folder, the screenshot and the
        /// current shot configuration and parameters. In other states the stream is still disposed
        /// when doDisposeScreenshotStream is true, so the caller's ownership choice is kept in both
        /// cases.
        /// </summary>
        public void FlushCurrentMeasurement(System.IO.Stream screenshot, bool doDisposeScreenshotStream = true)
        {
            if (_currentMeasurement.IsRuntime)
            {
                DataItemModel dataItem = _measurementOperationsHelper.CreateTempMeasurementFolder();
                _currentMeasurement.DataDescription = dataItem;
                _currentMeasurement.SetScreenshot(screenshot);
                _currentMeasurement.SaveMeasurement(_config.GetShotConfiguration(IsCrack), _config.GetShotParameters(IsCrack), doDisposeScreenshotStream);
            }
            else
            {
                if (doDisposeScreenshotStream)
                {
                    screenshot?.Dispose();
                }
            }
        }

        protected void MeasurementContainer_DataDescriptionChanged(DataItemModel newModel)
        {
            DataDescriptionChanged?.Invoke(newModel);
        }

        #endregion

        /// <summary>
        /// The X and Z sizes come from the config's calculator and the Y size from the subclass;
        /// all three are passed on to the container.
        /// </summary>
        public ushort[][] CreateScreenData()
        {
            return _currentMeasurement.CreateScreenData(_config.Calculator.ShotDimX_pt, _config.Calculator.ShotDimZ_pt, ShotDimY_pt);
        }

        /// <summary>
        /// Removes the handler added in the constructor, so the container no longer holds a
        /// reference back to this manager.
        /// </summary>
        public void Dispose()
        {
            if (_currentMeasurement != null)
            {
                _currentMeasurement.DataDescriptionChanged -= MeasurementContainer_DataDescriptionChanged;
            }
        }
        /// <summary>
        /// Folder names returned here are excluded from the helper's folder scan; null means no
        /// exclusions.
        /// </summary>
        public abstract List<string> GetFolderNamesToSkip();
    }
}
