/*
 * Implements ICommand by passing Execute to a supplied action and CanExecute to an optional
 * predicate. CanExecuteChanged is raised from inside CanExecute itself, and only when the
 * predicate's answer differs from the previous one.
 */
using System;
using System.Windows.Input;

namespace ObbeNor
{
    public class DelegateCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        private Func<object, bool> canExecute;
        private Action<object> executeAction;
        private bool canExecuteCache;

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute)
        {
            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            if (this.canExecute == null)
            {
                return true;
            }

            bool temp = this.canExecute(parameter);

            // canExecuteCache starts false, so a first answer of true raises the event and a first
            // answer of false does not; with a null predicate there is no caching and no event.
            if (this.canExecuteCache != temp)
            {
                this.canExecuteCache = temp;
                if (this.CanExecuteChanged != null)
                {
                    this.CanExecuteChanged(this, new EventArgs());
                }
            }

            return this.canExecuteCache;
        }

        public void Execute(object parameter)
        {
            this.executeAction(parameter);
        }
    }
}
