/*
 * Runs the save and load path of DataManagement end to end against real files under a temporary
 * root made for each test. A manager is filled with runtime data and flushed, the temporary
 * measurement folder is renamed as the user would name it, and a second manager over the same data
 * path lists the measurement and loads it back. The constructor creates the root and redirects
 * XDG_DATA_HOME into it before any config is built, and Dispose restores the earlier value and
 * deletes the root. Each ParameterConfig made in a test therefore reads and writes its parameter
 * file inside that root. The named collection keeps these tests from running in parallel with
 * other test classes in the same collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataManagement;
using LicensingEngine;
using MiraNeoParameters;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// Save and load of shots and parameter sets through DataManagement, in temporary folders.
    /// ParameterConfig keeps its files under the user's local application data, which Mono takes
    /// from XDG_DATA_HOME, so each test points that at its own folder.
    /// </summary>
    [Collection("Application data folder")]
    public class DataManagementTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance, and xUnit builds a new instance for each test, so no two
        /// tests share a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-data-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor overwrites the variable, so Dispose can restore it; if
        /// it was unset, restoring null removes the variable again.
        /// </summary>
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public DataManagementTests()
        {
            Directory.CreateDirectory(_root);
            // The appdata subfolder is not created here; the corrupt-file test creates the folders
            // it needs before writing into them.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "appdata"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            // The recursive delete removes everything the test wrote, data folders and parameter
            // files alike.
            Directory.Delete(_root, true);
        }

        // As MainController.CreateParameters builds it.
        private static ParameterConfig CreateConfig()
        {
            var config = new ParameterConfig { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            // Parameters are created before Init so that there are parameters for Init to fill.
            config.CreateParameters();
            // In these tests Init is where a new config picks up values saved by an earlier one,
            // or keeps its defaults when the stored file cannot be parsed.
            config.Init();
            return config;
        }

        /// <summary>
        /// One B-scan shot through the whole cycle: capture with gains 30 and 40, flush, rename,
        /// reload with a second manager on the same config, then check the parameters, raw and
        /// reconstructed data, and the return to the live parameters.
        /// </summary>
        [Fact]
        public async Task ShotIsAutosavedNamedListedAndLoadedWithItsParameters()
        {
            string dataPath = Path.Combine(_root, "data");
            var config = CreateConfig();
            config.AnalogGain.SetNewValue(30);
            config.ColorGain.SetNewValue(40);

            var manager = new BscanDataManager(config, dataPath);
            manager.Initialize();
            var calc = config.Calculator;
            // 64 speed values from -32 to 31 and 256 raw values 0, 7, 14 up to 1785, all within
            // short range, so any reordering or truncation on the way back shows up.
            short[] speed = Enumerable.Range(0, 64).Select(i => (short)(i - 32)).ToArray();
            short[] raw = Enumerable.Range(0, 256).Select(i => (short)(i * 7)).ToArray();
            // The reconstruction has exactly ShotDimX × ShotDimZ × BscanDimY points of the
            // calculator's geometry; i % 65000 keeps every value inside ushort.
            ushort[] saft = Enumerable.Range(0, calc.ShotDimX_pt * calc.ShotDimZ_pt * calc.BscanDimY_pt)
                                      .Select(i => (ushort)(i % 65000)).ToArray();
            manager.SetRuntimeRawData(speed, raw);
            manager.SectorDataContainer.SetRecData(saft);
            // The flush writes the shot to the temporary measurement folder, which RenameTmpFolder
            // then moves to BSCAN/wall.
            manager.FlushCurrentMeasurement(null);
            // The name the user types in the keyboard pop-up (SaveRuntimeMeasurement).
            new MeasurementOperationsHelper(dataPath, "BSCAN").RenameTmpFolder(Path.Combine("BSCAN", "wall"));

            // The live parameters move on; loading the shot shows its own and locks them.
            config.AnalogGain.SetNewValue(10);
            // A second manager over the same path and config acts as the next visit to the mode,
            // and it must list exactly one measurement.
            var loader = new BscanDataManager(config, dataPath);
            loader.Initialize();
            var item = Assert.Single(loader.MeasurementsActive);
            Assert.EndsWith("wall", item.LabelName);
            // Loading completes asynchronously and signals through OfflineDataEvent; the 30 s wait
            // bounds a slow machine.
            var loaded = new ManualResetEventSlim();
            loader.OfflineDataEvent += loaded.Set;
            loader.SelectData(item.ID);
            Assert.True(loaded.Wait(30000));

            // The loaded shot replaced the live gain of 10 with its stored 30 and 40, and disabled
            // the gain control while the shot is shown.
            Assert.Equal(30, config.AnalogGain.Gain);
            Assert.Equal(40, config.ColorGain.Gain);
            Assert.False(config.AnalogGain.IsEnabled);
            var restored = new short[raw.Length];
            loader.SectorDataContainer.GetRawData(restored);
            Assert.Equal(raw, restored);
            // CreateScreenData returns the reconstruction in pieces; flattened in order, they must
            // equal the whole stored array.
            Assert.Equal(saft, loader.CreateScreenData().SelectMany(s => s));

            // Leaving the mode returns to the live data and the user's own parameters.
            await loader.Deactivate();
            // After Deactivate the gain of 10, set after the flush, is back and the control is
            // enabled again.
            Assert.Equal(10, config.AnalogGain.Gain);
            Assert.True(config.AnalogGain.IsEnabled);
        }

        /// <summary>
        /// Two map shots are flushed at successive X positions, and a fresh config then loads them,
        /// so the computed values reach that config's MapShots grid and not the one that recorded
        /// them.
        /// </summary>
        [Fact]
        public void MapShotsAreAutosavedOneByOneAndLoadedBack()
        {
            string dataPath = Path.Combine(_root, "data");
            var config = CreateConfig();
            var manager = new MapDataManager(config, dataPath);
            manager.Initialize();
            // Two shots along X, each reconstructed (SetRecData, SetComputedValues) and flushed.
            for (int i = 0; i < 2; i++)
            {
                // Shot i carries raw 100 + i, reconstruction 200 + i and velocity 2500 + i, so
                // every loaded value shows which shot it came from.
                manager.SetRuntimeRawData(new short[] { 1, 2, 3 }, Enumerable.Repeat((short)(100 + i), 16).ToArray());
                manager.SectorDataContainer.SetRecData(Enumerable.Repeat((ushort)(200 + i), 8).ToArray());
                manager.SectorDataContainer.SetComputedValues(false, 2500 + i, 7);
                manager.FlushCurrentMeasurement(null);
                // Moving the cursor between flushes gives the second shot its own position.
                config.MapCursorPosition.IncrementPositionX(0);
            }
            new MeasurementOperationsHelper(dataPath, "MAP").RenameTmpFolder(Path.Combine("MAP", "bridge"));

            var next = CreateConfig();
            var loader = new MapDataManager(next, dataPath);
            loader.Initialize();
            var item = Assert.Single(loader.MeasurementsActive);
            var loaded = new ManualResetEventSlim();
            loader.OfflineDataEvent += loaded.Set;
            loader.SelectData(item.ID);
            Assert.True(loaded.Wait(30000));

            // The second shot, velocity 2501, reads back from position (2, 1) after one cursor
            // step along X.
            Assert.Equal(2501, next.MapShots.Get(2, 1).computed_velocity);
            Assert.Equal(2, loader.MapDataContainer.GetCount());
            var raw = new short[16];
            // Index 1 is the second stored shot, whose 16 raw values were all 101.
            loader.MapDataContainer.GetRawData(1, raw);
            Assert.All(raw, v => Assert.Equal(101, v));
        }

        /// <summary>
        /// SaveMeasurementParameters writes into the redirected application data, and Init of the
        /// next config reads gain 33 and averaging 16 back.
        /// </summary>
        [Fact]
        public void MeasurementParametersAreSavedAndRestoredOnTheNextStart()
        {
            var config = CreateConfig();
            config.AnalogGain.SetNewValue(33);
            config.AscanAveraging.SetNewValue(16);
            config.SaveMeasurementParameters();

            var next = CreateConfig();
            Assert.Equal(33, next.AnalogGain.Gain);
            Assert.Equal(16, next.AscanAveraging.Averaging);
        }

        [Fact]
        public void IncompleteOrCorruptFilesLoadNothing()
        {
            // A corrupt parameter file keeps the values as they were; a file that is not there has none.
            int gain = CreateConfig().AnalogGain.Gain;
            // The parameter file inside the redirected data home; a truncated JSON object is
            // written there so the next config cannot parse it.
            string paramsFile = Path.Combine(_root, "appdata", "Northwind Devices", "MiraNeoDesktop", "measurement_parameters.json");
            Directory.CreateDirectory(Path.GetDirectoryName(paramsFile));
            File.WriteAllText(paramsFile, "{ \"analog_gain\": ");
            // With the file unparsable, the new config keeps the default gain measured before the
            // file existed.
            Assert.Equal(gain, CreateConfig().AnalogGain.Gain);
            // A folder without a parameter file gives null rather than an exception, while a null
            // path throws ArgumentNullException.
            Assert.Null(new MeasurementParametersManager(Path.Combine(_root, "none")).LoadParameters());
            Assert.Throws<ArgumentNullException>(() => new MeasurementParametersManager(null).LoadParameters());

            // A shot folder without its reconstruction is not loaded and the container is cleared.
            var helper = new MeasurementOperationsHelper(_root, "BSCAN");
            // A shot is saved through the container and then loses saft_data.bin, its
            // reconstruction file.
            var shot = new ShotMeasurementContainer(helper);
            shot.SetRawData(new short[4], new short[8]);
            shot.SetRecData(new ushort[2]);
            // The folder is made under the helper's root as _root/broken, the path the delete and
            // the configuration test below rely on.
            shot.DataDescription = helper.CreateMeasurementFolder("broken");
            shot.SaveMeasurement(CreateConfig().GetShotConfiguration(false), new string[0]);
            File.Delete(Path.Combine(_root, "broken", "saft_data.bin"));
            // Loading the stripped folder returns null and leaves the container in its runtime
            // state.
            Assert.Null(shot.LoadMeasurement());
            Assert.True(shot.IsRuntime);

            // An unreadable configuration is reported as null too.
            File.WriteAllText(Path.Combine(_root, "broken", "config.m3d"), "not json");
            // With config.m3d replaced by text that is not JSON, LoadConfiguration returns null
            // instead of throwing.
            Assert.Null(new ShotFileOperations().LoadConfiguration(Path.Combine(_root, "broken")));
        }
    }
}
