/*
 * A reusable window shows one page in its frame, chosen by a string id. NavigateToPager brings the
 * window forward, stores the id from its argument and navigates to that id's XAML path. When
 * navigation completes, the Navigated handler uses the stored id again to start the page's loader
 * and set its view model. Closing is done by hiding, so the same window can be navigated again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.PC.ViewModels;
using System.Windows.Navigation;

namespace TelteTix.Billards.PC
{
    /// <summary>
    /// SecondWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SecondWindow : TelteTix.Billards.TYControls.Controls.BaseWindow
    {
        /// <summary>
        /// Maps each page id to three things: the view model used as DataContext, the loader that
        /// receives the navigation data, and the page path relative to the application.
        /// </summary>
        private Dictionary<string, Tuple<BaseVModel, Action<object>, string>> _DicNavUri;
        public static Frame FrameSecond;
        public BuyRecordDetailVModel _BuyRecordDetailVModel = new BuyRecordDetailVModel();
        JiaoBanVModel _jiaoBanVm = new JiaoBanVModel();
        public SecondWindow()
        {
            this.InitializeComponent();
        }

        void BuyRecordDetailInit(object data)
        {
            _BuyRecordDetailVModel.LoadData(data);
        }

        void JiaoBanVM_load(object para)
        {
            _jiaoBanVm.LoadData();
        }

        public Dictionary<string, Tuple<BaseVModel, Action<object>, string>> DicNavUri
        {
            get
            {
                if (_DicNavUri == null)
                {
                    _DicNavUri = new Dictionary<string, Tuple<BaseVModel, Action<object>, string>>();
                    // BuyRecordDetailInit forwards the navigation data to LoadData, while
                    // JiaoBanVM_load ignores its argument.
                    _DicNavUri.Add("SUB0001001", new Tuple<BaseVModel, Action<object>, string>(_BuyRecordDetailVModel, BuyRecordDetailInit, "Pub/BuyRecordDetail.xaml"));
                    _DicNavUri.Add("SUB0001002", new Tuple<BaseVModel, Action<object>, string>(_jiaoBanVm, JiaoBanVM_load, "Views/JiaoBanView.xaml"));
                }
                return _DicNavUri;
            }
        }
        string navid = "";
        /// <summary>
        /// 导航到页面
        /// </summary>
        public void NavigateToPager(object data)
        {
            this.Show();
            this.Topmost = true;
            this.Activate();
            Dictionary<string, object> dicResult = data as Dictionary<string, object>;
            // The argument must be a Dictionary<string, object> holding a string under "navid".
            // Otherwise the cast yields null and the indexer throws. navid is saved in a field
            // because frameSecond_Navigated reads it later.
            navid = (string)dicResult["navid"];

            // FrameSecond is static, so only the first call across all SecondWindow instances
            // records the frame and attaches the Navigated handler. Later calls never attach it a
            // second time.
            if (FrameSecond == null)
            {
                FrameSecond = frameSecond;
                this.frameSecond.Navigated += frameSecond_Navigated;
            }

            // For an unknown id, the window is still shown and navid is still updated, but the
            // frame keeps its current page.
            if (!DicNavUri.ContainsKey(navid))
            {
                return;
            }
            // The whole dictionary is passed as extra data, and the Navigated handler hands it to
            // the loader through e.ExtraData.
            this.frameSecond.Navigate(new Uri(DicNavUri[navid].Item3, UriKind.Relative), data);
        }

        private void frameSecond_Navigated(object sender, NavigationEventArgs e)
        {
            Frame navFrame = (Frame)sender;
            Page childPage = navFrame.Content as Page;
            // This uses the id from the most recent NavigateToPager call, not one carried by the
            // navigation event.
            Action<object> loadAction = DicNavUri[navid].Item2;
            // The loader runs on a pool thread while DataContext is set at once. The page
            // therefore binds before its data arrives and relies on property change notifications.
            // A loader's exception is taken with EndInvoke and logged.
            loadAction.BeginInvoke(e.ExtraData, iar =>
            {
                try
                {
                    loadAction.EndInvoke(iar);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog("SecondWindow->frameSecond_Navigated", ex);
                }
            }, null);
            childPage.DataContext = DicNavUri[navid].Item1;
        }

        /// <summary>
        /// 窗口的自定义事件
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, so it is called only in that
            // state.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        public void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The window is hidden rather than closed, because a closed WPF window cannot be shown
            // again by NavigateToPager.
            this.Hide();
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;//设置为true时点击对应按键时才会触发command的execute方法
        }
    }
}
