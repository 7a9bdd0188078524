
namespace Galvira.FSAccess
{
}
