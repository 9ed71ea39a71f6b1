// Namespaces named only in using lines of this project's files.
namespace GartaRix.Core { }
namespace GartaRix.Data.PocoData { }
