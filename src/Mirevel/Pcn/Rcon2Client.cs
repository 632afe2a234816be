using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

using SharpLib;

namespace Mirevel.Pcn
{
} // namespace Mirevel.Pcn
