/*
 * Declares disposable render layers that announce when rendering starts and when it finishes, and
 * that can be switched to immediate rendering. 2D layers add a colour table, and two further
 * interfaces expose settable view models.
 */
using System;
using ColorTables;

namespace DataViewControlLayering
{
    public interface IRendererLayer : IDisposable
    {
        event Action<IRendererLayer> OnRendererStarted;
        event Action OnRendered;
        void Render();
        bool ImmediateRenderer { set; }
    }

    public interface IRenderer2DLayer : IRendererLayer
    {
        ColorTable ColorTable { get; set; }
    }
    public interface IImageViewControl
    {
        WPFShared.ViewModelBase ImageViewModel { get; set; }
    }
    public interface IMouseCatchingViewModel
    {
        WPFShared.ViewModelBase MouseCatchingViewModel { get; set; }
    }
}
