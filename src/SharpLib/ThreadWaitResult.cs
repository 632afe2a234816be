/*
 * Result codes for a thread wait: timeout, break request or signalled event.
 */
using System.Net.Sockets;
using System.Windows.Forms;

namespace SharpLib
{
    public enum ThreadWaitResult : int
    {
        Unknow = 0x00,

        Timeout = 0x01,

        Break = 0x02,

        Event = 0x03
    }
} // SharpLib
