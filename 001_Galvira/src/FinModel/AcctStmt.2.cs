using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
}
