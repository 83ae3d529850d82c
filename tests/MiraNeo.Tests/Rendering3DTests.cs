using System;
using System.Collections.Generic;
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
    /// Off-screen 3D rendering (002, 014, 038) in hidden GL contexts; runs under xvfb-run.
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
            var engine = new VolumeData3DRenderingEngine();
            var started = new ManualResetEventSlim();
            var rendered = new BlockingCollection<ColorData>();
            engine.OnContextCreated += () => started.Set();
            engine.NewRenderedDataEvent += (data, messages) => rendered.Add(data);
            engine.LaunchRenderingThread("3D test");
            try
            {
                Assert.True(started.Wait(10000));
                engine.PushMessage(new WindowSizeMessage { Width = 240, Height = 180 }, false);
                engine.PushMessage(new SetVolumeSizeMessage { DimX = 16, DimY = 16, DimZ = 16, SizeX = 16f, SizeY = 16f, SizeZ = 16f }, false);
                engine.PushMessage(new SetVolumeDataMessage { Data = Block(16) }, true);
                Assert.True(rendered.TryTake(out ColorData image, 10000));

                // A camera on the same box is placed as the renderer's own world camera.
                var camera = new Camera { ViewportWidth = image.Width, ViewportHeight = image.Height };
                camera.SceneBox = new VolumeDataSimpleRenderer3D.BoundingBox(new GLVector3(-8), new GLVector3(8));
                var p = camera.WorldToScreenCoords(BlockCenter(16, 16f));

                Assert.True(Bright(image.ColorDataArray, image.Width, (int)p.X, (int)p.Y));
                // The navigator is drawn into the top-left corner; the opposite corner is empty.
                Assert.NotEqual(0, image.ColorDataArray[(50 * image.Width + 50) * 4 + 3]);
                Assert.Equal(0, image.ColorDataArray[((image.Height - 2) * image.Width + image.Width - 2) * 4 + 3]);
            }
            finally
            {
                engine.Dispose();
            }
        }

        [Fact]
        public void OrthoViewShowsTheBlockInsideItsRectangleAndTheGateHidesIt()
        {
            var renderer = new ErsatzVolumeDataOrthoRendering(ViewSideEnum.Z);
            renderer.SetBitmapSize(64, 64);
            renderer.SetVolumeSize(16, 16, 16, 16f, 16f, 16f);
            renderer.SetVolumeData(Block(16));

            byte[] image = renderer.RenderColors(out int width, out int height);
            Assert.Equal(64, width);

            // Seen along +Z with -Y up: x runs left to right, y top to bottom. Voxels 2..5 (x) and
            // 10..13 (y) of 16 cover pixels 6..23 and 38..55.
            int inside = 0, outside = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (image[(y * width + x) * 4 + 3] == 0) continue;
                    if (x >= 4 && x <= 25 && y >= 36 && y <= 57) inside++; else outside++;
                }
            }
            Assert.True(inside > 200);
            Assert.Equal(0, outside);

            // A gate on X from voxel 8 to 15 leaves the block out.
            renderer.SetGateIndexX(8, 15);
            image = renderer.RenderColors(out width, out height);
            for (int i = 3; i < image.Length; i += 4) Assert.Equal(0, image[i]);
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
