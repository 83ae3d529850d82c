using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using OpenTKBasedRenderer3D;
using RenderingEngine;
using VisualizationComponentInterfaces;
using VolumeViewControlLibrary;
using MathLib;
using ViewOpenTK;
using ViewOpenTK.Model3D;
using ViewOpenTK.SceneControllers;
using VolumeDataSimpleRenderer3D;
using Xunit;
using GLVector3 = OpenTK.Vector3;
using BoundingBox = MathLib.BoundingBox;

namespace MiraNeo.Tests
{
    /// <summary>
    /// Off-screen 3D rendering (ViewOpenTK, VolumeDataSimpleRenderer3D, VolumeViewControlLibrary)
    /// in hidden GL contexts; runs under xvfb-run.
    /// </summary>
    public class Rendering3DTests
    {
        [Fact]
        public void SceneModelsAppearWhereTheCameraProjectsThem()
        {
            var scene = new Scene();
            var view = new ViewControlOffscreen(scene);
            view.SetWindowSize(160, 120);
            view.ResetCamera(0, 0, 0, 10, 10, 10);

            var box = new BoundingBoxModel(new BoundingBox(new Point3(0, 0, 0), new Point3(10, 10, 10))) { Color = Color.Red };
            var point = new Point3(5, 5, 5);
            var points = new PointsModel(new List<Point3> { point });
            scene.AddModel(box);
            scene.AddModel(points);

            using (Bitmap bmp = view.Paint())
            {
                Assert.True(Near(bmp, view.Camera.WorldToDisplay(point), c => c.G > 100 && c.R < 60 && c.B < 60));
                Assert.True(Near(bmp, view.Camera.WorldToDisplay(new Point3(10, 0, 10)), c => c.R > 200 && c.G < 60));
                // No red at the centre, where only the green point lies.
                Assert.False(Near(bmp, view.Camera.WorldToDisplay(point), c => c.R > 200 && c.G < 60));
            }
        }

        [Fact]
        public void ImageQuadBlendsItsStraightAlphaAndMovesAlongItsOwnNormal()
        {
            var scene = new Scene();
            var view = new ViewControlOffscreen(scene);
            view.SetWindowSize(160, 120);
            view.ResetCamera(0, 0, 0, 10, 10, 10);
            var bmp = new Bitmap(2, 2);
            using (var graphics = Graphics.FromImage(bmp))
                graphics.Clear(Color.FromArgb(128, 255, 0, 0));
            var image = new ImageModel(bmp, new[] { new Point3(0, 0, 5), new Point3(10, 0, 5), new Point3(10, 10, 5), new Point3(0, 10, 5) });
            scene.AddModel(image);

            // Half-transparent red adds half its red to the background, not all of it.
            using (Bitmap frame = view.Paint())
                Assert.True(Near(frame, view.Camera.WorldToDisplay(new Point3(5, 5, 5)), c => c.R > 120 && c.R < 230 && c.G < 130));

            // A turn and a turn back leave the normal on the plane's axis (Z), and a new offset
            // replaces the last one.
            image.Position = new FramePoint.Frame(0, 0, 0, 0, 90, 0);
            image.Position = new FramePoint.Frame(0, 0, 0, 0, 0, 0);
            image.Offset = 1;
            image.Offset = 2;
            BoundingBox box = image.BoundingBox;
            Assert.Equal(10, box.Max.X - box.Min.X, 9);
            Assert.Equal(2, Math.Abs(box.Min.Z - 5), 9);
            Assert.Equal(box.Min.Z, box.Max.Z, 9);
        }

