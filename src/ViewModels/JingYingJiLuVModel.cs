/*
 * Hosts eight record sub-pages inside a Frame supplied by the caller. The constructor registers
 * each sub view model with its loader and XAML path in dicNav under a SUB000x key, creating all
 * eight view models at once. NavAll closes the secondary window and the SanDan dialog, stores
 * navid and navigates the frame; frame_Navigated then runs the loader for that navid and sets the
 * page's DataContext. InitialWin must run first, because NavBackCmd is used by the home command
 * and the WaiMai loader.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Model;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Bll;

namespace TelteTix.Billards.PC.ViewModels
{
    public class JingYingJiLuVModel : BaseVModel
    {
        #region 以前的
        #region 结算记录
        private JieSuanJiLuVModel _jieSuanJiLuVM;
        public JieSuanJiLuVModel JieSuanJiLuVM
        {
            get { return _jieSuanJiLuVM ?? (_jieSuanJiLuVM = new JieSuanJiLuVModel()); }
        }
        private void JieSuanJiLuVM_load()
        {
            JieSuanJiLuVM.LoadData();
        }
        #endregion

        #region 散单记录
        SanDanJiLuVModel _sanDanJiLuVM;

        public SanDanJiLuVModel SanDanJiLuVM
        {
            get { return _sanDanJiLuVM ?? (_sanDanJiLuVM = new SanDanJiLuVModel()); }
        }

        private void SanDanJiLuVM_load()
        {
            SanDanJiLuVM.LoadData();
        }
        #endregion

        #region 充值记录
        private ChongZhiJiLuVModel _chongZhiJiLuVM;

        public ChongZhiJiLuVModel ChongZhiJiLuVM
        {
            get { return _chongZhiJiLuVM ?? (_chongZhiJiLuVM = new ChongZhiJiLuVModel()); }
        }

        private void ChongZhiJiLuVM_load()
        {
            ChongZhiJiLuVM.LoadData();
        }
        #endregion

        #region 交班记录
        private JiaoBanJiLuVModel _jiaoBanJiLuVM;
        public JiaoBanJiLuVModel JiaoBanJiLuVM
        {
            get { return _jiaoBanJiLuVM ?? (_jiaoBanJiLuVM = new JiaoBanJiLuVModel()); }
        }
        private void JiaoBanJiLuVM_load()
        {
            JiaoBanJiLuVM.LoadData();
        }
        #endregion

        #region 记账记录
        private JiZhangJiLuVModel _jiZhangJiLuVM;
        public JiZhangJiLuVModel JiZhangJiLuVM
        {
            get { return _jiZhangJiLuVM ?? (_jiZhangJiLuVM = new JiZhangJiLuVModel()); }
        }
        private void JiZhangJiLuVM_load()
        {
            JiZhangJiLuVM.LoadData();
        }
        #endregion

        #region 外卖
        private WaiMaiJiLuVModel _waiMaiJiLuVM;
        public WaiMaiJiLuVModel WaiMaiJiLuVM
        {
            get { return _waiMaiJiLuVM ?? (_waiMaiJiLuVM = new WaiMaiJiLuVModel()); }
        }
        private void WaiMaiJiLuVM_load()
        {
            // Only the back command is passed on; the other four arguments are null.
            WaiMaiJiLuVM.InitializeData(null, null, NavBackCmd, null, null);
        }
        #endregion

        #region 进销存记录
        private ChuRuKuJiLuVModel _chuRuKuJiLuVM;
        public ChuRuKuJiLuVModel ChuRuKuJiLuVM
        {
            get { return _chuRuKuJiLuVM ?? (_chuRuKuJiLuVM = new ChuRuKuJiLuVModel()); }
        }
        private void ChuRuKuJiLuVM_load()
        {
            ChuRuKuJiLuVM.LoadData();
        }
        #endregion

        #region 退货记录
        private TuiHuoJiLuVModel _tuiHuoJiLuVM;
        public TuiHuoJiLuVModel TuiHuoJiLuVM
        {
            get { return _tuiHuoJiLuVM ?? (_tuiHuoJiLuVM = new TuiHuoJiLuVModel()); }
        }
        private void TuiHuoJiLuVM_load()
        {
            TuiHuoJiLuVM.LoadData();
        }
        #endregion
        #endregion
        #region 共用内容
        /// <summary>
        /// Maps a navid to the view model used as DataContext, the action that loads its data, and
        /// the relative XAML page URI.
        /// </summary>
        Dictionary<string, Tuple<BaseVModel, Action, string>> dicNav = new Dictionary<string, Tuple<BaseVModel, Action, string>>();
        /// <summary>
        /// Set by NavAll before navigating and read by frame_Navigated when the navigation
        /// completes, which tells the handler which entry the new page belongs to.
        /// </summary>
        string navid = string.Empty;

        public RelayCommand NavhomeCommand
        {
            get { return _NavhomeCommand ?? (_NavhomeCommand = new RelayCommand(new Action<object>(OnNavhomeCommand))); }
        }
        private RelayCommand _NavhomeCommand;

        private void OnNavhomeCommand(object parameter)
        {
            // Uses NavBackCmd from InitialWin; this class's NavAll would ignore H001001, since
            // dicNav holds only SUB keys.
            NavBackCmd.Execute(new Dictionary<string, object>() { { "navid", "H001001" } });
          
        }
        public JingYingJiLuVModel()
        {
            #region 以前的
            // Reading each property here creates its view model, so the same instance is the
            // DataContext every time its page is shown.
            dicNav.Add("SUB0001", new Tuple<BaseVModel, Action, string>(JieSuanJiLuVM, JieSuanJiLuVM_load, "Views/SubViews/JieSuanJiLuView.xaml"));
            dicNav.Add("SUB0002", new Tuple<BaseVModel, Action, string>(SanDanJiLuVM, SanDanJiLuVM_load, "Views/SubViews/SanDanJiLuView.xaml"));
            dicNav.Add("SUB0003", new Tuple<BaseVModel, Action, string>(ChongZhiJiLuVM, ChongZhiJiLuVM_load, "Views/SubViews/ChongZhiJiLuView.xaml"));
            dicNav.Add("SUB0004", new Tuple<BaseVModel, Action, string>(JiaoBanJiLuVM, JiaoBanJiLuVM_load, "Views/SubViews/JiaoBanJiLuView.xaml"));
            dicNav.Add("SUB0005", new Tuple<BaseVModel, Action, string>(JiZhangJiLuVM, JiZhangJiLuVM_load, "Views/SubViews/JiZhangJiLuView.xaml"));
            dicNav.Add("SUB0006", new Tuple<BaseVModel, Action, string>(WaiMaiJiLuVM, WaiMaiJiLuVM_load, "Views/SubViews/WaiMaiJiLuView.xaml"));
            dicNav.Add("SUB0007", new Tuple<BaseVModel, Action, string>(ChuRuKuJiLuVM, ChuRuKuJiLuVM_load, "Views/SubViews/ChuRuKuJiLuView.xaml"));
            dicNav.Add("SUB0008", new Tuple<BaseVModel, Action, string>(TuiHuoJiLuVM, TuiHuoJiLuVM_load, "Views/SubViews/TuiHuoJiLuView.xaml")); 
            #endregion
        }

        public void InitialWin(RelayCommand NavBackCmd)
        {
            this.NavBackCmd = NavBackCmd;

            // Clearing the static frame makes the next NavAll treat any frame as new and attach
            // the Navigated handler to it.
            frame = null;
        }
        /// <summary>
        /// Static, so it is shared by every instance of this class.
        /// </summary>
        static Frame frame;
        public RelayCommand NavAllCmd
        {
            get { return _NavAllCmd ?? (_NavAllCmd = new RelayCommand(new Action<object>(NavAll))); }
        }
        private RelayCommand _NavAllCmd;

        private void NavAll(object para)
        {
            #region 关闭界面组件
            // Runs on every call, even when the parameter is then rejected for not being a
            // dictionary.
            if (MainWindowVModel.SecWind.IsVisible)//如果副屏已经打开，关闭副屏窗口
            {
                MainWindowVModel.SecWind.CommandBinding_Executed(null, null);
            }

            if (SanDanJiLuVModel.IsShow)//如果散单组件已经打开，关闭散单组件
            {
                SanDanJiLuVModel.CloseDialogWinAction();
            }
            #endregion

            Dictionary<string, object> dic = para as Dictionary<string, object>;
            if (dic == null) return;

            try
            {
                // The Navigated handler is attached only when the frame changes, and taken off
                // first, so the same frame never gets it twice; a missing "frame" key throws
                // KeyNotFoundException.
                if (frame != dic["frame"])
                {
                    frame = dic["frame"] as Frame;

                    frame.Navigated -= frame_Navigated;
                    frame.Navigated += frame_Navigated;
                }
                frame.Visibility = Visibility.Visible;
                navid = dic["navid"].ToString();
                // An unknown navid still leaves the frame visible and navid updated, but starts no
                // navigation.
                if (!dicNav.ContainsKey(navid)) return;
                // Navigated is raised after the page loads, and frame_Navigated then reads the
                // navid stored above.
                frame.NavigationService.Navigate(new Uri(dicNav[navid].Item3, UriKind.Relative));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        void frame_Navigated(object sender, NavigationEventArgs e)
        {
            Frame navFrame = sender as Frame;

            Page page = navFrame.Content as Page;
            // The loader is called before the page gets its DataContext; if the frame's Content is
            // not a Page, page is null and the assignment throws.
            dicNav[navid].Item2();
            page.DataContext = dicNav[navid].Item1;
        }
        public override void LoadData()
        {
        }

        #endregion
    }
}
