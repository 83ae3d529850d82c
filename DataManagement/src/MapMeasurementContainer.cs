using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiraNeoGuiBasic;
using MiraNeoParameters;
using ProcessingInterfaces;
using System.Diagnostics;

namespace DataManagement
{
    /// <summary>
    /// measurement data container for map type
    /// 
    /// </summary>
    public class MapMeasurementContainer : ISectorDataContainer, IMapDataContaner
    {
        /// <summary>
        /// uzyito taky uvnit kontejneru raw data
        /// </summary>
        public class MapMeasurementShotData
        {
            /// <summary>
            /// speed data
            /// </summary>
            public short[] SpeedData;
            /// <summary>
            /// raw data
            /// </summary>
            public short[] RawData;
            /// <summary>
            /// saft data
            /// </summary>
            public ushort[] SaftData;
            /// <summary>
            /// screenshot of the GUI
            /// </summary>
            public Stream Screenshot { get; private set; }

            /// <summary>
            /// nastavit screenshot GUI
            /// </summary>
            /// <param name="screenshotStream"></param>
            public void SetScreenshot(Stream screenshotStream)
            {
                // Any earlier stream is closed and disposed first, so replacing a screenshot never
                // leaves the old one open.
                ClearScreenshot();

                // The container takes ownership of the stream: it is closed on the next
                // SetScreenshot or on Dispose, so callers must not reuse it afterwards.
                Screenshot = screenshotStream;
            }

            /// <summary>
            /// ma kontejner raw data?
            /// </summary>
            public bool HasRawData { get { return SpeedData != null && RawData != null; } }
            /// <summary>
            /// Ma kontejner vypocitana data?
            /// </summary>
            public bool HasSaftData { get { return HasRawData && SaftData != null; } }

            /// <summary>
            /// kontejner uvolni
            /// </summary>
            public void Dispose()
            {
                ClearScreenshot();
            }

            /// <summary>
            /// Closing, disposing and nulling means a second call does nothing, so Dispose may run
            /// more than once.
            /// </summary>
            private void ClearScreenshot()
            {
                if (Screenshot != null)
                {
                    Screenshot.Close();
                    Screenshot.Dispose();
                    Screenshot = null;
                }
            }
        }

        /// <summary>
        /// Maps measurement names to folders under the base path; every load, save, rename and
        /// delete goes through it.
        /// </summary>
        private readonly MeasurementOperationsHelper _measurementOperationsHelper;

        //measuremnd ids
        /// <summary>
        /// position/id of all measured shots 
        /// </summary>
        protected MapShotsItem _shotPositions;
        /// <summary>
        /// current cursor pos
        /// </summary>
        protected MapCursorPositionItem _cursorPosition;
        /// <summary>
        /// Data of the shot - RAW data especially
        /// </summary>
        protected Dictionary<(int, int), MapMeasurementShotData> _shotData = new Dictionary<(int, int), MapMeasurementShotData>();

        /// <summary>
        /// Null means runtime only (never saved); otherwise IsAutoSaved tells the autosave folder
        /// from a named measurement.
        /// </summary>
        private DataItemModel _dataDescription;

        /// <summary>
        /// Data description changed event handler
        /// </summary>
        public event Action<DataItemModel> DataDescriptionChanged;

        /// <summary>
        /// copies
        /// </summary>
        /// <param name="shotPositions"></param>
        /// <param name="cursorPosition"></param>
        /// <param name="measurementOperationsHelper"></param>
        public MapMeasurementContainer(MapShotsItem shotPositions, MapCursorPositionItem cursorPosition, MeasurementOperationsHelper measurementOperationsHelper)
        {
            _shotPositions = shotPositions;
            _cursorPosition = cursorPosition;
            _measurementOperationsHelper = measurementOperationsHelper;
        }

