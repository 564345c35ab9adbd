// Stand-in for namespaces of the maker's libraries that the adapter imports but takes nothing from.
// An empty namespace is not written into an assembly, so the adapter project compiles this file itself.
namespace Braroro.Elvovia.TC.Libs.Abstractions.MemoryStorage { }

namespace Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence.Configuration { }
