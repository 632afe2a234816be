/*
 * Base class for view models. OnPropertyChanged raises PropertyChanged, and its default null name
 * tells WPF bindings that every property changed.
 */
using System.ComponentModel;

namespace SharpUtils
{
  public abstract class ViewModelBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
