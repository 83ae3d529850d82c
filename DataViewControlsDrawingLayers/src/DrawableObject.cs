/*
 * Base for drawable items carrying color and state flags; new items start visible, and Clone makes
 * a memberwise copy.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DataViewControlsDrawingLayers
{
	public abstract class DrawableObject : ICloneable
	{
		public Color Color;
		public bool IsVisible;
		public bool IsActive;
		public bool IsModifiable;

		public DrawableObject()
		{
			IsVisible = true;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
