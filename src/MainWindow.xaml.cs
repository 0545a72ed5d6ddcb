/*
 * Hosts the main shell window with its own title-bar controls. After loading, it executes the home
 * button's command to show the first page. The close button, after confirmation, and the Closed
 * event both end in CloseHandle, which shuts the application down. The restore toggle, a title-bar
 * double-click and the minimize button drive the window state. OnStateChanged and MeasureOverride
 * share the isShowSb flag: after a minimize or maximize the window is hidden, then the showDW2
 * storyboard is played on its next measure pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : TYControls.Controls.BaseWindow
    {
        private Storyboard _showStoryboard = new Storyboard();

        #region 构造函数
        public MainWindow()
        {
            this.InitializeComponent();
            this.Loaded += MainWindow_Loaded;
            this.Closed += MainWindow_Closed;
        }
        #endregion

        #region 事件

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            CloseHandle();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //加载首页信息
            Homebtn.Command.Execute(Homebtn.CommandParameter);
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!TYControls.Messages.ShowMessageDialog("您确定退出系统吗？"))
            {
                return;
            }
            CloseHandle();
        }

        /// <summary>
        /// 操作关闭系统
        /// </summary>
        private void CloseHandle()
        {
            // Holding OptRecordBll.AsyncUploadLock makes shutdown wait until no other thread is
            // inside a section locked on the same object. this.Close() raises Closed, whose
            // handler calls CloseHandle again on the same thread. Because lock is re-entrant for
            // that thread, the nested call does not block.
            lock (OptRecordBll.AsyncUploadLock)
            {
                try
                {
                    TextToSpeech.Dispose();

                    window.Close();
                    this.Close();
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    // A failure at any step is logged, not rethrown, and the steps after the
                    // failing one are skipped.
                    LogHelper.ErrorLog("MainWindow.xaml.cs->CloseHandle", ex, true);
                }
            }
            
        }

        /// <summary>
        ///  最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_MinimizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ChangeWindowState(WindowState state)
        {
            // On the primary screen, and unless full-screen maximize is on, the maximum size is
            // capped to the work area, so the maximized window leaves the taskbar visible.
            if (state == WindowState.Maximized)
            {
                // 测试是否最大化展示
                if (!this.IsFullScreenMaximize && IsLocationOnPrimaryScreen())
                {
                    // 设置最大高度，宽度
                    this.MaxHeight = SystemParameters.WorkArea.Height;
                    this.MaxWidth = SystemParameters.WorkArea.Width;
                    // IsChecked raises Checked or Unchecked only when its value changes. A call
                    // coming from the toggle's own handler therefore does not recurse, while one
                    // from a double-click runs once more, nested, before the state is set.
                    this.PART_RestoreButton.IsChecked = true;
                }
                else
                {
                    this.MaxHeight = double.PositiveInfinity;
                    this.MaxWidth = double.PositiveInfinity;
                }
            }
            else
            {
                this.PART_RestoreButton.IsChecked = false;
            }
            this.WindowState = state;
            this.Visibility = Visibility.Visible;
        }

        private bool IsLocationOnPrimaryScreen()
        {
            // Tests only the top-left corner: with a 1920-pixel-wide primary screen, Left = 1920
            // counts as off that screen, and the work-area cap is skipped.
            return this.Left >= 0 && this.Left < SystemParameters.PrimaryScreenWidth && this.Top >= 0 && this.Top < SystemParameters.PrimaryScreenHeight;
        }

        private void PART_RestoreButton_OnChecked(object sender, RoutedEventArgs e)
        {
            this.ChangeWindowState(WindowState.Maximized);
        }

        private void PART_RestoreButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            this.ChangeWindowState(WindowState.Normal);
        }

        /// <summary>
        /// 拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseLeftButtonDownEvert(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                base.DragMove();
            }
            else
            {
                if (e.ClickCount == 2)
                {
                    this.ChangeWindowState(this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
                }
            }
        }

        private bool isShowSb = false; //是否展示动画

        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            if (isShowSb)
            {
                _showStoryboard = (Storyboard)FindResource("showDW2");
                _showStoryboard.Begin(this);
                isShowSb = false;
                this.Opacity = 1;
            }
            return base.MeasureOverride(availableSize);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            if (window.WindowState == System.Windows.WindowState.Minimized || window.WindowState == System.Windows.WindowState.Maximized)
            {
                isShowSb = true;
                this.Opacity = 0;
            }
            base.OnStateChanged(e);
        }
        #endregion
    }
}
