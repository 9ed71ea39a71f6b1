// Eight files of this project import GartaRix.Core, which exists nowhere else; no type from it is
// used, so the namespace is declared here, empty, for those using lines.
namespace GartaRix.Core
{
}