        [Fact]
        public void CamerasTurnAndAimAboutTheirTargetAndTheWindowedViewResetsToTheDefaultBox()
        {
            // A diagonal drag pitches and yaws in one call: up stays perpendicular to the view.
            var camera = new SceneCamera { SceneBoundingBox = new BoundingBox(new Point3(0, 0, 0), new Point3(10, 20, 40)) };
            camera.Reset();
            camera.Rotate(30, 20, 0);
            Assert.Equal(0, Vector3.Dot(camera.Position.Up, camera.Position.ViewDirection), 6);
            // After a pan the target is off the origin; a new view keeps the eye's distance to it.
            camera.SetViewAndUp(new Vector3(0, 0, 1), new Vector3(0, 1, 0));
            Assert.Equal(0, Point3.Distance(new Point3(5, 10, 140), camera.Position.Eye), 4);

            using (var control = new ViewControl(new Scene()))
            {
                control.CameraLookAt = new Vector3(10, 0, 0);
                control.CameraEye = new Vector3(10, -100, 0);
                control.SetCamera(new Vector3(1, 0, 0), new Vector3(0, 0, 1));
                Assert.Equal(0, (control.CameraEye - new Vector3(110, 0, 0)).Magnitude, 6);
                control.Rotate(30, 20, 0);
                Assert.Equal(0, Vector3.Dot(control.CameraUp, control.CameraEye - control.CameraLookAt), 6);

                // A large model grows the box; each reset shrinks it back to the default.
                var model = new TriangleSetModel(new List<Triangle> { new Triangle(new Point3(0, 0, 0), new Point3(200, 0, 0), new Point3(0, 200, 0)) });
                control.ComputeBoundingBox(model);
                Assert.Equal(200, control.BoundingBoxMax.X);
                control.ResetControl();
                control.ComputeBoundingBox(model);
                control.ResetControl();
                Assert.Equal(50, control.BoundingBoxMax.X);
            }
        }

        [Fact]
        public void CameraResetFramesTheBoxAndZoomMovesTheEyeByItsDistance()
        {
            var camera = new SceneCamera { SceneBoundingBox = new BoundingBox(new Point3(0, 0, 0), new Point3(10, 20, 40)) };
            camera.Reset();

            Assert.Equal(new Point3(5, 10, 20), camera.Position.LookAt);
            // 2 * (largest side + half of it) = 2 * 60.
            Assert.Equal(120, camera.Position.LookAtEyeDistance, 6);

            camera.ZoomRelative(5);
            Assert.Equal(132, camera.Position.LookAtEyeDistance, 6);

            camera.Reset();
            camera.ZoomRelative(-0.034f * 120);
            Assert.Equal(120 * (1 - 4.08 / 50), camera.Position.LookAtEyeDistance, 4);
        }

        [Fact]
        public void VolumeEngineRaycastsTheBlockAtItsPlaceOnItsOwnThread()
        {
            using (var engine = new EngineRun(new VolumeData3DRenderingEngine(), 240, 180))
            {
                ColorData image = engine.Frame();

                // A camera on the same box is placed as the renderer's own world camera.
                var camera = new Camera { ViewportWidth = image.Width, ViewportHeight = image.Height };
                camera.SceneBox = new VolumeDataSimpleRenderer3D.BoundingBox(new GLVector3(-8), new GLVector3(8));
                var p = camera.WorldToScreenCoords(BlockCenter(16, 16f));

                Assert.True(Bright(image.ColorDataArray, image.Width, (int)p.X, (int)p.Y));
                // The navigator is drawn into the top-left corner; the opposite corner is empty.
                Assert.NotEqual(0, image.ColorDataArray[(50 * image.Width + 50) * 4 + 3]);
                Assert.Equal(0, image.ColorDataArray[((image.Height - 2) * image.Width + image.Width - 2) * 4 + 3]);
            }
        }

        [Fact]
        public void CscanShowsTheBlockInItsRectangleCutByGatesUnlessOnlyItsOwnAxisIsGated()
        {
            using (var engine = new EngineRun(new VolumeDataCscanRenderingEngine(), 64, 64))
            {
                byte[] image = engine.Frame().ColorDataArray;

                // Seen along +Z with -Y up: x runs left to right, y top to bottom. Voxels 2..5 (x)
                // and 10..13 (y) of 16 cover pixels 6..23 and 38..55.
                int inside = 0, outside = 0;
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        if (image[(y * 64 + x) * 4 + 3] == 0) continue;
                        if (x >= 4 && x <= 25 && y >= 36 && y <= 57) inside++; else outside++;
                    }
                }
                Assert.True(inside > 200);
                Assert.Equal(0, outside);

