// Stand-in for the host: namespaces the plug-in imports and uses nothing of.
namespace Grasshopper.Kernel.Data { internal class NamespaceHolder { } }
namespace Grasshopper.Kernel.Parameters { internal class NamespaceHolder { } }
namespace Grasshopper.Kernel.Geometry { internal class NamespaceHolder { } }
namespace Grasshopper.Kernel.Geometry.SpatialSubd { internal class NamespaceHolder { } }
namespace Grasshopper.Kernel.Attributes { internal class NamespaceHolder { } }
namespace Grasshopper.Kernel.Special { internal class NamespaceHolder { } }
namespace Rhino.Collections { internal class NamespaceHolder { } }
