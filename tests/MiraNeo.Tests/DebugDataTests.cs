/*
 * Drives the debug data controller over a temporary debug folder. One test writes emulator files
 * into the EMULATOR/BSCAN and EMULATOR/MAP trees for the 8x4 linear case and reads them back by
 * data case. The other publishes a linear measurement on the default hub and loads the copy the
 * controller saved. CreateController sets the folder and the saving flag, calls Init, and then
 * sets the 8x4 connection configuration. Each test disposes the controller in finally before the
 * class deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using DebugDataController;
using DeviceEmulator;
using Xunit;
using DataCaseEnum = DebugDataController.EmulatorDataLoader.DataCaseEnum;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The debug data controller as MainController.InitDebugDataSaver sets it up, over a temporary
    /// debug folder.
    /// </summary>
    public class DebugDataTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-debug-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(_root, true);

        private DebugDataController.DebugDataController CreateController()
        {
            var controller = new DebugDataController.DebugDataController { DebugFolder = _root, DoSaveApplicationData = true };
            controller.Init();
            // Is8x4 matches the 8x4 folders the files are written into.
            controller.SetConnectionConfiguration(new DebugDataController.DebugDataController.ConnectionConfiguration { Is8x4 = true });
            return controller;
        }

        private static void WriteShorts(string path, short[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Two bytes per short, copied in machine byte order; the equality checks need the
            // controller to read exactly this layout back.
            var bytes = new byte[data.Length * 2];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            File.WriteAllBytes(path, bytes);
        }

        [Fact]
        public void DebugMeasurementPlaysTheStoredEmulatorData()
        {
            var echo = new EchoSynthesizer();
            var speed = new short[] { 2500, 2500 };
            // Synthesised echo vectors give the raw files content that is not trivial to compare
            // against.
            var raw = echo.Vector(0, 3, 512, 1000000);
            var mapRaw = echo.Vector(1, 2, 512, 1000000);
            WriteShorts(Path.Combine(_root, "EMULATOR", "BSCAN", "8x4", "linear", "vel_data.bin"), speed);
            WriteShorts(Path.Combine(_root, "EMULATOR", "BSCAN", "8x4", "linear", "raw_data.bin"), raw);
            WriteShorts(Path.Combine(_root, "EMULATOR", "MAP", "8x4", "linear", "1_1", "raw_data.bin"), mapRaw);
            // Position 2_1 exists only as an empty folder, so the recorded map spans two positions
            // along the first axis.
            Directory.CreateDirectory(Path.Combine(_root, "EMULATOR", "MAP", "8x4", "linear", "2_1"));

            var controller = CreateController();
            try
            {
                Assert.Equal(speed, controller.GetBscanSpeedData(DataCaseEnum.S8x4, DataCaseEnum.Linear));
                Assert.Equal(raw, controller.GetBscanRawData(DataCaseEnum.S8x4, DataCaseEnum.Linear));
                // The map recorded is 2 x 1: position 3 wraps round to 1.
                Assert.Equal(mapRaw, controller.GetMapRawData(DataCaseEnum.S8x4, DataCaseEnum.Linear, 3, 1));
                // No matrix files were written, so both matrix requests return null instead of
                // throwing.
                Assert.Null(controller.GetBscanRawData(DataCaseEnum.S8x4, DataCaseEnum.Matrix));
                Assert.Null(controller.GetMapRawData(DataCaseEnum.S8x4, DataCaseEnum.Matrix, 1, 1));
            }
            finally
            {
                controller.Dispose();
            }
        }

        [Fact]
        public void MeasurementPublishedForSavingIsLoadedBack()
        {
            var controller = CreateController();
            try
            {
                var speed = new short[] { 2400, 2600 };
                var raw = new EchoSynthesizer().Vector(0, 1, 256, 1000000);
                // As MainController publishes a linear measurement on the program's hub.
                PubSub.Hub.Default.Publish(new DataToSaveLinear { SpeedData = speed, RawData = raw });

                Assert.Equal(speed, controller.LoadSpeedData());
                Assert.Equal(raw, controller.LoadLinearData());
                // Only linear data was published, so there is no matrix data to load.
                Assert.Null(controller.LoadMatrixData());
            }
            finally
            {
                controller.Dispose();
            }
        }
    }
}
