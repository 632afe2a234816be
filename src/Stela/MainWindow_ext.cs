using System.Windows;
using System.Windows.Controls;
using SharpLib;


namespace Stela
{
} // namespace Stela
