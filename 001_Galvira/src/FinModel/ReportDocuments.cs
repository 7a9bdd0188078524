using Galvira.Swift;
using Galvira.Util;
using Galvira.Printing;

namespace Galvira.FinModel
{
}
