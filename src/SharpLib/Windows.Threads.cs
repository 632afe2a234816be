using System.Diagnostics;
using System.Windows.Forms;

using Process = System.Diagnostics.Process;

namespace SharpLib
{
} // namespace SharpLib
