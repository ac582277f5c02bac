// Stand-in: makes the SDK namespaces Dcl.FileSystem and Dcl.Data exist (src/ imports them, uses nothing).
namespace DRAVEVIO.Robotics.Dcl.FileSystem
{
    /// <summary>Marker: the namespace is imported by src/ but nothing in it is used.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace DRAVEVIO.Robotics.Dcl.Data
{
    /// <summary>Marker: the namespace is imported by src/ but nothing in it is used.</summary>
    internal static class NamespaceMarker
    {
    }
}