                // A gate on X from voxel 8 to 15 leaves the block out...
                engine.Push(new SetGateIndexMessage { Dimension = SetSliceGateMessage.DimensionEnum.X, BeginIndex = 8, EndIndex = 15 });
                byte[] gated = engine.Frame().ColorDataArray;
                Assert.True(Enumerable.Range(0, 64 * 64).All(i => gated[i * 4 + 3] == 0));

                // ...unless the view keeps only the gates of its own axis (Z).
                engine.Push(new UseAllGates { Use = false });
                Assert.True(engine.Frame().ColorDataArray[(46 * 64 + 14) * 4 + 3] > 200);
            }
        }

        /// <summary>
        /// A volume rendering engine on its own thread, sized and given the block volume.
        /// </summary>
        private sealed class EngineRun : IDisposable
        {
            private readonly RenderingEngineBase<ColorData> _engine;
            private readonly BlockingCollection<ColorData> _frames = new BlockingCollection<ColorData>();

            public EngineRun(RenderingEngineBase<ColorData> engine, int width, int height)
            {
                _engine = engine;
                var started = new ManualResetEventSlim();
                engine.OnContextCreated += () => started.Set();
                engine.NewRenderedDataEvent += (data, messages) => _frames.Add(data);
                engine.LaunchRenderingThread("Rendering3DTests");
                Assert.True(started.Wait(30000));
                engine.PushMessage(new WindowSizeMessage { Width = width, Height = height }, false);
                engine.PushMessage(new SetVolumeSizeMessage { DimX = 16, DimY = 16, DimZ = 16, SizeX = 16f, SizeY = 16f, SizeZ = 16f }, false);
                Push(new SetVolumeDataMessage { Data = Block(16) });
            }

            public void Push(Message message)
            {
                _engine.PushMessage(message, true);
            }

            public ColorData Frame()
            {
                Assert.True(_frames.TryTake(out ColorData frame, 10000));
                return frame;
            }

            public void Dispose()
            {
                _engine.Dispose();
            }
        }

        /// <summary>
        /// A 16 x 16 x 16 volume, zero but for a bright block: x 2..5, y 10..13, z 4..9.
        /// </summary>
        private static ushort[] Block(int n)
        {
            var data = new ushort[n * n * n];
            for (int z = 4; z <= 9; z++)
                for (int y = 10; y <= 13; y++)
                    for (int x = 2; x <= 5; x++)
                        data[(z * n + y) * n + x] = 60000;
            return data;
        }

        private static GLVector3 BlockCenter(int n, float size)
        {
            float spacing = size / (n - 1);
            return new GLVector3(3.5f * spacing - size / 2, 11.5f * spacing - size / 2, 6.5f * spacing - size / 2);
        }

        private static bool Bright(byte[] bgra, int width, int x, int y)
        {
            for (int j = y - 2; j <= y + 2; j++)
                for (int i = x - 2; i <= x + 2; i++)
                {
                    int k = (j * width + i) * 4;
                    if (bgra[k + 3] > 200 && bgra[k + 2] > 200) return true;
                }
            return false;
        }

        /// <summary>
        /// Whether a pixel within two of the display point (y up) matches.
        /// </summary>
        private static bool Near(Bitmap bmp, Point2 display, Func<Color, bool> match)
        {
            int x = (int)Math.Round(display.X);
            int y = bmp.Height - 1 - (int)Math.Round(display.Y);
            for (int j = y - 2; j <= y + 2; j++)
                for (int i = x - 2; i <= x + 2; i++)
                    if (i >= 0 && j >= 0 && i < bmp.Width && j < bmp.Height && match(bmp.GetPixel(i, j))) return true;
            return false;
        }
    }
}
