/*
 * ICommand base whose commands run unless CanExecute is overridden. Subclasses call
 * OnCanExecuteChanged so bound controls re-query it.
 */
using System;
using System.Windows.Input;

namespace SpacePlanner
{
    public abstract class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public virtual bool CanExecute(object parameter) => true;
        public abstract void Execute(object parameter);

        protected void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, new EventArgs());
    }
}
