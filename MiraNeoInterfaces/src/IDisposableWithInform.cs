using System;

namespace MiraNeoInterfaces
{
    /// <summary>
    /// Disposable that tells its owner when it is disposed.
    /// </summary>
    public interface IDisposableWithInform : IDisposable
    {
        event Action<IMiraDesktopController> Disposing;
    }
}
