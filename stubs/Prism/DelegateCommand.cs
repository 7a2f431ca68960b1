// Stand-in for Prism's DelegateCommand and DelegateCommand<T>, written from what QuareFen.Wpf.Controls calls:
// new DelegateCommand(Action) and new DelegateCommand<string>(Action<string>, Func<string, bool>), used as ICommand.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>Command that runs an action on its parameter, when the optional condition allows it.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>Raised whenever WPF asks for commands to be re-evaluated.</summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute?.Invoke((T)parameter) ?? true;

        public void Execute(object parameter) => execute((T)parameter);
    }

    /// <summary>Command that runs an action, when the optional condition allows it; it takes no parameter.</summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(parameter => execute(), canExecute == null ? (Func<object, bool>)null : parameter => canExecute())
        {
        }
    }
}
