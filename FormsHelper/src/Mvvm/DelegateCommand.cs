using System;
using System.Windows.Input;

namespace FormsHelper.Mvvm
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _method;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Name of the method run by the latest Execute of any command, kept for exception reports.
        /// </summary>
        public static string RecentlyCalledCommandActionName { get; private set; }

        /// <summary>
        /// Local time of the latest Execute of any command.
        /// </summary>
        public static DateTime RecentlyCalledCommandActionCallTime { get; private set; }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Without canExecute the command can always run.
        /// </summary>
        public DelegateCommand(Action<object> method, Func<object, bool> canExecute = null)
        {
            _method = method;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public void Execute(object parameter)
        {
            RecentlyCalledCommandActionName = _method.Method.Name;
            RecentlyCalledCommandActionCallTime = DateTime.Now;

            _method(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
