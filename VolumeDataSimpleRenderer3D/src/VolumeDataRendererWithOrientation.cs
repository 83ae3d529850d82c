/*
 * Adds a small orientation cube to the volume renderer's output image. A second camera with a
 * fixed 100-pixel square viewport copies the world camera's direction and up vector. That copy is
 * refreshed after each volume resize and each mouse move. RenderColors gets the main image from
 * the base class, renders the cube offscreen, and alpha-blends each cube pixel over the main-image
 * pixel at the same column and row.
 */
using System;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using ColorTables;
using VolumeDataSimpleRenderer3D;

namespace VolumeDataSimpleRenderer3D
{
    public class VolumeDataRendererWithOrientation : VolumeDataRenderer
    {
        protected Camera _orientationCamera;
        protected OrientationBox _obox;

        public bool ShowNavigator { get; set; }

        protected int _imageSize = 100;
        protected int _boxSize = 100;

        public VolumeDataRendererWithOrientation(FacetDictionary dictionary = null) : base()
        {
            _obox = new OrientationBox(_boxSize, dictionary);
            // The orientation scene box spans -100 to 100 on every axis, matching the size given
            // to OrientationBox.
            var box = new BoundingBox(new Vector3((float)(-_boxSize)), new Vector3((float)_boxSize));

            _orientationCamera = new Camera();
            // A transparent clear colour leaves the pixels around the cube with zero alpha, so
            // AddColor keeps the scene pixel there.
            _orientationCamera.ClearColor = Color4.Transparent;
            _orientationCamera.ViewportWidth = _imageSize;
            _orientationCamera.ViewportHeight = _imageSize;

            _orientationCamera.Init3DViewport();
            _orientationCamera.SceneBox = box;
            Light.Apply();

            ShowNavigator = false;
        }

        public override void Dispose()
        {
            base.Dispose();
            _obox?.Dispose();
        }

        public override void SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ)
        {
            base.SetVolumeSize(dimX, dimY, dimZ, sizeX, sizeY, sizeZ);
            UpdateOrientationCamera();
            // The navigator is switched on here, once a volume size is known.
            ShowNavigator = true;
        }

        public override byte[] RenderColors(out int width, out int height)
        {
            var image = base.RenderColors(out width, out height);
            if (image == null) return null;

            byte[] nbimage;
            int swidth, sheight;

            nbimage = RenderOrientationCube(out swidth, out sheight);

            byte[] fColor = new byte[4];
            byte[] bColor = new byte[4];
            byte[] rColor = new byte[4];

            try
            {
                for (int i = 0; i < swidth; i++)
                {
                    for (int j = 0; j < sheight; j++)
                    {
                        // Each buffer has its own row width. With a 100-pixel cube on an 800-wide
                        // image, pixel (3, 2) is at 2*800+3 = 1603 in the main image and at
                        // 2*100+3 = 203 in the cube.
                        int nbIdx = j * width + i;
                        int idx = j * swidth + i;
                        for (int n = 0; n < 4; n++)
                        {
                            fColor[n] = image[nbIdx * 4 + n];
                            bColor[n] = nbimage[idx * 4 + n];
                        }

                        // The cube pixel is passed first, so AddColor treats it as the front layer
                        // and the scene pixel as the back layer.
                        AddColor(bColor, fColor, rColor);

                        for (int n = 0; n < 4; n++)
                        { image[nbIdx * 4 + n] = rColor[n]; }
                    }
                }
            }
            catch(Exception)
            {

            }
            return image;
        }

        public override void MouseButtonMove(int x, int y)
        {
            base.MouseButtonMove(x, y);
            UpdateOrientationCamera();
        }

        public void UpdateOrientationCamera()
        {
            // Only the direction and up vector are copied, so the cube turns with the scene while
            // its own camera keeps its fixed scene box.
            _orientationCamera.Set(_worldCamera.Direction, _worldCamera.Up);
        }

        protected byte[] RenderOrientationCube(out int width, out int height)
        {
            // The bitmap is sized to the orientation viewport and the cube camera's matrices are
            // applied before rendering. With ShowNavigator off, the lambda draws nothing.
            _OffscreenRenderer.SetBitmapSize(_orientationCamera.ViewportWidth, _orientationCamera.ViewportHeight);
            _orientationCamera.ActivateViewport();
            _orientationCamera.ApplyMatrices();
            return _OffscreenRenderer.RenderToColors(() =>
            {
                if (ShowNavigator) { _obox.Render(); }
            }, out width, out height, true);
        }

        protected void AddColor(byte[] fColor, byte[] bColor, byte[] rColor)
        {
            // A fully transparent layer is skipped by copying the other layer unchanged. This also
            // keeps the blend below from dividing by zero.
            if (fColor[3] == 0)
            {
                rColor[0] = bColor[0];
                rColor[1] = bColor[1];
                rColor[2] = bColor[2];
                rColor[3] = bColor[3];
                return;
            }
            if (bColor[3] == 0)
            {
                rColor[0] = fColor[0];
                rColor[1] = fColor[1];
                rColor[2] = fColor[2];
                rColor[3] = fColor[3];
                return;
            }

            // The back layer's alpha is scaled by what the front lets through. With front alpha
            // 128 and back alpha 255, bAlpha is 255*(1-128/255) = 127 and alpha is 255. A front
            // red of 255 over a back red of 0 then gives 255*128/255 = 128. The alpha never
            // exceeds 255.
            float fAlpha = (float)fColor[3];
            float bAlpha = (float)bColor[3] * (1.0f - fAlpha / 255.0f);
            float alpha = fAlpha + bAlpha;

            rColor[0] = (byte)((fColor[0] * fAlpha + bColor[0] * bAlpha) / alpha);
            rColor[1] = (byte)((fColor[1] * fAlpha + bColor[1] * bAlpha) / alpha);
            rColor[2] = (byte)((fColor[2] * fAlpha + bColor[2] * bAlpha) / alpha);
            rColor[3] = (byte)(alpha);
        }
    }
}
