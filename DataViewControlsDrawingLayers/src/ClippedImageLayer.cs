using System;
using System.Windows;
using System.Windows.Media;
using DataViewControlLayering;
using VisualControlElements;
using ColorTables;
using WPFShared;


namespace DataViewControlsDrawingLayers
{
  public class ClippedImageLayer: ViewControlLayer
  {
    #region Constructors
    public ClippedImageLayer()
    {
      _ImageViewModel = new ClippedImageViewVM();
      _colorFunction = new ColorFunction();
      _colorFunction.SetUserColorTable( ColorTable.IdealColorTable );
      _colorFunction.SetGain( 0.0f );
    }
    #endregion

    /// <summary>
    /// Initialize data rendering part in view model
    /// </summary>
    /// <param name="vm"></param>
    public override void InitViewModel(ViewModelBase vm)
    {
      IImageViewControl target = vm as IImageViewControl;
      if (target != null)
        target.ImageViewModel = _ImageViewModel;
      else
      {
        string message = "ViewModel does not contain a subviewmodel for the data render layer";
        throw new Exception(message);
      }
    }

    /// <summary>
    /// Update data rendered after bitmap size change as it is clipped into bigger size
    /// </summary>
    protected override void UpdateBitmapSize()
    {
      // not needed to update anything as image is clipped
    }

    /// <summary>
    /// Pass the change of vieport directly to image view model as it is clipped image
    /// </summary>
    protected override void UpdateViewport()
    {
      // The viewport is in world units; the view model takes its clip rectangle in sample indices,
      // so it is converted first.
      Rect viewRect = this._View.SampleConvertor.ConvertWindowParametersToSamples(this._View.CurrentViewport);
      // Casting to int truncates toward zero, so a fractional viewport edge rounds inward, e.g.
      // 10.7 becomes 10.
      this._ImageViewModel.ViewRect = new Int32Rect((int)viewRect.Left, (int)viewRect.Top, (int)viewRect.Width, (int)viewRect.Height);
    }

    /// <summary>
    /// Set new data to render, as data contains fixed image, the whole old one is simply overriten
    /// </summary>
    /// <param name="data">row major matrix (one line after another) of 16-bit grayscale representation of the rendered image</param>
    public void SetData(UInt16[] data)
    {
      // cloning data
      if (data == null)
        _buffer = null;
      else
      {
        // Copies the caller's array so later changes to it do not alter the rendered image;
        // BlockCopy counts bytes, hence the factor of sizeof(UInt16) = 2.
        _buffer = new UInt16[data.Length];
        Buffer.BlockCopy(data, 0, _buffer, 0, data.Length * sizeof(UInt16));
      }

      // Rebuilds the bitmap at once; a null array clears the image.
      GenerateBitmapSource();
    }

    public void SetColorTable(ColorTable table)
    {
      _colorFunction.SetUserColorTable(table);
      // Each colour setting recolours the whole buffer, so every setter ends by regenerating the
      // bitmap.
      GenerateBitmapSource();
    }

    public void SetThreshold(int threshold)
    {
      _colorFunction.SetThreshold(threshold);
      GenerateBitmapSource();
    }

    public void SetGain(int gain)
    {
      _colorFunction.SetGain(gain);
      GenerateBitmapSource();
    }

    private void GenerateBitmapSource()
    {
      int[] rgbData = ApplyColorTable();

      // The pixel array is laid out using the view's DataSize, so the data length is expected to
      // equal width times height.
      if (rgbData != null)
        _ImageViewModel.ImageSource = BitmapSourceConvertor.FromArray(rgbData, (int)_View.DataSize.Width, (int)_View.DataSize.Height);
      else // no data
        _ImageViewModel.ImageSource = null;
    }

    /// <summary>
    /// Apply color table of actual viewer to the data
    /// </summary>
    /// <returns>Colored data in the array as 0xAARRGGBB numbers</returns>
    private int[] ApplyColorTable()
    {
      if (_buffer == null)
        return null;

      // One ARGB int per 16-bit sample, e.g. 512 x 512 samples give 262144 ints.
      int[] buffer = new int[_buffer.Length];
          
      for (int i = 0; i < _buffer.Length; i++)
        buffer[i] = _colorFunction.GetValue(_buffer[i]).ToArgb();

      return buffer;
    }
    #region Attributes

    /// <summary>
    /// Clipped image view model containing all necessary iformation about rendered data
    /// </summary>
    protected ClippedImageViewVM _ImageViewModel;

    /// <summary>
    /// Data to render
    /// </summary>
    protected UInt16[] _buffer;

    protected ColorFunction _colorFunction;
    #endregion
  }
}
