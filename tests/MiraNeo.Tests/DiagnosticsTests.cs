/*
 * Feeds the diagnostics controllers and the command watcher through a private hub with the events
 * the communication engine produces, then checks what their view models show or what is logged.
 * The acquisition-time test measures bytes and time per block for each device, the performance
 * test measures the time from a short press to full data, and the watcher test pairs started and
 * finished commands by name. Two of the tests also check that nothing more is handled after
 * Dispose.
 */
using System;
using System.Linq;
using System.Threading;
using CommunicationShared.Constants;
using log4net;
using log4net.Appender;
using log4net.Config;
using MiraNeoDiagnostics;
using MiraNeoDiagnostics.AcquisitionTime;
using MiraNeoDiagnostics.PerformanceEstimation;
using PubSub;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The diagnostics window's controllers and the watchers, fed through a hub with the events
    /// MainController publishes from the communication engine.
    /// </summary>
    public class DiagnosticsTests
    {
        private readonly Hub _hub = new Hub();

        [Fact]
        public void AcquisitionTimeAveragesEachDevicesBlocksFromFirstChunkToFullBlock()
        {
            var controller = new AcquisitionTimeController(_hub);
            controller.Init();
            var vm = controller.GetViewModel();

            // The first chunk opens a block for the master and starts its clock; the 30 ms sleep
            // makes the time spent measurable.
            _hub.Publish(new EventNewDataFromNetworkMaster(new byte[3]));
            Thread.Sleep(30);
            _hub.Publish(new EventNewDataFromNetworkMaster(new byte[4]));
            // The block completes with 7 bytes after at least 30 ms; no slave data came, so the
            // slave entry stays null.
            _hub.Publish(new EventNewDataBlockFromDeviceCameMaster(new byte[16], new byte[7]));

            Assert.Equal(7, vm.Master.BytesCount);
            Assert.True(vm.Master.TimeSpent >= 30, $"{vm.Master.TimeSpent} ms");
            Assert.Null(vm.Slave);

            // The next block starts the count again; the shown values are the truncated moving
            // average of the blocks so far, (7 + 10) / 2 = 8.
            _hub.Publish(new EventNewDataFromNetworkMaster(new byte[10]));
            // The second block has 10 bytes, so the average of 7 and 10, 8.5, truncates to 8.
            _hub.Publish(new EventNewDataBlockFromDeviceCameMaster(new byte[16], new byte[10]));
            Assert.Equal(8, vm.Master.BytesCount);

            // A block with no chunks before it changes nothing; after Dispose nothing is counted.
            var shown = vm.Master;
            _hub.Publish(new EventNewDataBlockFromDeviceCameMaster(new byte[16], new byte[0]));
            controller.Dispose();
            // Slave events after Dispose create no slave entry.
            _hub.Publish(new EventNewDataFromNetworkSlave(new byte[5]));
            _hub.Publish(new EventNewDataBlockFromDeviceCameSlave(new byte[16], new byte[5]));
            Assert.Same(shown, vm.Master);
            Assert.Null(vm.Slave);
        }

        [Fact]
        public void PerformanceEstimationShowsTheTimeFromShortPressToFullData()
        {
            var controller = new PerformanceEstimationController(_hub);
            controller.Init();
            var vm = (PerformanceEstimationViewModel)controller.GetViewModel();
            // Fixed timestamps make the measured span exact.
            var start = new DateTime(2020, 1, 1, 12, 0, 0);

            // A command that is not the short press starts nothing; only the press opens the span,
            // which ends 1250 ms later with full data.
            _hub.Publish(new EventCommandExecutionStarted("master", "OTHER", start.AddSeconds(-5)));
            _hub.Publish(new EventCommandExecutionStarted("master", MainButtonCommands.SET_BUTTON_SHORT_PRESS, start));
            _hub.Publish(new EventFullDataReceived(start.AddMilliseconds(1250)));
            Assert.Equal(1250f, vm.ValueMeasurementTime);

            // Full data with no press before it clears the display.
            _hub.Publish(new EventFullDataReceived(start.AddSeconds(3)));
            Assert.Equal(0f, vm.ValueMeasurementTime);
        }

        [Fact]
        public void CommandExecutionWatcherLogsEachCommandsRoundTripByName()
        {
            var appender = new MemoryAppender();
            // A memory appender on the watcher assembly's repository captures the messages for
            // comparison.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(CommandExecutionWatcher).Assembly), appender);
            var watcher = new CommandExecutionWatcher(_hub);
            var start = new DateTime(2020, 1, 1, 12, 0, 0);

            _hub.Publish(new EventCommandExecutionStarted("master", "SET GAIN", start));
            _hub.Publish(new EventCommandExecutionFinished("master", "SET GAIN", start.AddMilliseconds(40),
                                                           EventCommandExecutionFinished.EExecutionStatus.TimeOut));
            // A finish with no matching start is logged as such.
            _hub.Publish(new EventCommandExecutionFinished("slave", "GET INFO", start));
            watcher.Dispose();
            _hub.Publish(new EventCommandExecutionStarted("master", "SET GAIN", start));

            var lines = appender.GetEvents()
                                .Where(e => e.LoggerName == typeof(CommandExecutionWatcher).FullName)
                                .Select(e => e.RenderedMessage).ToArray();
            Assert.Equal(new[]
            {
                "Command SET GAIN sent",
                "Command 'SET GAIN' executed 40ms, status: TimeOut",
                "Unable to find start time for command GET INFO",
            }, lines.Take(3));
            // Exactly four lines come from this logger, and only the first three are fixed here.
            Assert.Equal(4, lines.Length);
        }
    }
}
