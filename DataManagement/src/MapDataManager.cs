/*
 * Keeps the saved map measurements on disk sorted into lists, and drives the one measurement
 * container that is shown on screen. Initialize scans the MAP folder through the operations
 * helper, drops folders whose configuration cannot be loaded, and puts each measurement into an
 * 8x4, 16x4 or license-blocked list; MeasurementsActive and MeasurementsPassive pick from these by
 * the connection's configuration type. The shared _currentMeasurement is runtime, autosaved or
 * offline, and each Do* command branches on that state, usually after a confirmation popup on the
 * adorner layer. Results reach the UI only through the events. ShowKeyboardPopup dereferences
 * _adorner, so SetAdornerLayer must be called before any save or rename.
 */
using ControlAdornerLayer;
using GuiTranslation.Languages;
using LicensingEngine;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiraNeoParameters;
using MiraNeoPopupControls;
using ProcessingInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WPFShared;
using MiraNeoGuiBasic;

namespace DataManagement
{
    public class MapDataManager: IDisposable
    {
        /// <summary>
        /// This is a public delegate field, not an event. It is invoked with true and a status text
        /// while loading or processing, and with false and an empty string through
        /// HideBusyIndicator.
        /// </summary>
        public Action<bool, string> ActivateBusy;
        public event Action EmptyDataEvent;
        public event Action EmptyPositionEvent;
        public event Action OfflineDataEvent;
        public event Action DataListRefreshEvent;
        public event Action DataBeginLoading;
        /// <summary>
        /// Subscribers get HideBusyIndicator as the argument and decide when to run it, so the busy
        /// indicator stays up until they finish their own work.
        /// </summary>
        public event Action<Action> DataEndLoading;
        /// <summary>
        /// Carries SELECT with the loaded item when an offline measurement becomes current or is
        /// renamed. It carries UNSELECT when the view leaves an offline measurement.
        /// </summary>
        public event Action<DataOperationResult> DataPoolChangedEvent;
        public event Action<DataItemModel> DataDescriptionChanged;

        protected ParameterConfig _config;
        /// <summary>
        /// Subfolder under the root path that holds the map measurements. The save keyboard also
        /// uses it, followed by a backslash, as the default name text.
        /// </summary>
        private const string MAP_FOLDER = "MAP";
        private readonly MeasurementOperationsHelper _measurementOperationsHelper;
        protected AdornerLayerController _adorner;

        /// <summary>
        /// These three lists split the measurements found on disk: 8x4, 16x4, and those whose
        /// configuration needs a license that is not held. Every sort assigns a new list, so an
        /// enumerable returned earlier keeps reading the old list object.
        /// </summary>
        protected List<DataItemModel> _measurements8x4;
        protected List<DataItemModel> _measurements16x4;
        protected List<DataItemModel> _measurementsFeature;

        /// <summary>
        /// Created once in the constructor and reset with ClearMeasurement, never replaced. Its
        /// IsRuntime, IsAutosaved and IsOffline flags choose the branch taken by each command.
        /// </summary>
        protected MapMeasurementContainer _currentMeasurement;

        public MapDataManager(ParameterConfig config, string path)
        {
            _config=config;
            KeyboardVM = new KeyboardReplacementViewModel();
            // The helper is created before the container because the container receives it and
            // does its file work through it.
            _measurementOperationsHelper = new MeasurementOperationsHelper(path, MAP_FOLDER, "tmp");
            _measurementOperationsHelper.AddFolderNameToSkip("CRACK");
            _measurementOperationsHelper.AddFolderNameToSkip("BSCAN");

            _currentMeasurement = new MapMeasurementContainer(_config.MapShots, _config.MapCursorPosition, _measurementOperationsHelper);
            // Forwards the container's description changes through this class's own event. Dispose
            // removes this handler again.
            _currentMeasurement.DataDescriptionChanged += MeasurementContainer_DataDescriptionChanged;
        }

        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _adorner=controller;
        }

        protected KeyboardReplacementViewModel KeyboardVM { get; set; }

        protected void ShowKeyboardPopup()
        {
            _adorner.ShowKeyboardPopup(KeyboardVM);
            // The callback is set after the popup is shown, so a click outside the popup closes it
            // and drops the pending callbacks.
            _adorner.MouseOutsideCallback=Keyboard_MouseOutside;
        }

