using System;
using System.Windows.Input;

namespace VelneVo.CommandListBox
{
    /// <summary>
    /// ICommand that forwards Execute and CanExecute to delegates supplied at construction.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        /// <summary>  
        /// Initializes a new instance of the <see cref="RelayCommand" /> class.  
        /// </summary>  
        /// <param name="execute">  
        /// The action to execute. This can not be <see langword="null" />.  
        /// </param>  
        /// <exception cref="System.ArgumentNullException">  
        /// When <paramref name="execute" /> is <see langword="null" />  
        /// </exception>  
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>  
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.  
        /// </summary>  
        /// <param name="execute">  
        /// The action to execute. This can not be <see langword="null"/>.  
        /// </param>  
        /// <param name="canExecute">  
        /// A predicate to determine if the action can be executed. This can be <see langword="null"/>.  
        /// </param>  
        /// <exception cref="System.ArgumentNullException">  
        /// When <paramref name="execute"/> is <see langword="null"/>  
        /// </exception>  
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;

        }

        /// <summary>  
        /// Determines if the command can be executed.  
        /// </summary>  
        /// <param name="parameter">  
        /// The parameter to use when determining if this command can execute.  
        /// </param>  
        /// <returns>  
        /// <see langword="True"/> if the command can execute.<see langword="False"/> otherwise.  
        /// </returns>  
        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>  
        /// Occurs when changes occur that affect whether or not the command should execute.  
        /// </summary>  
        public event EventHandler CanExecuteChanged
        {
            // WPF raises RequerySuggested on input and focus changes, which makes bound controls
            // call CanExecute again. CommandManager holds these handlers weakly, so a subscriber
            // must keep its own reference to stay attached.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>  
        /// Executes the command.  
        /// </summary>  
        /// <param name="parameter">  
        /// The parameter to use when executing.  
        /// </param>  
        public void Execute(object parameter)
        {
            // CanExecute is not consulted here, so code that calls Execute directly bypasses the
            // predicate.
            _execute(parameter);
        }
    }
}
