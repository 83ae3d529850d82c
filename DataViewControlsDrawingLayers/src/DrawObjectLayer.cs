using System;
using System.Windows;
using VisualControlElements;
using DataViewControlLayering;
using ColorTables;

namespace DataViewControlsDrawingLayers
{
  public abstract class DrawObjectLayer:ViewControlLayer
  {
    protected DrawObjectLayer()
    {

    }

    #region ConfigurationAndProperties

    public override IViewDescriptor ViewDescriptor
    {
      set
      {
        base.ViewDescriptor = value;
        // A new helper is built for each descriptor, so it always reads the current view.
        this._DrawingHelper = new BaseObjectsDrawingHelper{ View=value };
      }
    }

    /// <summary>
    /// Precision of mouse press for mouse detection
    /// </summary>
    protected double _t_px=4;

    /// <summary>
    /// Full width of a hit strip in pixels.
    /// </summary>
    protected double _2t_px
    {
      get { return 2 * _t_px; }
    }

    /// <summary>
    /// Takes effect at the next Recompute, when the hit strips are rebuilt.
    /// </summary>
    public void UpdateHitTolerancePix(int value)
    {
      _t_px = value;
    }

    /// <summary>
    /// Offset of the label from its axis in pixels
    /// </summary>
    protected double _offset_px=5;

    public void UpdateLabelOffsetPix(int value)
    {
      _offset_px = value;
    }

    #endregion

    #region Attributes
    protected BaseObjectsDrawingHelper _DrawingHelper;

    #endregion

    #region DrawingOperations

    /// <summary>
    /// Compute the new data to be displayed (update the internal values only)
    /// </summary>
    protected abstract void Recompute(bool isFull);

    /// <summary>
    /// Update the view model data - must be called after recompute is called
    /// DrawingOperations.UpdateBitmapSize, UpdateViewport and other must call recampute 
    /// then this method with GUI threat where view model is modified
    /// </summary>
    /// <param name="isFull"></param>
    protected abstract void UpdateViewModel(bool isFull);

    /// <summary>
    /// Update task - calls methods compute => UpdateViewModel
    /// in GUI threat for them
    /// </summary>
    /// <param name="isFull">Update all of the drawn parameters (needed after view port or bitmap size change)</param>
    protected void Update(bool isFull=false)
    {
      // View model changes must happen on the GUI thread; calls from other threads are marshalled.
      // With no Application the comparison is false, so the update is handed to
      // InvokeGUIOperation.
      if(System.Windows.Application.Current?.Dispatcher?.Thread == System.Threading.Thread.CurrentThread)
        UpdateLocal(isFull);
      else
        InvokeGUIOperation(new Action<bool>(UpdateLocal), isFull);
    }

    private void UpdateLocal(bool isFull)
    {
      // Recompute must come before UpdateViewModel, which publishes the values it computes.
      Recompute(isFull);
      UpdateViewModel(isFull);
    }

    protected override void UpdateBitmapSize()
    {
      Update(true); // do full update
    }

    protected override void UpdateViewport()
    {
      Update(true); // do full update
    }
    #endregion

    public override void Dispose()
    {
      base.Dispose();
    }


    protected System.Windows.Visibility BoolToVisibility(bool isVisible)
    {
      return isVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
    }
  }
}