        /// <summary>
        /// Also serves as the CancelCallback, and the apply lambdas call it first. It does not
        /// clear TextName, and the apply lambdas rely on that when they read the name after closing
        /// the popup.
        /// </summary>
        protected void Keyboard_MouseOutside()
        {
            KeyboardVM.ApplyCallback=null;
            KeyboardVM.CancelCallback=null;
            _adorner.Close();
        }

        /// <summary>
        /// A folder passes only if its configuration loads and has a non-null items collection.
        /// Initialize later calls items.First() on version 1.0 and 1.2 configurations, and that
        /// call needs the collection.
        /// </summary>
        private bool CheckMeasurementConfigurationValid(string filePath, MapFileOperations mfo)
        {
            MapConfiguration measConfig = mfo.LoadConfiguration(filePath);
            if (measConfig==null)
                return false;
            if (measConfig.items==null)
                return false;
            return true;
        }

        /// <summary>
        /// Rebuilds all three lists from disk and sorts them with the current SortType. It raises
        /// no event, so the caller must refresh the view itself.
        /// </summary>
        public void Initialize()
        {
            //Get state of license/feature, if not, don't show (filter out)
            bool bEBoostingLicensed = _config.FeaturesContainer.HasFeature(FeatureType.EBoosting);
            bool bDeveloperLicensed = _config.FeaturesContainer.HasFeature(FeatureType.Developer);

            List<DataItemModel> measurements = null;

            MapFileOperations mfo = new MapFileOperations();
            List<string> folders = _measurementOperationsHelper.GetAvailableFolders();

            if (folders != null)
            {
                // The loop iterates a copy, so that removing invalid folders from the original
                // list does not invalidate the enumerator.
                foreach (string path in folders.ToList())
                {
                    if (!CheckMeasurementConfigurationValid(path, mfo))
                        folders.Remove(path);
                }
            }

            measurements = _measurementOperationsHelper.GetMeasurementsFromFileSystem(folders);


            // The lists are created anew, so a repeated Initialize replaces the earlier content
            // instead of appending to it.
            _measurements8x4=new List<DataItemModel>();
            _measurements16x4=new List<DataItemModel>();
            _measurementsFeature=new List<DataItemModel>();

            if (measurements!=null)
            {
                foreach (var measurement in measurements)
                {
                    string path = _measurementOperationsHelper.GetFullFolderPath(measurement.DataName);
                    // The configuration is loaded a second time here, from the full folder path of
                    // each measurement. If it comes back null, the measurement ends up in no list.
                    var measConfig = mfo.LoadConfiguration(path);
                    if (measConfig!=null)
                    {
                        // The license checks come first, so an EBoosting or Developer measurement
                        // without the matching license goes to the feature list, whatever its
                        // version or type.
                        if (!bEBoostingLicensed && measConfig.config.IsEBoosting())
                        {
                            _measurementsFeature.Add(measurement);
                        }
                        else if (!bDeveloperLicensed && measConfig.config.IsDeveloper())
                        {
                            _measurementsFeature.Add(measurement);
                        }
                        else if (measConfig.config.version=="1.0" || measConfig.config.version=="1.2")
                        {
                            var mic = measConfig.items.First().Value;
                            var data = mfo.LoadRawData(path, mic.x, mic.y);
                            if (data.Length==229376)
                            {
                                _measurements8x4.Add(measurement);
                            }
                            else
                            {
                                _measurements16x4.Add(measurement);
                            }
                        }
                        else if (measConfig.config.configuration_type==(int)ConfigurationTypeEnum.TYPE_8x4)
                        {
                            _measurements8x4.Add(measurement);
                        }
                        else if (measConfig.config.configuration_type==(int)ConfigurationTypeEnum.TYPE_16x4)
                        {
                            _measurements16x4.Add(measurement);
                        }
                    }
                }
            }
            ResortAllDataLists();
        }

        
        /// <summary>
        /// Select is lazy, so each enumeration creates new DataItemViewModel objects. The 8x4 check
        /// comes first, and null is returned when neither type flag is set, so callers must check
        /// for null.
        /// </summary>
        public IEnumerable<DataItemViewModel> MeasurementsActive
        {
            get
            {
                if (_config.ConnectionConfiguration.IsType8x4)
                    return _measurements8x4.Select(m => new DataItemViewModel(m));

                if (_config.ConnectionConfiguration.IsType16x4)
                    return _measurements16x4.Select(m => new DataItemViewModel(m));

                return null;
            }
        }

