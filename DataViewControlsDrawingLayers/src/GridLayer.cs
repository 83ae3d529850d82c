/*
 * Draws dashed grid lines over a view from world-coordinate positions given through GridX and
 * GridY. Setting either one, or resizing the bitmap, calls Update. Recompute turns each position
 * into a pixel line across the bitmap, and UpdateViewModel passes that list to the LinesSetVM that
 * InitViewModel attached to the host view model. Each pass builds a new collection instead of
 * editing the old one.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using VisualControlElements;
using WPFShared;

namespace DataViewControlsDrawingLayers
{
	public class GridLayer : DrawObjectLayer
	{
		private LinesSetVM _ViewModel;

		private double[] _GridX_w, _GridY_w;
		private ObservableCollection<LineDO> _Lines;

		private Brush _GridColor = Brushes.LightGray;

        public GridLayer() : base()
		{
			_ViewModel = new LinesSetVM();
		}
		
		public override void InitViewModel(ViewModelBase vm)
		{
			if (vm is IGridViewModel gridVm)
				gridVm.GridViewModel = _ViewModel;
			else
				throw new Exception("ViewModel does not contain a subviewmodel for the grid layer");
		}
				
		protected override void UpdateBitmapSize()
		{
			var size = _View.BitmapSize;
			Update(false);
		}

		public double[] GridX
		{
			set
			{
				_GridX_w = value;
				Update(false);
			}
		}

		public double[] GridY
		{
			set
			{
				_GridY_w = value;
				Update(false);
			}
		}

		/// <summary>
		/// Only stored here; the new brush shows up when the lines are next recomputed.
		/// </summary>
		public Color GridColor
		{
			set
			{
				_GridColor = new SolidColorBrush(value);
			}
		}

		protected override void Recompute(bool isFull)
		{
			if (_View == null)
				return;

			// In this function, we convert from 'world' coordinates (in mm) 
			// to 'pixel' coordinates, in which our image is rendered
			if (_GridX_w != null || _GridY_w != null)
			{
				var lines = new ObservableCollection<LineDO>();
				if (_GridX_w != null)
				{
					for (int i = 0; i < _GridX_w.Length; i++)
					{
						// A vertical line starts at the grid x and the viewport top, then runs
						// down to the bitmap height; x values outside the bitmap width are
						// skipped.
						var gridPos = ConvertPositionWorld2Pixel(new Point(_GridX_w[i], _View.CurrentViewport.Top));
						if (gridPos.X < 0)
							continue;
						if (gridPos.X >= _View.BitmapSize.Width)
							continue;
						// The object initializer runs after the GridLineDO constructor, so
						// _GridColor replaces the LightGray that SetStyle sets.
						lines.Add(new GridLineDO()
						{
							From = gridPos,
							To = new Point(gridPos.X, _View.BitmapSize.Height),
							Color = _GridColor
						});
					}
				}

				if (_GridY_w != null)
				{
					for (int i = 0; i < _GridY_w.Length; i++)
					{
						// A horizontal line starts at the viewport left and runs to the bitmap
						// width; rows outside the bitmap height are skipped.
						var gridPos = ConvertPositionWorld2Pixel(new Point(_View.CurrentViewport.Left, _GridY_w[i]));
						if (gridPos.Y < 0)
							continue;
						if (gridPos.Y >= _View.BitmapSize.Height)
							continue;
						lines.Add(new GridLineDO()
						{
							From = gridPos,
							To = new Point(_View.BitmapSize.Width, gridPos.Y),
							Color = _GridColor
						});
					}
				}

				_Lines = lines;
			}
			else
				_Lines = new ObservableCollection<LineDO>();
		}

		protected override void UpdateViewModel(bool isFull)
		{
			_ViewModel.SetLinesList(_Lines);
		}

		public override void Dispose()
		{
			base.Dispose();

			_GridX_w = null;
			_GridY_w = null;
		}
	}

	public class GridLineDO : LineDO
	{
		private static DoubleCollection pattern = new DoubleCollection() { 8.0, 8.0 };

		public GridLineDO() : base()
		{
			SetStyle();
		}

		private void SetStyle()
		{
			Color = Brushes.LightGray;
			Thickness = 1.0;
			LinePattern = pattern;
		}

		public GridLineDO(LineDO line) : base()
		{
			From = line.From;
			To = line.To;
			SetStyle();
		}
	}
}
