/*
 * Callback for batch process messages, each tagged with the Stdout stream kind it belongs to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SharpLib
{
    public delegate void ProcessBatExecute(Stdout std, string message);

    public enum Stdout
    {
        Unknow,
        Output,
        Error,
        Warning
    }
    
} // namespace SharpLib
