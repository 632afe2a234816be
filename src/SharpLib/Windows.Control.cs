using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
} // SharpLib