        /// <summary>
        /// spu data
        /// </summary>
        public DataItemModel DataDescription
        {
            get => _dataDescription;
            set
            {
                _dataDescription = value;
                // Subscribers are notified on every assignment, including null from
                // ClearMeasurement or a failed load.
                DataDescriptionChanged?.Invoke(_dataDescription);
            }
        }

        /// <summary>
        /// True, if has not been saved in Autosave folder
        /// </summary>
        public bool IsRuntime { get { return DataDescription == null; } }

        /// <summary>
        /// has already been saved in Autosave folder?
        /// </summary>
        public bool IsAutosaved { get { return DataDescription != null && DataDescription.IsAutoSaved; } }

        /// <summary>
        /// was saved under given name in projects
        /// </summary>
        public bool IsOffline { get { return DataDescription != null && !DataDescription.IsAutoSaved; } }

        /// <summary>
        /// ID of the measurement
        /// </summary>
        public int ID
        {
            get
            {
                if (DataDescription != null)
                    return DataDescription.ID;

                // -1 marks a runtime container; IDs from the helper start at 0, so -1 cannot clash
                // with them.
                return -1;
            }
        }

        /// <summary>
        /// name of the container
        /// </summary>
        public string DataName
        {
            get
            {
                if (DataDescription != null)
                    return DataDescription.DataName;

                // An empty name makes the folder path resolve to the base path itself, so saving a
                // runtime container writes straight into the base folder.
                return "";
            }
        }

        /// <summary>
        /// rucne spocita vsechny aktualni pozice shotu - je to takovy hack, neboi <see cref="MapShotsItem"/> toto nema
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            return _shotData.Count;
        }
        /// <summary>
        /// vrati shot element pro urcite souradnice
        /// </summary>
        /// <param name="posX"></param>
        /// <param name="posY"></param>
        /// <returns></returns>
        protected MapMeasurementShotData GetShot(int posX, int posY)
        {
            // Returns null for a position that has no shot rather than throwing.
            _shotData.TryGetValue((posX, posY), out var data);
            return data;
        }
        /// <summary>
        /// vrati shot element pro aktualni pozice
        /// </summary>
        /// <returns></returns>
        protected MapMeasurementShotData GetCurrentShot()
        {
            return GetShot(_cursorPosition.PositionX, _cursorPosition.PositionY);
        }

        /// <summary>
        /// vrati shor element dany indexem v dictionary
        /// </summary>
        /// <param name="ind"></param>
        /// <returns></returns>
        protected MapMeasurementShotData GetNthShot(int ind)
        {
            // The index follows the dictionary's enumeration order, which is not the grid order
            // and can shift after removals; out of range gives null.
            return _shotData.ElementAtOrDefault(ind).Value;
        }

        /// <summary>
        /// zjisti, jestli kokntejner ma RAW data
        /// </summary>
        public bool HasRawDataInCurrentShot
        {
            get
            {
                var data = GetCurrentShot();
                return data != null && data.HasRawData;
            }
        }

