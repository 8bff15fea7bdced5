// Namespaces of the module that its files import and that hold no types of their own.
namespace Telerik.Lists.Extensibility { }
namespace Telerik.Lists.ServerControls { }
