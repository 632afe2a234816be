/*
 * Event data carrying a ModuleEvent kind and a message; both constructors with fewer arguments
 * chain down to the full one.
 */
using System;

namespace SharpLib
{
    public class ModuleEventArgs : EventArgs
    {
        public ModuleEvent Event
        {
            get;
            set;
        }
        public String Message
        {
            get;
            set;
        }

        /// <summary>
        /// Ends up as ModuleEvent.None with an empty message, not a null one.
        /// </summary>
        public ModuleEventArgs()
            : this("")
        {
            
        }

        public ModuleEventArgs(String message)
            : this(ModuleEvent.None, message)
        {

        }

        public ModuleEventArgs(ModuleEvent e, String message)
        {
            Event = e;
            Message = message;
        }

    }
}
