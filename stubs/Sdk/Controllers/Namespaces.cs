// Stand-in: SDK namespaces that src/ imports but uses nothing from; an internal marker makes each exist.
namespace DRAVEVIO.Robotics.Controllers.Synchronization
{
    /// <summary>Marks the namespace as existing.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.EventLogDomain
{
    /// <summary>Marks the namespace as existing.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.DiscBase
{
    /// <summary>Marks the namespace as existing.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers.Discovery
{
    /// <summary>Marks the namespace as existing.</summary>
    internal static class NamespaceMarker
    {
    }
}
