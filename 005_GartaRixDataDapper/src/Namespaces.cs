// Namespaces named only in using lines of this project's files.
namespace GartaRix.Domain.Contracts.Data { }
namespace GartaRix.Domain.Contracts.Mapping { }
namespace GartaRix.Domain.Entities { }
