namespace MiraNeoInterfaces
{
    /// <summary>
    /// A controller that hooks its handlers to the application's events while it is active.
    /// </summary>
    public interface IApplicationEventsController
    {
        void RegisterEvents();
        void UnregisterEvents();
    }
}
