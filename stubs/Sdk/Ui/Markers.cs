// Stand-in: empty namespaces of the vendor SDK that src/ imports without using anything from them.
namespace DRAVEVIO.Robotics.Tps
{
    /// <summary>Makes the namespace exist.</summary>
    internal static class TpsNamespaceMarker
    {
    }
}

namespace DRAVEVIO.Robotics.Taf.Base.Exception
{
    /// <summary>Makes the namespace exist.</summary>
    internal static class TafExceptionNamespaceMarker
    {
    }
}

namespace DRAVEVIO.Robotics.GTPU.Windows.Forms
{
    /// <summary>Makes the namespace exist.</summary>
    internal static class GtpuFormsNamespaceMarker
    {
    }
}
