/*
 * Interfaces a host view model implements so each layer can place its own sub view model in a
 * slot; the layers' InitViewModel casts to these and throws when the cast fails.
 */
using System;
using System.Windows;
using VisualControlElements;
using WPFShared;

namespace DataViewControlsDrawingLayers
{
	// Range gates
    public interface IGatedViewControl
    {
        ViewModelBase GatesViewModel { get; set; }
    }

	// Grid
    public interface IGridViewModel
    {
        ViewModelBase GridViewModel { get; set; }
    }

	// Cross
    public interface ICrossCursorViewModel
    {
        ViewModelBase CrossCursorViewModel { get; set; }
    }

	// Indication frames
    public interface IIndicationFramesViewModel
    {
        ViewModelBase IndicationFramesViewModel { get; set; }
    }
}
