using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.TYControls
{
    /// <summary>
    /// Modal message boxes and the startup wait dialog; callable from any thread.
    /// </summary>
    public static class Messages
    {
        private const string Caption = "提示";

        public static Func<bool> WaitingFunc { get; set; }

        public static void ShowMessage(string message)
        {
            Invoke(() => MessageBox.Show(message, Caption, MessageBoxButton.OK, MessageBoxImage.Information));
        }

        public static void ShowMessageConfirm(string message)
        {
            Invoke(() => MessageBox.Show(message, Caption, MessageBoxButton.OK, MessageBoxImage.Warning));
        }

        /// <summary>
        /// Asks OK/Cancel; true when the user chose OK.
        /// </summary>
        public static bool ShowMessageDialog(string message)
        {
            return Invoke(() => MessageBox.Show(message, Caption, MessageBoxButton.OKCancel, MessageBoxImage.Question)) == MessageBoxResult.OK;
        }

        /// <summary>
        /// Shows a modal wait dialog while WaitingFunc runs on a worker thread and returns its result.
        /// An exception of WaitingFunc is rethrown here.
        /// </summary>
        public static bool ShowMessageWaiting()
        {
            return Invoke(() =>
            {
                Func<bool> func = WaitingFunc;
                Window window = new Window
                {
                    Width = 320,
                    Height = 110,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = new StackPanel
                    {
                        Margin = new Thickness(20),
                        Children =
                        {
                            new TextBlock { Text = "正在加载，请稍候……", Margin = new Thickness(0, 0, 0, 12) },
                            new ProgressBar { IsIndeterminate = true, Height = 16 }
                        }
                    }
                };
                Task<bool> task = Task.Run(func);
                task.ContinueWith(t => window.Dispatcher.BeginInvoke(new Action(window.Close)));

                // Before any other window exists, closing this one would end the application.
                Application app = Application.Current;
                ShutdownMode mode = app != null ? app.ShutdownMode : ShutdownMode.OnLastWindowClose;
                if (app != null)
                {
                    app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                }
                try
                {
                    window.ShowDialog();
                }
                finally
                {
                    if (app != null)
                    {
                        app.ShutdownMode = mode;
                    }
                }
                return task.GetAwaiter().GetResult();
            });
        }

        /// <summary>
        /// Runs func on the UI thread and waits for its result.
        /// </summary>
        private static T Invoke<T>(Func<T> func)
        {
            Application app = Application.Current;
            if (app == null || app.Dispatcher.CheckAccess())
            {
                return func();
            }
            return app.Dispatcher.Invoke(func);
        }
    }
}
