using System;
using System.Windows.Input;

namespace ViewModels.Commands
{
    // 放在 ViewModel/Command 裡的檔案主要是用來針對 XAML 的 Control 事件操作
    /// <summary>
    /// 實現 ICommand 接口中的方法。
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// The _execute方法是從構造函數中的方法參數設置的。
        /// </summary>
        private readonly Action<object> _execute;

        /// <summary>
        /// _canExecute方法是從構造函數設置的。
        /// </summary>
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// 在RelayCommand類當中，ctor是建構式的簡寫，也是Constructors的簡寫
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action<object> execute):this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RelayCommand class.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {

            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute   = execute;
            _canExecute = canExecute;
        }
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameters)
        {
            // A null predicate means the command can always run.
            return _canExecute == null || _canExecute(parameters);
        }
        public event EventHandler CanExecuteChanged
        {
            // Re-query rides on WPF's CommandManager, so bound controls refresh when input or
            // focus changes, not on demand.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        public void Execute(object parameters)
        {
            _execute(parameters);
        }
    }

    /// <summary>
    /// Typed variant: the command parameter is cast to T, so a binding passing another type throws
    /// InvalidCastException.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// _canExecute 方法是從構造函數中的不同方法中設置的。
        /// </summary>
        private readonly Predicate<T> _canExecute;

        /// <summary>
        /// _execute 方法是從構造函數中不同的方法參數設置的。
        /// </summary>
        private readonly Action<T> _execute;

        /// <summary>
        /// 在RelayCommand類當中，ctor是建構式的簡寫，也是Constructors的簡寫
        /// </summary>
        public RelayCommand(Action<T> execute):this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RelayCommand class.
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {

            // Rejected at construction so Execute never has to check for a missing delegate.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// 由於有參數，你需要覆蓋 CanExecute 方法並引導參數使用泛型參數做類型轉換。
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // A null parameter cast to a value-type T throws; reference types pass null through.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