        /// <summary>
        /// Returns the list of the other connection type, with the license-blocked measurements
        /// appended after it. It is null under the same condition as MeasurementsActive.
        /// </summary>
        public IEnumerable<DataItemViewModel> MeasurementsPassive
        {
            get
            {
                var listFeature = _measurementsFeature.Select(m => new DataItemViewModel(m));

                if (_config.ConnectionConfiguration.IsType8x4)
                    return _measurements16x4.Select(m => new DataItemViewModel(m)).Concat(listFeature);

                if (_config.ConnectionConfiguration.IsType16x4)
                    return _measurements8x4.Select(m => new DataItemViewModel(m)).Concat(listFeature);

                return null;
            }
        }

        public void Activate()
        {
        }

        /// <summary>
        /// First offers to keep any autosaved data. That check clears an autosaved container, so
        /// the offline branch runs only when an offline measurement is shown.
        /// </summary>
        public async Task Deactivate()
        {
            await CheckAutoSavedData();
            if (_currentMeasurement.IsOffline)
            {
                RestoreRuntimeMeasurement();
            }
        }

        public DataSortTypeEnum SortType { get; protected set; } = DataSortTypeEnum.NAME_ASCENDING;

        /// <summary>
        /// Toggles between the two name orders. From any date order it starts at NAME_ASCENDING;
        /// for example, DATE_DESCENDING becomes NAME_ASCENDING.
        /// </summary>
        public void DoSortName()
        {
            switch (SortType)
            {
                case DataSortTypeEnum.NAME_ASCENDING: SortType=DataSortTypeEnum.NAME_DESCENDING; break;
                case DataSortTypeEnum.NAME_DESCENDING: SortType=DataSortTypeEnum.NAME_ASCENDING; break;
                default: SortType=DataSortTypeEnum.NAME_ASCENDING; break;
            }
            ResortAllDataLists();
            DataListRefreshEvent?.Invoke();
        }

        public void DoSortDate()
        {
            switch (SortType)
            {
                case DataSortTypeEnum.DATE_ASCENDING: SortType=DataSortTypeEnum.DATE_DESCENDING; break;
                case DataSortTypeEnum.DATE_DESCENDING: SortType=DataSortTypeEnum.DATE_ASCENDING; break;
                default: SortType=DataSortTypeEnum.DATE_ASCENDING; break;
            }
            ResortAllDataLists();
            DataListRefreshEvent?.Invoke();
        }

        /// <summary>
        /// Returns a new sorted list and leaves the argument unchanged. Callers must assign the
        /// result back.
        /// </summary>
        protected List<DataItemModel> SortDataList(List<DataItemModel> list)
        {
            switch (SortType)
            {
                case DataSortTypeEnum.NAME_ASCENDING: return list.OrderBy(o => o.DataName).ToList();
                case DataSortTypeEnum.NAME_DESCENDING: return list.OrderByDescending(o => o.DataName).ToList();
                case DataSortTypeEnum.DATE_ASCENDING: return list.OrderBy(o => o.DateTime).ToList();
                case DataSortTypeEnum.DATE_DESCENDING: return list.OrderByDescending(o => o.DateTime).ToList();
                // Throws for any SortType value outside the four handled orders.
                default: throw new Exception();
            }
        }

        protected void ResortAllDataLists()
        {
            _measurements8x4=SortDataList(_measurements8x4);
            _measurements16x4=SortDataList(_measurements16x4);
            _measurementsFeature=SortDataList(_measurementsFeature);
        }

