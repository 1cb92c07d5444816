// Stand-in for the Script# compiler/runtime (no registry serves Script#): namespaces src/ imports that hold nothing it uses.
namespace System.Collections.Async { }
namespace System.Html.Media.Graphics { }
namespace System.Runtime.ExceptionServices { }
namespace System.Linq { }
namespace Nsb.Worm { }
