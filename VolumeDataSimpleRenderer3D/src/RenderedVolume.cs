/*
 * Keeps a raycast renderer, a sliced renderer and a marching-cubes renderer for one grid volume,
 * and lets the caller switch between them. SetVolumeSize must run first: it builds the colour and
 * cubes images, the gate description and all three renderers, and only then marks the object
 * initialized. Until that call, SetVolumeData and Render return without doing anything. Every
 * setter stores its value in a field and forwards it only to renderers that already exist, so
 * settings made earlier are pushed into the renderers when they are built. Render draws just the
 * renderer chosen by the current view.
 */
using ColorTables;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using QuickFont;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// Renders a grid volume as a raycast, as slices or as an isosurface
    /// </summary>
    public class RenderedVolume
    {
        /// <summary>
        /// Set true only at the end of SetVolumeSize; until then SetVolumeData and Render return at
        /// once because the images and renderers do not exist yet.
        /// </summary>
        protected bool                                _isInitialized;
        protected ColorImage                          _image;
        protected CubesImage                          _cubesImage;
        protected GatesDescription                    _gateValues;
        protected RaycastVolume                       _volume;
        protected SlicedVolume                        _slices;
        protected MarchingCubesVolume                 _cubes;
        protected BoundingBox                         _boundingBox;
        /// <summary>
        /// Chooses the single renderer that Render draws; changing it neither rebuilds nor
        /// refreshes anything.
        /// </summary>
        protected VolumeViewEnum                      _volumeView;
        protected VolumeRaycastMode                   _mode;
        protected ColorSpectrum                       _spectrum;
        protected Color4                              _isoSurfaceColor;
        /// <summary>
        /// Holds a linear factor, not decibels, because SetGain converts its input before storing
        /// it; threshold, opacity and iso level are kept between 0 and 1.
        /// </summary>
        protected float                               _gain;
        protected float                               _threshold;
        protected float                               _opacity;
        protected float                               _isoLevel;
        /// <summary>
        /// Flags for the X, Y and Z gates in that order, copied to the gate description by
        /// UpdateGatesUsage, so a choice made before SetVolumeSize still reaches the gates it
        /// creates.
        /// </summary>
        protected bool[]                              _gatesUsing;
        /// <summary>
        /// World distance between neighbouring samples on each axis, used by the SetGateIndex
        /// methods to turn sample indices into positions.
        /// </summary>
        protected float                               _spacingX, _spacingY, _spacingZ;
        /// <summary>
        /// Kept only so SetVolumeSize can tell that the grid changed even when the box did not.
        /// </summary>
        private int                                   _dimX, _dimY, _dimZ;

        public GatesDescription GateValues { get{return _gateValues;} }

        public bool IsSliced { get { return _volumeView == VolumeViewEnum.Sliced; } }

        public RenderedVolume()
        {
            _isInitialized = false;

            _volumeView    = VolumeViewEnum.Raycast;
            _mode          = VolumeRaycastMode.MIP;
            SetColorTable(ColorTable.IdealColorTable);
            _isoSurfaceColor = Color4.Gold;
            _gain          = 1.0f;
            _threshold     = 0.5f;
            _opacity       = 1.0f;
            _isoLevel      = 0.2f;
            _gatesUsing    = new bool[] { true, true, true  };
        }

        /// <summary>
        /// Releases the three renderers; the images and the gate description are left alone.
        /// </summary>
        public void Dispose()
        {
            _volume?.Dispose();
            _cubes?.Dispose();
            _slices?.Dispose();
        }

        /// <summary>
        /// Rebuilds the images, gates and all three renderers when the physical size changes. The
        /// volume is centred on the origin, so a size of 10 on X spans -5 to 5. If the new box
        /// and the dimensions equal the current ones, nothing is rebuilt and the existing box is
        /// returned.
        /// </summary>
        public BoundingBox SetVolumeSize(Camera camera, int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ)
        {
            var volumeSize = new BoundingBox(new Vector3(-sizeX / 2, -sizeY / 2, -sizeZ / 2), new Vector3(sizeX / 2, sizeY / 2, sizeZ / 2));
            // On the first call _boundingBox is null, the comparison yields null rather than true,
            // and the rebuild goes ahead.
            if (_boundingBox?.Equals(volumeSize) == true && _dimX == dimX && _dimY == dimY && _dimZ == dimZ)
            {
                return _boundingBox;
            }

            _boundingBox = volumeSize;
            _dimX = dimX;
            _dimY = dimY;
            _dimZ = dimZ;

            // The old renderers are released before being replaced; on the first call all three
            // are null and nothing happens.
            _volume?.Dispose();
            _cubes?.Dispose();
            _slices?.Dispose();

            // Samples sit at both ends of an axis, so there are dim - 1 gaps: size 10 with 11
            // samples gives a spacing of 1. A dimension of 0 or 1 divides by 1, so the spacing
            // becomes the full size.
            _spacingX = sizeX / (dimX < 2 ? 1 : (dimX - 1));
            _spacingY = sizeY / (dimY < 2 ? 1 : (dimY - 1));
            _spacingZ = sizeZ / (dimZ < 2 ? 1 : (dimZ - 1));

            _image      = new ColorImage(   dimX, dimY, dimZ);
            _cubesImage = new CubesImage( dimX, dimY, dimZ);
            _gateValues = new GatesDescription(_boundingBox);
            // Applies the stored X, Y and Z flags to the newly created gate description.
            UpdateGatesUsage();

            // The stored spectrum, gain, threshold, opacity and gates go into each new renderer,
            // so settings changed before this call are not lost; the raycast mode travels through
            // the factory, which reads _mode.
            _volume     = CreateRaycastVolume();
            _volume.SceneCamera   = camera;
            _volume.Spectrum      = _spectrum;
            _volume.Gain          = _gain;
            _volume.Threshold     = _threshold;
            _volume.Opacity       = _opacity;
            _volume.GatePosition  = _gateValues;
            _volume.Refresh();

            // The sliced renderer gets the spectrum, gain and threshold but no gates or opacity.
            _slices = new SlicedVolume(_image, _boundingBox);
            _slices.SceneCamera = camera;
            _slices.Spectrum    = _spectrum;
            _slices.Gain        = _gain;
            _slices.Threshold   = _threshold;
            _slices.Refresh();

            // The marching-cubes renderer reads its own cubes image and takes a single surface
            // colour instead of the spectrum.
            _cubes = CreatreMarchingCubesVolume();
            _cubes.CubesColor   = _isoSurfaceColor;
            _cubes.IsoLevel     = _isoLevel;
            _cubes.Gain         = _gain;
            _cubes.GatePosition = _gateValues;
            _cubes.Refresh();

            _isInitialized = true;

            return _boundingBox;
        }

        /// <summary>
        /// Called from SetVolumeSize after _image, _mode and _boundingBox hold their new values, so
        /// an override can read them to build a different raycast renderer.
        /// </summary>
        protected virtual RaycastVolume CreateRaycastVolume()
        {
            return new RaycastVolume(_image, _mode, _boundingBox);
        }

        /// <summary>
        /// Called after _cubesImage and _boundingBox are set; an override can supply a different
        /// marching-cubes renderer.
        /// </summary>
        protected virtual MarchingCubesVolume CreatreMarchingCubesVolume()
        {
            return new MarchingCubesVolume(_cubesImage, _boundingBox);
        }

        /// <summary>
        /// Null clears both images; otherwise the same samples go into the colour image and the
        /// cubes image. All three renderers are refreshed, not only the one on screen, so a later
        /// view switch shows current data.
        /// </summary>
        public void SetVolumeData(ushort[] data)
        {
            if (!_isInitialized)
            {
                return;
            }

            if (data == null)
            {
                _image.ClearData();
                _cubesImage.ClearData();
            }
            else
            {
                int bitsPerSample = 2;
                _image.SetData(data, bitsPerSample);
                _cubesImage.SetData(data, bitsPerSample);
            }

            _volume.Refresh();
            _cubes.Refresh();
            _slices.Refresh();
        }

        /// <summary>
        /// The iso and sliced views leave _mode as it was, so choosing a raycast mode again goes
        /// through this method or SetTextureView.
        /// </summary>
        public void SetMipView()
        {
            _volumeView = VolumeViewEnum.Raycast;
            SetMode(VolumeRaycastMode.MIP);
        }

        public void SetTextureView()
        {
            _volumeView = VolumeViewEnum.Raycast;
            SetMode(VolumeRaycastMode.TextureMapping);
        }

        public void SetIsoView()
        {
            _volumeView = VolumeViewEnum.Isosurface;
        }

        public void SetSlicedView()
        {
            _volumeView = VolumeViewEnum.Sliced;
        }

        /// <summary>
        /// Before SetVolumeSize only the field changes, and CreateRaycastVolume passes it on when
        /// the renderer is built.
        /// </summary>
        protected void SetMode(VolumeRaycastMode mode)
        {
            if (_mode == mode)
            {
                return;
            }

            _mode = mode;
            if (_volume != null)
            {
                _volume.Mode = _mode;
            }
        }

        /// <summary>
        /// Copies every table entry into a dictionary of Color4 values and builds a new spectrum
        /// from it, with 512 as the second argument. Only the raycast and sliced renderers receive
        /// it; the isosurface keeps its own colour. The constructor calls this while no renderer
        /// exists, so both null checks are needed.
        /// </summary>
        public void SetColorTable(ColorTable table)
        {
            var dictionary = new Dictionary<float, Color4>();

            for (int i = 0; i < table.table.Count; ++i)
            {
                var currentValue = table.table.ElementAt(i);
                dictionary.Add(currentValue.Key, new Color4(currentValue.Value.R, currentValue.Value.G, currentValue.Value.B, currentValue.Value.A));
            }

            _spectrum = new ColorSpectrum(dictionary, 512);

            if (_volume != null)
            {
                _volume.Spectrum = _spectrum;
            }
            if (_slices != null)
            {
                _slices.Spectrum = _spectrum;
            }
        }

        public void SetIsoSurfaceColor(byte R, byte G, byte B)
        {
            // Alpha is always 255, so the surface is fully opaque; an identical colour returns
            // early.
            var color = new Color4(R, G, B, (byte)255);
            if (_isoSurfaceColor == color)
            {
                return;
            }

            _isoSurfaceColor = color;
            if(_cubes != null)
            {
                _cubes.CubesColor = _isoSurfaceColor;
            }
        }

        public void SetGain(float gain)
        {
            // The input is in decibels and becomes the linear factor 10^(gain/20): 0 gives 1, 20
            // gives 10, and -20 gives 0.1. The equality check runs after this conversion.
            gain = (float)Math.Pow(10.0, gain / 20.0f);

            if (_gain == gain)
            {
                return;
            }

            _gain = gain;
            if (_volume != null)
            {
                _volume.Gain = _gain;
            }
            if (_slices != null)
            {
                _slices.Gain = _gain;
            }
            if (_cubes != null)
            {
                _cubes.Gain = _gain;
            }
        }

        public void SetThreshold(float threshold)
        {
            // The input is a percentage, so 50 becomes 0.5. The equality check uses the unclamped
            // value: 150 gives 1.5, which differs from a stored 1.0, so it is clamped and
            // forwarded again.
            threshold /= 100;
            if (_threshold == threshold)
            {
                return;
            }
            _threshold = MathHelper.Clamp(threshold, 0.0f, 1.0f);
            if (_volume != null)
            {
                _volume.Threshold = _threshold;
            }
            if (_slices != null)
            {
                _slices.Threshold = _threshold;
            }
        }

        public void SetOpacity(float opacity)
        {
            // Maps a 0 to 100 slider onto a percentage that stays low over most of the range: 80
            // gives 10, 90 gives 20, 92 gives 30, 94 gives 40, 95 gives 50 and 100 gives 100. The
            // later division turns these into 0.1 up to 1.0.
            if (opacity <= 80)
            {
                opacity /= 8;
            }
            else if (opacity <= 90)
            {
                opacity -= 70;
            }
            else if (opacity <= 94)
            {
                opacity = (opacity - 90) * 5 + 20;
            }
            else
            {
                opacity = (opacity - 90) * 10;
            }

            opacity /= 100.0f;

            if (_opacity == opacity)
            {
                return;
            }

            // Negative input stays negative through the first branch and is clamped to 0; only the
            // raycast renderer uses opacity.
            _opacity = MathHelper.Clamp(opacity, 0.0f, 1.0f);
            if (_volume != null)
            {
                _volume.Opacity = _opacity;
            }
        }

        public void SetIsoLevel(float isolevel)
        {
            // Also a percentage: 20 becomes 0.2, the constructor default, and the result affects
            // only the isosurface.
            isolevel /= 100;
            if (_isoLevel == isolevel)
            {
                return;
            }

            _isoLevel = MathHelper.Clamp(isolevel, 0.0f, 1.0f);
            if (_cubes != null)
            {
                _cubes.IsoLevel = _isoLevel;
            }
        }

        /// <summary>
        /// Before SetVolumeSize there are no slices, and the index is dropped rather than stored.
        /// </summary>
        public void SetSliceIndexX(int posInd)
        {
            if (_slices != null)
            {
                _slices.SliceIndexX = posInd;
            }
        }
        public void SetSliceIndexY(int posInd)
        {
            if (_slices != null)
            {
                _slices.SliceIndexY = posInd;
            }
        }
        public void SetSliceIndexZ(int posInd)
        {
            if (_slices != null)
            {
                _slices.SliceIndexZ = posInd;
            }
        }

        /// <summary>
        /// Widens the gate by half a spacing on each side so the end samples lie fully inside: with
        /// spacing 1, indices 2 to 4 give 1.5 to 4.5. Before SetVolumeSize there is no gate
        /// description and nothing happens; no renderer is refreshed here.
        /// </summary>
        public void SetGateIndexX(int beginInd, int endInd)
        {
            if (_gateValues != null)
            {
                _gateValues.GatePositionXBeginVolume = beginInd * _spacingX - _spacingX / 2;
                _gateValues.GatePositionXEndVolume   = endInd   * _spacingX + _spacingX / 2;
            }
        }
        public void SetGateIndexY(int beginInd, int endInd)
        {
            if (_gateValues != null)
            {
                _gateValues.GatePositionYBeginVolume = beginInd * _spacingY - _spacingY / 2;
                _gateValues.GatePositionYEndVolume   = endInd   * _spacingY + _spacingY / 2;
            }
        }
        public void SetGateIndexZ(int beginInd, int endInd)
        {
            if (_gateValues != null)
            {
                _gateValues.GatePositionZBeginVolume = beginInd * _spacingZ - _spacingZ / 2;
                _gateValues.GatePositionZEndVolume   = endInd   * _spacingZ + _spacingZ / 2;
            }
        }

        /// <summary>
        /// Positions are stored as given, with no conversion, clamping or ordering check.
        /// </summary>
        public void SetGateX(float begin, float end)
        {
            if (_gateValues != null)
            {
                _gateValues.GatePositionXBeginVolume = begin;
                _gateValues.GatePositionXEndVolume = end;
            }
        }
        public void SetGateY(float begin, float end)
        {
            if (_gateValues != null)
            {
                _gateValues.GatePositionYBeginVolume = begin;
                _gateValues.GatePositionYEndVolume = end;
            }
        }
        public void SetGateZ(float begin, float end)
        {
            if (_gateValues != null)
            {
                _gateValues.GatePositionZBeginVolume = begin;
                _gateValues.GatePositionZEndVolume = end;
            }
        }

        /// <summary>
        /// Each Use method replaces all three flags, so the single-axis versions switch the other
        /// two gates off.
        /// </summary>
        public void UseAllGates()
        {
            _gatesUsing = new bool[] { true, true, true };
            UpdateGatesUsage();
        }

        public void UseXGates()
        {
            _gatesUsing = new bool[] { true, false, false };
            UpdateGatesUsage();
        }

        public void UseYGates()
        {
            _gatesUsing = new bool[] { false, true, false };
            UpdateGatesUsage();
        }

        public void UseZGates()
        {
            _gatesUsing = new bool[] { false, false, true };
            UpdateGatesUsage();
        }

        /// <summary>
        /// Returns early until SetVolumeSize creates the gate description; the flags wait in
        /// _gatesUsing until then.
        /// </summary>
        protected void UpdateGatesUsage()
        {
            if (_gateValues == null)
            {
                return;
            }
            _gateValues.UseGateX = _gatesUsing[0];
            _gateValues.UseGateY = _gatesUsing[1];
            _gateValues.UseGateZ = _gatesUsing[2];
        }

        /// <summary>
        /// Draws only the renderer for the current view, and nothing before SetVolumeSize.
        /// </summary>
        public void Render()
        {
            if (!_isInitialized)
            {
                return;
            }

            switch (_volumeView)
            {
                case VolumeViewEnum.Raycast:   _volume.Render(); break;
                case VolumeViewEnum.Sliced:    _slices.Render(); break;
                case VolumeViewEnum.Isosurface:_cubes.Render();  break;
                default: break;
            }
        }
    }
}
