/*
 * Wraps a delegate as an ICommand whose CanExecute is always true and whose CanExecuteChanged
 * never fires, because add and remove discard their handlers. Execute runs the delegate directly
 * on the thread that created the command; from any other thread it blocks while that thread's
 * dispatcher runs it.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 绑定到界面的命令，执行时调用构造时传入的方法；始终可以执行。
    /// 从其他线程执行时，交给创建它的线程的 Dispatcher 执行（界面线程上的导航等）
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        /// <summary>
        /// Null when the creating thread has no Dispatcher, and then Execute always runs the
        /// delegate on the calling thread.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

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
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                // Synchronous: the calling thread waits, and an exception from the delegate comes
                // back to it.
                _dispatcher.Invoke(this._execute, parameter);
                return;
            }
            this._execute(parameter);
        }
    }
}
