using System;
using System.IO;
using System.Linq;
using DataManagement;
using LicensingEngine;
using MiraNeoMapMode;
using MiraNeoParameters;
using MiraNeoSectorProcessing;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// Map mode below its views: MapController is started without a main-thread handler (its
    /// volume and A-scan views need PresentationCore, which Mono lacks), joined to the data manager
    /// and the sector processing as the program joins them, and fed shots as SetData, the
    /// processing and the screenshot timer feed them.
    /// </summary>
    [Collection("Application data folder")]
    public class MapModeTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-map-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public MapModeTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "appdata"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            Directory.Delete(_root, true);
        }

        class Map : MapController
        {
            public MapDataManager Manager => _dataManager;
            public ushort[][] ScreenData()
            {
                PropogateSizesToSliceGate();
                return _dataManager.CreateScreenData();
            }
        }

        [Fact]
        public void ShotsTakenAlongXArePlacedSideBySideOnTheMap()
        {
            var config = new ParameterConfig { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            config.CreateParameters();
            config.Init();
            var map = new Map();
            map.Initialize(config);
            map.SetDataPath(Path.Combine(_root, "data"));
            var processing = new SectorProcessing(config);
            map.SetSectorProcessing(processing);
            map.ReleaseSectorProcessing();   // its SAFT events go on to the views

            var calc = config.Calculator;
            int width = calc.ShotDimX_pt, size = width * calc.ShotDimZ_pt;
            for (int shot = 0; shot < 2; shot++)
            {
                map.Manager.SetRuntimeRawData(new short[] { 1 }, new short[] { 2 });
                var image = new ushort[size];
                image[10 * width + 5] = (ushort)(1000 + shot);
                processing.DataContainer.SetRecData(image);
                processing.DataContainer.SetComputedValues(false, 2600, 35);
                map.Manager.FlushCurrentMeasurement(null);
                config.MapCursorPosition.IncrementPositionX(config.MapSizeX.Size);
            }

            config.MapCompound.SetNewValue(MapCompoundEnum.ALL);
            var slice = map.ScreenData()[0];
            int step = (int)Math.Floor(calc.MapStepX_pt);
            Assert.True(step > 0);
            Assert.Equal(1000, slice[10 * calc.MapDimX_pt + 5]);
            Assert.Equal(1001, slice[10 * calc.MapDimX_pt + 5 + step]);
            Assert.Equal(calc.MapDimX_pt_GL - 1, config.MapGateXEnd.Index);
            Assert.Equal((calc.MapDimX_pt_GL - 1) / 2, config.MapSliceX.Index);

            // SINGLE shows only the shot under the cursor, here shot 1 at the left edge.
            config.MapCursorPosition.SetNewValue(1, 1);
            config.MapCompound.SetNewValue(MapCompoundEnum.SINGLE);
            slice = map.ScreenData()[0];
            Assert.Equal(1000, slice[10 * calc.MapDimX_pt + 5]);
            Assert.Equal(1, slice.Count(v => v != 0));
        }
    }
}
