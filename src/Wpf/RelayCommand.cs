/*
 * Wraps a delegate as a command that can always run; CanExecuteChanged handlers are discarded
 * because that never changes.
 */
using System;
using System.Windows.Input;

namespace BaseFilterEngineFix.Wpf
{
    /// <summary>An always enabled command that runs the action with its parameter.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Subscribing does nothing, since CanExecute never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
