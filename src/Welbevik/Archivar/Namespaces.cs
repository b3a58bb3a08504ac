// Namespaces that files import without taking a type from them.
namespace Welbevik.Archivar.IO { }
namespace Welbevik.Archivar.WebRequests { }
namespace Welbevik.Archivar.Core.UIBase { }
namespace Welbevik.Archivar.Sage50.fw { }
