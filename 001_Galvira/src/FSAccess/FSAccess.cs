using Galvira.SubFS;

namespace Galvira.FSAccess
{
}
