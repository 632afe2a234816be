/*
 * Base class that lets derived modules raise PropertyChanged by name; nothing is raised when no
 * handler is attached.
 */
using System;
using System.ComponentModel;

namespace SharpLib
{
    public class ModuleNotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,

                  new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