        /// <summary>
        /// Has some Saft data computed already?
        /// </summary>
        public bool HasAnySaftData
        {
            get
            {
                if (_shotData.Count == 0)
                    return false;
                foreach (var item in _shotData)
                {
                    if (item.Value.HasSaftData)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Has container some data?
        /// </summary>
        public bool HasData { get { return _shotData.Count > 0; } }

        /// <summary>
        /// Has container only one data?
        /// </summary>
        public bool HasOnlySingle { get { return _shotData.Count == 1; } }

        /// <summary>
        /// Has container to be secured, becasue user can select bentween e.g. better time of understand or better quality? - it has 2 shots
        /// </summary>
        public bool HasToBeLocked { get { return _shotData.Count >= 2; } }

        /// <summary>
        /// uvolnit a vymazat vsechny shot
        /// </summary>
        protected void ClearAllShots()
        {
            // Each shot's screenshot stream is disposed before the entries are dropped, otherwise
            // the open streams would be lost.
            foreach (var data in _shotData)
            {
                data.Value.Dispose();
            }
            _shotData.Clear(); //remove old data
            _shotPositions.Clear();
            // The cursor goes back to (0,0), which SetCurrentRawData rejects, so no data is stored
            // until the cursor is moved again.
            _cursorPosition.SetNewValue(0, 0);
        }

        /// <summary>
        /// vymaze kontejner. jen vymaze, nic s tim nedela
        /// </summary>
        public void ClearMeasurement()
        {
            ClearAllShots();
            DataDescription = null;
        }

        /// <summary>
        /// nastavit aktualni data - process se vola pro kazdy shot separatne
        /// </summary>
        /// <param name="speedData"></param>
        /// <param name="rawData"></param>
        public void SetCurrentRawData(short[] speedData, short[] rawData)
        {
            int curX = _cursorPosition.PositionX;
            int curY = _cursorPosition.PositionY;

            // Positions are 1-based; a cursor at 0 or below, such as after a clear, silently
            // stores nothing.
            if (curX <= 0 || curY <= 0)
            {
                return;
            }
            // A repeated shot at the same position replaces the old one, which drops its SAFT data
            // and its screenshot reference without disposing it.
            if (_shotData.ContainsKey((curX, curY)))
                _shotData.Remove((curX, curY));
            _shotData.Add((curX, curY), new MapMeasurementShotData { SpeedData = speedData, RawData = rawData });
        }

        /// <summary>
        /// get speed data from current shot
        /// </summary>
        /// <param name="array"></param>
        public void GetSpeedData(short[] array)
        {
            var data = GetCurrentShot();
            if (!(data?.SpeedData is { } speedData)) return;
            // BlockCopy counts bytes, so the length is doubled for 2-byte shorts; the target must
            // hold at least as many elements as the stored data.
            Buffer.BlockCopy(speedData, 0, array, 0, speedData.Length * 2);
        }
        /// <summary>
        /// get Raw data from current shot
        /// </summary>
        /// <param name="array"></param>
        public void GetRawData(short[] array)
        {
            var data = GetCurrentShot();
            if (!(data?.RawData is { } rawData)) return;
            Buffer.BlockCopy(rawData, 0, array, 0, rawData.Length * 2);
        }

        /// <summary>
        /// ulozit do shotu spocitane SAFT data
        /// inteligentne predela velikost alokace, pokud je treba
        /// </summary>
        public void SetRecData(ushort[] array)
        {
            var data = GetCurrentShot();
            if (data == null) return;
            int count = array.Length;
            // The buffer is reused when the size matches and reallocated only when it changes,
            // e.g. 4096 values copy 8192 bytes.
            if (data.SaftData == null || data.SaftData.Length != count)
            {
                data.SaftData = new ushort[count];
            }
            Buffer.BlockCopy(array, 0, data.SaftData, 0, count * 2);
        }

        /// <summary>
        /// ulozi 3 spocitane mrizky, ktere se pak vypisou v panelu "Values"
        /// </summary>
        /// <param name="ovf"></param>
        /// <param name="velocity"></param>
        /// <param name="delay"></param>
        public void SetComputedValues(bool ovf, int velocity, int delay)
        {
            // Records the current cursor position with its overflow flag, velocity and delay in
            // the shot list shown in the Values panel.
            _shotPositions.Add(_cursorPosition.PositionX, _cursorPosition.PositionY, ovf, velocity, delay);
        }

        /// <summary>
        /// from specific shot
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="array"></param>
        public void GetSpeedData(int ind, short[] array)
        {
            var data = GetNthShot(ind);

            if (!(data?.SpeedData is { } speedData)) return;
            Buffer.BlockCopy(speedData, 0, array, 0, speedData.Length * 2);
        }
        /// <summary>
        /// from specific shot
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="array"></param>
        public void GetRawData(int ind, short[] array)
        {
            var data = GetNthShot(ind);
            if (!(data?.RawData is { } rawData)) return;
            Buffer.BlockCopy(rawData, 0, array, 0, rawData.Length * 2);
        }

        /// <summary>
        /// to given shot
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="array"></param>
        public void SetRecData(int ind, ushort[] array)
        {
            var data = GetNthShot(ind);
            if (data == null) return;
            int count = array.Length;
            if (data.SaftData == null || data.SaftData.Length != count)
            {
                data.SaftData = new ushort[count];
            }
            Buffer.BlockCopy(array, 0, data.SaftData, 0, count * 2);
        }

        /// <summary>
        /// to given shot
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="ovf"></param>
        /// <param name="velocity"></param>
        /// <param name="delay"></param>
        public void SetComputedValues(int ind, bool ovf, int velocity, int delay)
        {
            //not needed
        }

        /// <summary>
        /// Ulozit screenshot GUI
        /// </summary>
        /// <param name="screenshot"></param>
        public void SetCurrentScreenshot(Stream screenshot)
        {
            var data = GetCurrentShot();

            data?.SetScreenshot(screenshot);
        }

        /// <summary>
        /// nacist config a vsechny data z pameti a vratit
        /// </summary>
        /// <returns></returns>
        public MapConfiguration LoadMeasurement()
        {
            string folderPath = _measurementOperationsHelper.GetFullFolderPath(DataName);

            Trace.TraceInformation("Loading measurement... " + folderPath);
            long startTicks = DateTime.Now.Ticks;

            // Old shots and cached screen data are dropped before reading, so a failed load leaves
            // the container empty rather than half-mixed.
            ClearAllShots();
            screenData = null;
            MapFileOperations fo = new MapFileOperations();

            MapConfiguration config = fo.LoadConfiguration(folderPath);
            // A missing, unreadable or empty configuration turns the container back into a runtime
            // one and returns null.
            if (config is null || config.items is null || config.items.Count == 0)
            {
                DataDescription = null;
                return null;
            }

            foreach (var item in config.items.Values)
            {
                var x = item.x;
                var y = item.y;
                // Add throws if the configuration lists the same x,y twice.
                _shotData.Add((x, y), new MapMeasurementShotData
                {
                    SpeedData = DataTypeConvertor.ToShorts(fo.LoadSpeedData(folderPath, x, y)),
                    RawData = DataTypeConvertor.ToShorts(fo.LoadRawData(folderPath, x, y)),
                    SaftData = DataTypeConvertor.ToUshorts(fo.LoadSaftData(folderPath, x, y))
                });
            }

            // Versions 1.0 and 1.2 do not record which computation technique was used, so it is
            // inferred from the raw data length of the first shot.
            if ((config.config.version == "1.0" || config.config.version == "1.2") && _shotData.Count > 0)
            {
                //for old data we need to take into account if it was measured by old or new computation tehcnique
                var data = _shotData.First().Value;
                // 4096 * 14 * 2 = 114688 samples; any other raw length sets configuration type 1.
                int old = 4096 * 14 * 2; //4096 is length of computed rows
                if (data.RawData != null && data.RawData.Length != old)
                {
                    config.config.configuration_type = 1;
                }
            }

            TimeSpan deltaTicks = TimeSpan.FromTicks(DateTime.Now.Ticks - startTicks);
            Trace.TraceInformation($"Finished loading measurement in {deltaTicks.TotalMilliseconds} ms ... ");
            return config;
        }

        /// <summary>
        /// ulozit vsechy data v kontejneru do soubooru na disk. pokud se uklada do zakalday, pak je jmeno definovane.
        /// pokud se uklada na disk do jineho adresare, pak se jamne definuje pri save as dialogu
        /// </summary>
        public void SaveMeasurement(MapConfiguration config, string[] parameters)
        {
            // Configuration and parameters are written first, into the measurement's root folder.
            ResaveConfiguration(config, parameters);
            MapFileOperations fo = new MapFileOperations();

            foreach (var item in _shotData)
            {
                // Each shot goes into its own "x_y" subfolder, the same layout LoadData reads
                // back.
                string folder = _measurementOperationsHelper.CreateMapShotFolder(DataName, item.Key.Item1, item.Key.Item2);

                fo.SaveSpeedData(folder, DataTypeConvertor.ToBytes(item.Value.SpeedData));
                fo.SaveRawData(folder, DataTypeConvertor.ToBytes(item.Value.RawData));
                fo.SaveSaftData(folder, DataTypeConvertor.ToBytes(item.Value.SaftData));
                // Shots without a screenshot are skipped inside SaveScreenshot, so no image file
                // is written for them.
                fo.SaveScreenshot(folder, item.Value.Screenshot);
            }
        }

        /// <summary>
        /// ulozit konfiguraci a parametry
        /// </summary>
        /// <param name="config"></param>
        /// <param name="parameters"></param>
        public void ResaveConfiguration(MapConfiguration config, string[] parameters)
        {
            string folderPath = _measurementOperationsHelper.GetFullFolderPath(DataName);
            MapFileOperations fo = new MapFileOperations();

            fo.SaveConfiguration(folderPath, config);
            fo.SaveParameters(folderPath, parameters);
        }

        /// <summary>
        /// ulozi zalezite po tom, jestli je to currently measuring KNXManager nebo uz ulozenej kontejner a dojde k jeho prepsani
        /// POZOR! diky nastaveni <see cref="MapToKNXManager.Measure"/> lze prepisovat konkretni kontejner (pozice) - tak se prepisujou konkretni data v konkretnim shotu
        /// if called, must save ONLY the current shot - as expected. 
        /// </summary>
        public void SaveCurrentShot()
        {
            // Only the shot under the cursor is written; the configuration is not updated here.
            var data = GetCurrentShot();
            if (data == null) return;

            string folder = _measurementOperationsHelper.CreateMapShotFolder(DataName, _cursorPosition.PositionX, _cursorPosition.PositionY);
            MapFileOperations fo = new MapFileOperations();

            fo.SaveSpeedData(folder, DataTypeConvertor.ToBytes(data.SpeedData));
            fo.SaveRawData(folder, DataTypeConvertor.ToBytes(data.RawData));
            fo.SaveSaftData(folder, DataTypeConvertor.ToBytes(data.SaftData));
            fo.SaveScreenshot(folder, data.Screenshot);
        }

        /// <summary>
        /// prejmenuje measurement na names jmeno. pokud neni nastaveno, pak vypocita defaultni - vhodne pro autouklad do tmp
        /// </summary>
        /// <param name="name"></param>
        public bool SetMeasurementName(string name)
        {
            //diciding which autosave or desired
            if (IsAutosaved)
            {
                // An autosaved measurement is moved out of the temp folder; an empty name gets a
                // generated timestamp name.
                DataDescription = _measurementOperationsHelper.RenameTmpFolder(name);
                //in the process of saving, KNXManager  is set as ActiveContainer again - need to be reverted
                return true;
            }
            else
            {
                // For a named measurement the description changes only if the source folder
                // existed; the rename reports success even when the move itself failed.
                if (_measurementOperationsHelper.RenameMeasurementFolder(DataName, name))
                {
                    DataDescription.DataName = name;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// removes only the folder and record - from pop up MapMeasurement in the MapMeasurementContainer
        /// </summary>
        public void RemoveCurrentShot()
        {
            //check if ther is the folder already
            if (DataDescription != null)
            {
                //remove directory
                _measurementOperationsHelper.RemoveMapShotFolder(DataName, _cursorPosition.PositionX, _cursorPosition.PositionY);
            }

            //also from runtime config list
            _shotPositions.Remove(_cursorPosition.PositionX, _cursorPosition.PositionY);
            // The in-memory entry is dropped without disposing its screenshot stream.
            _shotData.Remove((_cursorPosition.PositionX, _cursorPosition.PositionY));
        }

        ScreenData screenData;
        /// <summary>
        /// nastaveno v Create screen data protoze actual data se nemuzou predat... --> pomoci param v <see cref="KNXManager.OnMapSurfaceGridChanged(ChangeParams)"/>  se v <see cref="KNXManager.Process"/> ulozi parametry a k datum se dostane az v Createscreen data
        /// </summary>
        /// <param name="newData"></param>
        /// <returns></returns>
        private bool CheckAndInit(ScreenData newData)
        {
            screenData = newData;

            // Every call allocates fresh zeroed slices, so each render starts from an empty image.
            screenData.Image = new ushort[screenData.SliceCount][];

            // Each slice is one sliceWidth by sliceHeight plane, e.g. 200 x 100 gives 20000
            // values.
            int size = screenData.SliceWidth * screenData.SliceHeight;

            //init images
            for (int i = 0; i < screenData.SliceCount; i++)
            {
                screenData.Image[i] = new ushort[size];
            }

            return true;
        }


        /// <summary>
        /// Computes the screen data to be printed by the tomo renderer
        /// </summary>
        /// <param name="sliceWidth"></param>
        /// <param name="sliceHeight"></param>
        /// <param name="sliceCount"></param>
        /// <param name="sectorWidth"></param>
        /// <param name="sectorHeight"></param>
        /// <param name="sectorCount"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        /// <param name="stepH"></param>
        /// <param name="stepV"></param>
        /// <returns></returns>
        public ushort[][] CreateScreenData(int sliceWidth, int sliceHeight, int sliceCount, int sectorWidth, int sectorHeight, int sectorCount, int left, int right, int top, int bottom, float stepH, float stepV)
        {
            //INIT
            if (!CheckAndInit(new ScreenData(sliceWidth, sliceHeight, sliceCount, sectorWidth, sectorHeight, sectorCount, left, right, top, bottom, stepH, stepV)))
                return screenData.Image;

            int sectorSize = sectorWidth * sectorHeight;
            var image = screenData.Image;

            //loop the shots - wide
            for (int shot_x_index = left; shot_x_index <= right; shot_x_index++)
            {
                //high
                for (int shot_y_index = top; shot_y_index <= bottom; shot_y_index++)
                {
                    var data = GetShot(shot_x_index, shot_y_index);

                    if (data?.SaftData is null) continue;

                    // Shot offsets on the slice are the grid step times its distance from the
                    // left/top edge, rounded down; e.g. step 2.5 at index 3 gives 7.
                    int offsetW = (int)Math.Floor((shot_x_index - left) * stepH);
                    int offsetD = (int)Math.Floor((shot_y_index - top) * stepV);

                    // Each part writes only to slice offsetD + part, so parallel parts never touch
                    // the same slice row.
                    Parallel.For(0, sectorCount, part =>
                    {
                        for (int j = 0; j < sectorHeight; j++)
                        {
                            for (int i = 0; i < sectorWidth; i++)
                            {
                                // SAFT data is laid out as sectorCount blocks of sectorHeight by
                                // sectorWidth values; it must hold at least sectorCount *
                                // sectorSize values.
                                int two_d_shot_index = part * sectorSize + j * sectorWidth + i;
                                ushort rec = data.SaftData[two_d_shot_index];

                                //zamotani shotu
                                int newInd = j * sliceWidth + (offsetW + i);
                                // offsetD + part and offsetW + i must stay inside the slice count
                                // and width, otherwise the index is out of range.
                                ushort newData = image[offsetD + part][newInd];

                                // Overlapping shots merge by keeping the maximum value per pixel,
                                // so the order in which shots are processed does not matter.
                                if (rec > newData)
                                {
                                    image[offsetD + part][newInd] = rec;
                                }
                            }
                        }
                    });
                }
            }
            return image;
        }
    }
}
