using System;
using System.Windows.Input;

namespace SpacePlanner
{
    /// <summary>
    /// Runs the given action; with no predicate it can always run. WPF subscribes through ICommand,
    /// and those handlers also hear CommandManager.RequerySuggested, so WPF asks CanExecute again
    /// whenever it requeries. Only that subscription touches WPF, so the command works without it.
    /// </summary>
    public class RelayCommand : CommandBase, ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public override void Execute(object parameter) => _execute(parameter);

        event EventHandler ICommand.CanExecuteChanged
        {
            add { CanExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { CanExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }
    }
}
