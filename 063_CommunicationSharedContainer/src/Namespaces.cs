// The namespaces CommunicationSharedContainer, .SharedData and .SharedContainer that 032, 044 and
// 050 import. Their files use no type from them, so each holds only this marker; a namespace
// exists in an assembly only through a type.
namespace CommunicationSharedContainer
{
    /// <summary>
    /// Marks the namespace; nothing calls it.
    /// </summary>
    internal static class NamespaceMarker { }
}

namespace CommunicationSharedContainer.SharedData
{
    internal static class NamespaceMarker { }
}

namespace CommunicationSharedContainer.SharedContainer
{
    internal static class NamespaceMarker { }
}
