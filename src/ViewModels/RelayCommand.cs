using System;
using System.Windows.Input;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 绑定到界面的命令，执行时调用构造时传入的方法；始终可以执行
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public RelayCommand(Action execute)
            : this(para => execute())
        {
        }

        public RelayCommand(Action<object> execute)
        {
            this._execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
    }
}
