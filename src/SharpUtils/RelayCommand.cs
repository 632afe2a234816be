/*
 * Wraps a parameterless action and an optional guard as a WPF ICommand. The command parameter is
 * ignored, and a missing guard means the command can always run. CanExecuteChanged forwards to
 * CommandManager.RequerySuggested, so WPF re-queries the guard on its own.
 */
using System;
using System.Windows.Input;

namespace SharpUtils
{
  public class RelayCommand : ICommand
  {
    private Action methodToExecute;
    private Func<bool> canExecuteEvaluator;

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public RelayCommand(Action methodToExecute, Func<bool> canExecuteEvaluator)
    {
      this.methodToExecute = methodToExecute;
      this.canExecuteEvaluator = canExecuteEvaluator;
    }

    public RelayCommand(Action methodToExecute) :this(methodToExecute, null)
    {
    }

    public bool CanExecute(object parameter)
    {
      return (canExecuteEvaluator == null ? true : canExecuteEvaluator.Invoke());
    }

    public void Execute(object parameter)
    {
      methodToExecute.Invoke();
    }
  }
}