        /// <summary>
        /// Does nothing unless the container holds autosaved data. On yes, the measurement gets a
        /// null name and is added to the list of the current connection type. On no, its folder is
        /// deleted. In both cases the container is cleared and EmptyDataEvent is raised.
        /// </summary>
        public async Task CheckAutoSavedData()
        {
            if (!_currentMeasurement.IsAutosaved)
                return;

            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doSave = await win.ShowConfirmationWindow(GuiResource.ConfirmationSaveRuntime);

            if (doSave)
            {
                _currentMeasurement.SetMeasurementName(null);
                // Only the list that matches the connection type receives the item. If neither
                // type flag is set, the data stays on disk but appears in no list until the next
                // Initialize.
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    _measurements8x4.Add(_currentMeasurement.DataDescription);
                    _measurements8x4=SortDataList(_measurements8x4);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    _measurements16x4.Add(_currentMeasurement.DataDescription);
                    _measurements16x4=SortDataList(_measurements16x4);
                }
                DataListRefreshEvent?.Invoke();
            }
            else
            {
                _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
            }
            _currentMeasurement.ClearMeasurement();
            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// Asks the disk rather than the container, so it also covers an autosaved folder that the
        /// container does not hold. Unlike CheckAutoSavedData, it neither clears the container nor
        /// raises EmptyDataEvent.
        /// </summary>
        public async Task CheckLastAutoSavedData()
        {
            if (!_measurementOperationsHelper.IsAutoSavedMeasurementExists())
                return;

            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doSave = await win.ShowConfirmationWindow(GuiResource.ConfirmationSaveRuntime);

            if (doSave)
            {
                // The description returned by the rename becomes the list entry.
                var createdDescr = _measurementOperationsHelper.RenameTmpFolder(null);
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    _measurements8x4.Add(createdDescr);
                    _measurements8x4=SortDataList(_measurements8x4);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    _measurements16x4.Add(createdDescr);
                    _measurements16x4=SortDataList(_measurements16x4);
                }
                DataListRefreshEvent?.Invoke();
            }
            else
            {
                _measurementOperationsHelper?.RemoveAutosavedTempMeasurementFolder();
            }
        }

        /// <summary>
        /// Selecting the id of the measurement already shown works as a toggle back to runtime.
        /// LoadSelectedMeasurement is async void, so this method returns before loading finishes.
        /// </summary>
        public void SelectData(int id)
        {
            if (id==_currentMeasurement.ID)
            {
                RestoreRuntimeMeasurement();
                return;
            }

            LoadSelectedMeasurement(id);
        }

        /// <summary>
        /// Order: clear the container, switch to internal parameters, raise UNSELECT so listeners
        /// drop the selection, then raise EmptyDataEvent.
        /// </summary>
        protected void RestoreRuntimeMeasurement()
        {
            _currentMeasurement.ClearMeasurement();

            _config.SetInternalParameters();
            DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType=DataOperationTypeEnum.UNSELECT });

            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// Resolves any autosaved data first, clears the container off the UI thread, and looks up
        /// the id in the list of the current connection type. It then loads the configuration on
        /// the thread pool and applies it as external parameters. Only after that are SELECT and
        /// OfflineDataEvent raised.
        /// </summary>
        protected async void LoadSelectedMeasurement(int id)
        {
            await CheckAutoSavedData();

            await Task.Run(() => { _currentMeasurement.ClearMeasurement(); });

            if (_config.ConnectionConfiguration.IsType8x4)
            {
                // Only the active list is searched. If the folder no longer exists, the method
                // returns with the container already cleared and raises no event.
                var m = _measurements8x4.Find(n => n.ID == id);
                if (!_measurementOperationsHelper.IsMeasurementExists(m.DataName))
                    return;

                _currentMeasurement.DataDescription=m;
            }
            else if (_config.ConnectionConfiguration.IsType16x4)
            {
                var m = _measurements16x4.Find(n => n.ID == id);
                if (!_measurementOperationsHelper.IsMeasurementExists(m.DataName))
                    return;

                _currentMeasurement.DataDescription=m;
            }

            //--- Load and Activate
            MapConfiguration measConfig = null;

            // Any exception during loading is traced and then handled like a null configuration,
            // which ends loading without raising a selection.
            try
            {
                ActivateBusy?.Invoke(true, GuiResource.InfoLoading);
                DataBeginLoading?.Invoke();
                measConfig=await Task.Run(() => { return _currentMeasurement.LoadMeasurement(); });
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Exception in LoadSelectedMeasurement({id}):{ex}");
            }

            if (measConfig==null)
            {
                DataEndLoading?.Invoke(HideBusyIndicator);
                return;
            }

            // The finally block makes DataEndLoading run even when SetExternalParameters throws.
            // That exception then leaves this async void method unhandled.
            try
            {
                ActivateBusy?.Invoke(true, GuiResource.InfoProcessing);
                await Task.Run(() => { _config.SetExternalParameters(measConfig); });

                // This runs after the await, so the events are raised back on the context that
                // called the method, not on the thread pool.
                DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType=DataOperationTypeEnum.SELECT, DataItem=_currentMeasurement.DataDescription });
                OfflineDataEvent?.Invoke();
            }
            finally
            {
                DataEndLoading?.Invoke(HideBusyIndicator);
            }
        }

        private void HideBusyIndicator()
        {
            ActivateBusy?.Invoke(false, string.Empty);
        }

        /// <summary>
        /// Returns false only when the name already exists and the user refuses to overwrite. When
        /// the user accepts, the old entry is removed from the active list and its folder is
        /// deleted before the caller saves. If the name exists on disk but not in the list, Find
        /// yields null and Remove does nothing.
        /// </summary>
        protected async Task<bool> CheckNewName(string name)
        {
            if (_measurementOperationsHelper.IsMeasurementExists(name))
            {
                var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
                bool doSave = await win.ShowConfirmationWindow(GuiResource.ConfirmationOverwriteDataset);

                if (!doSave)
                    return false;

                //clear and remove from list
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    var m = _measurements8x4.Find(z => z.DataName == name);
                    _measurements8x4.Remove(m);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    var m = _measurements16x4.Find(z => z.DataName == name);
                    _measurements16x4.Remove(m);
                }
                _measurementOperationsHelper.RemoveMeasurementFolder(name);
                DataListRefreshEvent?.Invoke();
            }
            return true;
        }

        /// <summary>
        /// Without data nothing happens. Autosaved data asks for a name through the keyboard popup,
        /// and offline data is resaved after a confirmation. A runtime container that holds data
        /// matches neither branch and is not saved.
        /// </summary>
        public void DoDatasetSave()
        {
            if (!_currentMeasurement.HasData)
                return;

            if (_currentMeasurement.IsAutosaved)
            {
                KeyboardVM.CancelCallback=Keyboard_MouseOutside;
                KeyboardVM.ApplyCallback=() =>
                {
                    Keyboard_MouseOutside();
                    string name = KeyboardVM.TextName;
                    // An empty name is ignored, and the autosaved data stays as it is.
                    if (!string.IsNullOrEmpty(name))
                    {
                        SaveRuntimeMeasurement(name);
                    }
                };
                KeyboardVM.TextName=MAP_FOLDER+"\\";
                ShowKeyboardPopup();
                return;
            }

            if (_currentMeasurement.IsOffline)
            {
                ResaveOfflineMeasurement();
                return;
            }
        }

        /// <summary>
        /// After the name check, the container's description is added to the active list and
        /// re-sorted. The container is then cleared, so the screen goes empty and the new entry
        /// appears in the list.
        /// </summary>
        protected async void SaveRuntimeMeasurement(string name)
        {
            bool save = await CheckNewName(name);
            if (!save)
                return;

            _currentMeasurement.SetMeasurementName(name);
            if (_config.ConnectionConfiguration.IsType8x4)
            {
                _measurements8x4.Add(_currentMeasurement.DataDescription);
                _measurements8x4=SortDataList(_measurements8x4);
            }
            if (_config.ConnectionConfiguration.IsType16x4)
            {
                _measurements16x4.Add(_currentMeasurement.DataDescription);
                _measurements16x4=SortDataList(_measurements16x4);
            }
            _currentMeasurement.ClearMeasurement();
            DataListRefreshEvent?.Invoke();
            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// Writes the current map configuration and parameters into the offline measurement's
        /// files. The list does not change.
        /// </summary>
        protected async void ResaveOfflineMeasurement()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doSave = await win.ShowConfirmationWindow(GuiResource.ConfirmationResaveDataset);

            if (!doSave)
                return;

            _currentMeasurement.ResaveConfiguration(_config.GetMapConfiguration(), _config.GetMapParameters());
        }

        /// <summary>
        /// Renaming applies only to offline measurements. Autosaved ones return at once, and
        /// runtime ones match no branch.
        /// </summary>
        public void DoDatasetRename()
        {
            if (_currentMeasurement.IsAutosaved)
                return;

            if (_currentMeasurement.IsOffline)
            {
                KeyboardVM.CancelCallback=Keyboard_MouseOutside;
                KeyboardVM.ApplyCallback=() =>
                {
                    Keyboard_MouseOutside();
                    string name = KeyboardVM.TextName;
                    // The unchanged name is skipped. Otherwise CheckNewName would find the
                    // measurement's own folder, offer to overwrite it, and on confirmation delete
                    // it.
                    if (!string.IsNullOrEmpty(name) && _currentMeasurement.DataName!=name)
                    {
                        RenameOfflineMeasurement(name);
                    }
                };

                KeyboardVM.TextName=_currentMeasurement.DataName;
                ShowKeyboardPopup();
            }
        }

        /// <summary>
        /// SetMeasurementName reports success. Only then is the list re-sorted, without replacing
        /// the entry, and SELECT is raised again so listeners pick up the new name.
        /// </summary>
        protected async void RenameOfflineMeasurement(string name)
        {
            bool save = await CheckNewName(name);
            if (!save)
                return;

            var r= _currentMeasurement.SetMeasurementName(name);
            if (r)
            {
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    _measurements8x4=SortDataList(_measurements8x4);
                }
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    _measurements16x4=SortDataList(_measurements16x4);
                }
                DataListRefreshEvent?.Invoke();
                DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType=DataOperationTypeEnum.SELECT, DataItem=_currentMeasurement.DataDescription });
            }
        }

        /// <summary>
        /// Shows a folder picker and copies the current measurement's folder into the chosen
        /// directory. The container state is not checked; whatever DataName currently holds is
        /// used.
        /// </summary>
        public void DoDatasetShare()
        {
            CommonOpenFileDialog sfd = new CommonOpenFileDialog();
            sfd.IsFolderPicker=true;
            var res = sfd.ShowDialog();

            if (res != CommonFileDialogResult.Ok)
                return;

            string dirPath = sfd.FileName;
            _measurementOperationsHelper.CopyMeasurementFolder(_currentMeasurement.DataName, dirPath);
        }

        public void DoDatasetDelete()
        {
            // Only offline measurements can be deleted here; autosaved data is discarded through
            // DoDatasetNew or ThrowAwayCurrentMeasurement.
            if (_currentMeasurement.IsOffline)
            {
                RemoveOfflineMeasurement();
            }
        }
        /// <summary>
        /// After confirmation, the entry whose ID equals the current one is removed from the active
        /// list and its folder is deleted. Parameters go back to internal before the container is
        /// cleared and the empty events fire.
        /// </summary>
        protected async void RemoveOfflineMeasurement()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doDel = await win.ShowConfirmationWindow(GuiResource.ConfirmationDeleteDataset);

            if (!doDel)
                return;

            //clear and remove from list
            if (_config.ConnectionConfiguration.IsType8x4)
            {
                var m = _measurements8x4.Find(z => z.ID == _currentMeasurement.ID);
                _measurements8x4.Remove(m);
                _measurementOperationsHelper.RemoveMeasurementFolder(m.DataName);
            }
            if (_config.ConnectionConfiguration.IsType16x4)
            {
                var m = _measurements16x4.Find(z => z.ID == _currentMeasurement.ID);
                _measurements16x4.Remove(m);
                _measurementOperationsHelper.RemoveMeasurementFolder(m.DataName);
            }
            _config.SetInternalParameters();
            _currentMeasurement.ClearMeasurement();
            DataListRefreshEvent?.Invoke();
            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// Shot deletion applies to autosaved and offline data. A runtime container matches no
        /// branch.
        /// </summary>
        public void DoShotDelete()
        {
            if (_currentMeasurement.IsAutosaved)
            {
                RemoveAutosavedShot();
                return;
            }

            if (_currentMeasurement.IsOffline)
            {
                RemoveOfflineShot();
                return;
            }
        }

        /// <summary>
        /// After the shot is removed, remaining shots are resaved, and parameters are unlocked once
        /// the container no longer needs locking, which pairs with the lock in
        /// FlushCurrentMeasurement. If no shot remains, the whole autosaved folder is deleted and
        /// the description is set to null.
        /// </summary>
        protected async void RemoveAutosavedShot()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doDel = await win.ShowConfirmationWindow(GuiResource.ConfirmationDeleteShotItem);

            if (!doDel)
                return;

            _currentMeasurement.RemoveCurrentShot();
            if (_currentMeasurement.HasData)
            {
                _currentMeasurement.ResaveConfiguration(_config.GetMapConfiguration(), _config.GetMapParameters());
                if (!_currentMeasurement.HasToBeLocked)
                    _config.UnlockParameters();

                EmptyPositionEvent?.Invoke();
            }
            else
            {
                _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
                _currentMeasurement.DataDescription=null;
                EmptyDataEvent?.Invoke();
            }
        }

        protected async void RemoveOfflineShot()
        {
            //ignore if one shot
            if (_currentMeasurement.HasOnlySingle)
                return;

            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doDel = await win.ShowConfirmationWindow(GuiResource.ConfirmationDeleteShotItem);

            if (!doDel)
                return;

            _currentMeasurement.RemoveCurrentShot();
            _currentMeasurement.ResaveConfiguration(_config.GetMapConfiguration(), _config.GetMapParameters());

            EmptyPositionEvent?.Invoke();
        }

        /// <summary>
        /// A runtime container is already new. Autosaved data is discarded, and an offline
        /// measurement is left as it is on disk while its parameters are carried into a fresh
        /// runtime container.
        /// </summary>
        public void DoDatasetNew()
        {
            if (_currentMeasurement.IsRuntime)
                return;

            if (_currentMeasurement.IsAutosaved)
            {
                ClearRuntimeMeasurement();
                return;
            }

            if (_currentMeasurement.IsOffline)
            {
                CloneOfflineMeasurement();
                return;
            }
        }
        protected async void ClearRuntimeMeasurement()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doClear = await win.ShowConfirmationWindow(GuiResource.ConfirmationCreateCurrent);

            if (!doClear)
                return;

            // The autosaved folder is deleted before clearing, because DataName is read from the
            // container.
            _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
            _currentMeasurement.ClearMeasurement();
            EmptyDataEvent?.Invoke();
        }
        /// <summary>
        /// Unlike ClearRuntimeMeasurement, no folder is deleted. The offline dataset stays in the
        /// lists, UNSELECT is raised, and CloneMapParameters runs before SetInternalParameters.
        /// </summary>
        protected async void CloneOfflineMeasurement()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doClear = await win.ShowConfirmationWindow(GuiResource.ConfirmationCreateCurrent);

            if (!doClear)
                return;

            _currentMeasurement.ClearMeasurement();
            DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType=DataOperationTypeEnum.UNSELECT });
            _config.CloneMapParameters();
            _config.SetInternalParameters();
            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// Branches on the container state; each variant confirms first and ends with
        /// SetMapDefaultParameters.
        /// </summary>
        public void DoDatasetDefault()
        {
            if (_currentMeasurement.IsRuntime)
            {
                CreateDefaultMeasurement_Runtime();
                return;
            }

            if (_currentMeasurement.IsAutosaved)
            {
                CreateDefaultMeasurment_Autosaved();
                return;
            }

            if (_currentMeasurement.IsOffline)
            {
                CreateDefaultMeasurment_Offline();
                return;
            }
        }

        /// <summary>
        /// Only the parameters are reset to their defaults. Nothing on disk or in the container
        /// changes.
        /// </summary>
        protected async void CreateDefaultMeasurement_Runtime()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doCreate = await win.ShowConfirmationWindow(GuiResource.ConfirmationCreateDefault);

            if (!doCreate)
                return;

            _config.SetMapDefaultParameters();
        }

        /// <summary>
        /// The autosaved folder is deleted and the container cleared before the defaults are
        /// applied.
        /// </summary>
        protected async void CreateDefaultMeasurment_Autosaved()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doCreate = await win.ShowConfirmationWindow(GuiResource.ConfirmationCreateDefault);

            if (!doCreate)
                return;

            _measurementOperationsHelper?.RemoveMeasurementFolder(_currentMeasurement.DataName);
            _currentMeasurement.ClearMeasurement();

            _config.SetMapDefaultParameters();
            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// The offline files are kept. The view unselects them, switches to internal parameters,
        /// and then applies the defaults.
        /// </summary>
        protected async void CreateDefaultMeasurment_Offline()
        {
            var win = new AdornerPopupWindowHelper(null) { Adorner=_adorner };
            bool doCreate = await win.ShowConfirmationWindow(GuiResource.ConfirmationCreateDefault);

            if (!doCreate)
                return;

            _currentMeasurement.ClearMeasurement();

            DataPoolChangedEvent?.Invoke(new DataOperationResult() { DataOperationType=DataOperationTypeEnum.UNSELECT });
            _config.SetInternalParameters();
            _config.SetMapDefaultParameters();
            EmptyDataEvent?.Invoke();
        }

        /// <summary>
        /// Discards autosaved data without a confirmation popup. Any other state is ignored.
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

        /// <summary>
        /// The same container is exposed under two interfaces, so both views always see the same
        /// measurement.
        /// </summary>
        public ISectorDataContainer SectorDataContainer { get { return _currentMeasurement; } }

        public IMapDataContaner MapDataContainer { get { return _currentMeasurement; } }

        public bool HasRawDataInCurrentShot { get { return _currentMeasurement.HasRawDataInCurrentShot; } }

        public bool HasAnySaftData { get { return _currentMeasurement.HasAnySaftData; } }

        public bool HasOnlySingle { get { return _currentMeasurement.HasOnlySingle; } }

        public bool IsRuntime { get { return _currentMeasurement.IsRuntime; } }

        public bool IsOffline { get { return _currentMeasurement.IsOffline; } }

        /// <summary>
        /// Stores the data in the container's current shot. Nothing reaches disk until
        /// FlushCurrentMeasurement.
        /// </summary>
        public void SetRuntimeRawData(Int16[] speedData, Int16[] rawData)
        {
            _currentMeasurement.SetCurrentRawData(speedData, rawData);
        }

        /// <summary>
        /// The screenshot is attached first in every state. A runtime container gets a new
        /// temporary folder, its description and a full save. Autosaved data gets a resaved
        /// configuration plus the current shot, and parameters are locked when the container
        /// requires it. Offline data is saved the same way, but without locking.
        /// </summary>
        public void FlushCurrentMeasurement(Stream screenshot)
        {
            _currentMeasurement.SetCurrentScreenshot(screenshot);

            if (_currentMeasurement.IsRuntime)
            {
                var createdDescr = _measurementOperationsHelper.CreateTempMeasurementFolder();

                _currentMeasurement.DataDescription = createdDescr;
                _currentMeasurement.SaveMeasurement(_config.GetMapConfiguration(), _config.GetMapParameters());
                return;
            }

            if (_currentMeasurement.IsAutosaved)
            {
                _currentMeasurement.ResaveConfiguration(_config.GetMapConfiguration(), _config.GetMapParameters());
                _currentMeasurement.SaveCurrentShot();

                if (_currentMeasurement.HasToBeLocked)
                    _config.LockParameters();

                return;
            }

            if (_currentMeasurement.IsOffline)
            {
                _currentMeasurement.ResaveConfiguration(_config.GetMapConfiguration(), _config.GetMapParameters());
                _currentMeasurement.SaveCurrentShot();
                return;
            }
        }

        protected void MeasurementContainer_DataDescriptionChanged(DataItemModel newModel)
        {
            DataDescriptionChanged?.Invoke(newModel);
        }

        /// <summary>
        /// The area starts as the single cursor point; for example, a cursor at (40, 10) gives x
        /// 40..40 and y 10..10, which SINGLE keeps. WIDE widens x across the shots at the cursor's
        /// Y, DEEP widens y at the cursor's X, and ALL takes the bounding box of all shots.
        /// </summary>
        public UInt16[][] CreateScreenData()
        {
            var p = _config.MapCursorPosition;
            int minX_in_px = p.PositionX;
            int maxX_in_px = p.PositionX;
            int minY_in_px = p.PositionY;
            int maxY_in_px = p.PositionY;

            switch (_config.MapCompound.Compound)
            {
                case MapCompoundEnum.WIDE:
                    _config.MapShots.ComputeAreaX(_config.MapCursorPosition.PositionY, out minX_in_px, out maxX_in_px);
                    break;
                case MapCompoundEnum.DEEP:
                    _config.MapShots.ComputeAreaY(_config.MapCursorPosition.PositionX, out minY_in_px, out maxY_in_px);
                    break;
                case MapCompoundEnum.ALL:
                    minX_in_px=_config.MapShots.Left;
                    maxX_in_px=_config.MapShots.Right;
                    minY_in_px=_config.MapShots.Top;
                    maxY_in_px=_config.MapShots.Bottom;
                    break;
                case MapCompoundEnum.SINGLE:
                    break;
            }

            var s = _config.Calculator;
            // The calculator's map, shot and B-scan dimensions and map steps are passed along with
            // the pixel area.
            return _currentMeasurement.CreateScreenData(s.MapDimX_pt, s.MapDimZ_pt, s.MapDimY_pt, s.ShotDimX_pt, s.ShotDimZ_pt, s.BscanDimY_pt, minX_in_px, maxX_in_px, minY_in_px, maxY_in_px, s.MapStepX_pt, s.MapStepY_pt);
        }

        /// <summary>
        /// Only the event subscription from the constructor is undone. The container and the helper
        /// are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_currentMeasurement!=null)
            {
                _currentMeasurement.DataDescriptionChanged-=MeasurementContainer_DataDescriptionChanged;
            }
        }
    }
}
