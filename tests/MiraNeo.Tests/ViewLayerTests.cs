using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using ColorTables;
using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using Renderer1D;
using RenderingEngine;
using Rules;
using SignalViewControlLibrary;
using VisualControlElements;
using VisualizationComponentInterfaces;
using WPFShared;
using Xunit;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MiraNeo.Tests
{
    public class ViewLayerTests
    {
        /// <summary>
        /// Starts an engine on its thread as the data layers do, pushes the messages and waits for
        /// the frame that the last one brings.
        /// </summary>
        private static ColorData RenderThroughEngine(RenderingEngineBase<ColorData> engine, params Message[] messages)
        {
            var created = new ManualResetEvent(false);
            var rendered = new ManualResetEvent(false);
            ColorData frame = null;
            engine.OnContextCreated += () => created.Set();
            engine.NewRenderedDataEvent += (data, list) => { frame = data; rendered.Set(); };
            engine.LaunchRenderingThread("test");
            Assert.True(created.WaitOne(30000));
            for (int i = 0; i < messages.Length; i++)
                engine.PushMessage(messages[i], i == messages.Length - 1);
            Assert.True(rendered.WaitOne(30000));
            engine.Dispose();
            return frame;
        }

        private static Color PixelAt(ColorData frame, int x, int y)
        {
            int i = (y * frame.Width + x) * 4;
            byte[] b = frame.ColorDataArray;
            return Color.FromArgb(b[i + 3], b[i + 2], b[i + 1], b[i]);
        }

        [Fact]
        public void SingleChartEngineDrawsTheSignalTraceAtItsValueRow()
        {
            var data = new ushort[100];
            for (int i = 0; i < data.Length; i++) data[i] = (ushort)(i < 50 ? 250 : 750);

            ColorData frame = RenderThroughEngine(new SingleChartRenderingEngine(),
                new WindowSizeMessage { Width = 100, Height = 100 },
                new DataSizeMessage { Length = 100, Range = 1000 },
                new ChartColorMessage { ChartColor = Color.Red },
                new NewDataMessage { Data = data });

            Assert.Equal(100, frame.Width);
            Assert.Equal(100 * 100 * 4, frame.ColorDataArray.Length);
            // 250 of 1000 over 100 rows is row 75 counted from the top, 750 is row 25; the
            // background is left transparent for the layers below.
            Color low = PixelAt(frame, 20, 75), high = PixelAt(frame, 80, 25);
            Assert.True(low.A > 128 && low.R > 200 && low.G < 50, low.ToString());
            Assert.True(high.A > 128 && high.R > 200 && high.G < 50, high.ToString());
            Assert.Equal(0, PixelAt(frame, 20, 25).A);
            Assert.Equal(0, PixelAt(frame, 80, 75).A);
        }

        [Fact]
        public void FarmEngineColoursEachSignalRowFromTheColourTable()
        {
            // The farm view's table: gray scale up to twice the amplitude (256).
            ColorTable table = ColorTable.GrayScale;
            table.maxValue = 512;
            // Three signals of ten samples: 0, 256 and 512 (clipped above the range: 600).
            var data = new ushort[30];
            for (int i = 0; i < 10; i++) { data[i] = 0; data[10 + i] = 256; data[20 + i] = 600; }

            ColorData frame = RenderThroughEngine(new FarmRenderingEngine(),
                new ColorTableMessage { Table = table },
                new WindowSizeMessage { Width = 20, Height = 30 },
                new DataSizeMessage { Length = 10, Range = 3 },
                new NewDataMessage { Data = data });

            // Ten rows a signal, each sample over two columns.
            Assert.Equal(Color.Black.ToArgb(), PixelAt(frame, 5, 5).ToArgb());
            Assert.Equal(Color.FromArgb(255, 128, 128, 128).ToArgb(), PixelAt(frame, 5, 15).ToArgb());
            Assert.Equal(Color.White.ToArgb(), PixelAt(frame, 19, 29).ToArgb());

            // A table of more colours is interpolated between its keys: IdealColorTable runs
            // white, blue, lime, yellow, red, so a quarter of the range is blue.
            var function = new ColorFunction();
            function.SetUserColorTable(ColorTable.IdealColorTable);
            Assert.Equal(Color.Blue.ToArgb(), function.GetValue(ushort.MaxValue / 4 + 1).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), function.GetValue(ushort.MaxValue).ToArgb());
            // 6 dB of gain doubles the value, a threshold of 30 % drops what stays below it.
            function.SetGain(6.0206f);
            Assert.Equal(Color.Lime.ToArgb(), function.GetValue(ushort.MaxValue / 4 + 1).ToArgb());
            function.SetThreshold(30);
            Assert.Equal(Color.White.ToArgb(), function.GetValue(ushort.MaxValue / 8 + 1).ToArgb());
        }

        private class MouseHost : ViewModelBase, IMouseCatchingViewModel
        {
            public ViewModelBase MouseCatchingViewModel { get; set; }
        }

        [Fact]
        public void WheelOverTheViewZoomsAroundThePointerAndPanningStopsAtTheInitialViewport()
        {
            var view = new ViewDescriptor();
            view.UpdateBitmapSize(new Size(200, 100));
            view.DataSize = new Size(101, 51);
            var zoom = new ZoomController();
            zoom.SetViewDescriptor(view);
            zoom.IsZoomOn = true;
            view.InitViewport = new Viewport(new Point(0, 0), new Size(50, 25));

            // The mouse layer wired as the zoom-supporting controllers wire it.
            var mouseLayer = new MouseCatchingLayer();
            mouseLayer.ViewDescriptor = view;
            mouseLayer.MouseWheelCommand = new RelayCommand<Tuple<Point, double>>(zoom.MouseWheelReaction);
            mouseLayer.MouseMovePressedRightButtonCommand = new RelayCommand<Tuple<Point, Point>>(p => zoom.MoveZoomWindow(p.Item2));
            var host = new MouseHost();
            mouseLayer.InitViewModel(host);
            var mouse = (MouseEventCatcherWrapperViewModel)host.MouseCatchingViewModel;

            // Pixel (40, 20) is world (10, 5); one wheel step zooms by 1.25 keeping it in place.
            mouse.MouseWheel(new Point(40, 20), 120);
            Viewport current = view.CurrentViewport;
            Assert.Equal(new Point(2, 1), current.TopLeft);
            Assert.Equal(new Point(42, 21), current.BottomRight);
            Assert.Equal(new Point(100, 50), view.PixelConvertor.ConvertPositionWorld2Pixel(new Point(22, 11)));
            Assert.Equal(new Point(22, 11), view.PixelConvertor.ConvertPositionPixel2World(new Point(100, 50)));
            // 101 x 51 samples over 50 x 25 world units: two samples a unit, both ends counted.
            Assert.Equal(new System.Windows.Rect(4, 2, 81, 41), view.SampleConvertor.ConvertWindowParametersToSamples(current));

            // A right-button drag of 100 px to the left moves the window 20 world units left, but
            // not past the initial viewport's left edge.
            mouse.MouseDown(MouseEventCatcherWrapperViewModel.Button.Right, new Point(0, 50), 1);
            mouse.MouseMove(new Point(-100, 50));
            Assert.Equal(new Point(0, 1), view.CurrentViewport.TopLeft);
            Assert.Equal(40, view.CurrentViewport.Width, 6);

            // Zooming out back to factor 1 shows the whole initial viewport again.
            mouse.MouseWheel(new Point(100, 50), -120);
            Assert.Equal(new Point(0, 0), view.CurrentViewport.TopLeft);
            Assert.Equal(new Point(50, 25), view.CurrentViewport.BottomRight);
        }

        [Fact]
        public void NewInitialViewportResetsTheZoomAndIsAnnouncedWithUpdatedConvertors()
        {
            var view = new ViewDescriptor();
            view.UpdateBitmapSize(new Size(200, 100));
            var zoom = new ZoomController();
            zoom.SetViewDescriptor(view);
            zoom.IsZoomOn = true;
            Point centre = default(Point);
            view.InitViewportSet += () => centre = view.PixelConvertor.ConvertPositionWorld2Pixel(view.InitViewport.CenterPoint);

            view.InitViewport = new Viewport(new Point(0, 0), new Size(50, 25));
            Assert.Equal(new Point(100, 50), centre);
            zoom.ZoomIn();
            Assert.True(zoom.ZoomOutAvailable());

            // The new viewport shows all of itself at factor 1: nothing to zoom out of or pan.
            view.InitViewport = new Viewport(new Point(0, 0), new Size(100, 50));
            Assert.Equal(new Point(100, 50), centre);
            Assert.False(zoom.ZoomOutAvailable() || zoom.PanAvailable());

            // A corner set on its own moves the current viewport.
            view.CurrentViewportTopLeft = new Point(10, 5);
            Assert.Equal(new Point(10, 5), view.CurrentViewport.TopLeft);
            Assert.Equal(new Point(100, 50), view.CurrentViewportBottomRight);
        }

        [Fact]
        public void SignalPanelWidthFollowsItsAscanViewModel()
        {
            var signals = new VolumeSignalsViewViewModel();
            var changed = new List<string>();
            signals.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            signals.AscanControlVM = new ViewModelBase();
            Assert.Equal(150, signals.WidthAscan);
            Assert.Contains(nameof(VolumeSignalsViewViewModel.WidthAscan), changed);
        }

        [Fact]
        public void GridTicksFallOnRoundValuesInsideTheViewport()
        {
            // As SignalGridLayer asks for them: 500 px over world 30..250, a tick every 50 px
            // wanted.
            var generator = new ScaleTickGenerator();
            generator.CalculateTickSpacing(500, 30, 250);

            Assert.Equal(new List<double> { 50, 100, 150, 200, 250 }, generator.TickPositions);
            Assert.Equal(new List<int> { 45, 159, 272, 386, 500 }, generator.GetTickSpacingInPixels(500, 30, 250));
            Assert.Equal("250", generator.TickLabels[4]);

            // A decreasing axis (a view flipped upside down) keeps its ticks inside as well.
            generator.CalculateTickSpacing(300, 20, -10);
            Assert.Equal(new List<double> { 20, 15, 10, 5, 0, -5, -10 }, generator.TickPositions);
            Assert.Equal(new List<int> { 0, 50, 100, 150, 200, 250, 300 }, generator.GetTickSpacingInPixels(300, 20, -10));
        }
    }
}
