// Stand-in for the host: namespaces that the plug-in imports but uses nothing from. A using
// directive needs its namespace to exist, so each holds one empty marker class.
namespace Rhino.Collections { internal static class NamespaceMarker { } }
namespace Rhino.Geometry.Collections { internal static class NamespaceMarker { } }
namespace Rhino.FileIO { internal static class NamespaceMarker { } }
namespace Rhino.PlugIns { internal static class NamespaceMarker { } }
namespace Rhino.NodeInCode { internal static class NamespaceMarker { } }
