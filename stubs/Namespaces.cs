// The host namespaces that the module imports but takes no called type from. A namespace exists
// for an importing assembly only through a type, so each holds one empty internal marker.
namespace Telerik.Cms { internal static class NamespaceMarker { } }
namespace Telerik.Cms.Personalization { internal static class NamespaceMarker { } }
namespace Telerik.Cms.Security { internal static class NamespaceMarker { } }
namespace Telerik.Cms.Web.UI.Design { internal static class NamespaceMarker { } }
namespace Telerik.Configuration { internal static class NamespaceMarker { } }
namespace Telerik.Content { internal static class NamespaceMarker { } }
namespace Telerik.Content.ContentTypes { internal static class NamespaceMarker { } }
namespace Telerik.Content.Providers { internal static class NamespaceMarker { } }
namespace Telerik.Framework { internal static class NamespaceMarker { } }
namespace Telerik.Framework.Globalization { internal static class NamespaceMarker { } }
namespace Telerik.Framework.Security.Permissions { internal static class NamespaceMarker { } }
namespace Telerik.Framework.Xml { internal static class NamespaceMarker { } }
namespace Telerik.Globalization { internal static class NamespaceMarker { } }
namespace Telerik.Globalization.Resources { internal static class NamespaceMarker { } }
namespace Telerik.Personalization.Resources { internal static class NamespaceMarker { } }
namespace Telerik.Utilities.Parsers { internal static class NamespaceMarker { } }
namespace Telerik.Utilities.Reflection { internal static class NamespaceMarker { } }
