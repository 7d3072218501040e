/*
 * Wraps a delegate as a WPF ICommand. CanExecute defers to an optional predicate that defaults to
 * true, CanExecuteChanged is routed to CommandManager.RequerySuggested, and Refresh forces WPF to
 * query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace OpcUaGateway.ViewModel
{
    public class AnotherCommandImplementation : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public AnotherCommandImplementation(Action<object> execute)
            : this(execute, null)
        { }

        public AnotherCommandImplementation(Action<object> execute, Func<object, bool> canExecute)
        {
            // A null execute delegate is rejected at construction, so Execute can call it without
            // a check.
            if (execute == null) throw new ArgumentNullException("execute");

            this._execute = execute;
            this._canExecute = canExecute ?? (_ => true);
        }

        public bool CanExecute(object parameter)
        {
            return this._canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }

        public void Refresh()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
