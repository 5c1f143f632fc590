// Stand-in for the host: namespaces that the plug-in imports but uses nothing from. A using
// directive needs its namespace to exist, so each holds one empty marker class.
namespace Grasshopper.Kernel.Special { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Parameters.Hints { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Types.Transforms { internal static class NamespaceMarker { } }
namespace Grasshopper.GUI.Canvas.Interaction { internal static class NamespaceMarker { } }
namespace Grasshopper.GUI.Base { internal static class NamespaceMarker { } }
