/*
 * Holds the state of one billiard table tile and keeps a single tile selected across all tiles.
 * Each of the four commands calls SetSelected, which records this item in the static
 * BallTablesManager.CurTable and clears IsSelected on the item stored there before. Open and close
 * also swap the two visibility strings and the background colour string. The style properties and
 * IsSelected pass their own name to OnPropertyChanged when set; StateContent and BallTableModel do
 * not.
 */
using System.Windows;
using TelteTix.Billards.Common;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels;
namespace TelteTix.Billards.PC.ViewModels
{
    public class BallTableItemVModel : BaseVModel
    {
        private RelayCommand _openCommand;
        private string _StateContent;
        private BallTablesModel _BallTableModel;
        private RelayCommand _buyCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _MouseDownCommand;
        private string _BallTableBk;
        private string _OpenBtnPressed;
        private string _OpenBtnBk;
        private string _BtnContent;
        private string _OpenVisibility;
        private string _CloseVisibility;
        /// <summary>
        /// Backing field for IsSelected; another item's SetSelected can set it to false through the
        /// property.
        /// </summary>
        private bool isSelected;

        public BallTableItemVModel()
        {
        }

        public RelayCommand OpenCommand
        {
            set { _openCommand = value; }
            // The first read builds a command bound to OnOpenCommand and caches it. If the setter
            // stores null, the next read builds a new one, and the other command getters behave
            // the same way.
            get
            {
                return _openCommand ??
                       (_openCommand = new RelayCommand(() => this.OnOpenCommand()));
            }
        }
        public string StateContent
        {
            // Unlike the style properties, this setter stores the value without calling
            // OnPropertyChanged.
            set 
            {
                _StateContent = value;
            }
            get
            {
                return _StateContent;
            }
        }
        
        public BallTablesModel  BallTableModel
        {
            set
            {
                _BallTableModel = value;
            }
            get
            {
                return _BallTableModel;
            }

               
        }
        
        public RelayCommand BuyCommand
        {

            set { _buyCommand = value; }
            get
            {
                return _buyCommand ??
                       (_buyCommand = new RelayCommand(() => this.OnBuyCommand()));
            }
        }
        
        public RelayCommand CloseComand
        {
            set { _closeCommand = value; }
            get
            {
                return _closeCommand ??
                       (_closeCommand = new RelayCommand(() => this.OnCloseComand()));
            }


        }
        public RelayCommand MouseDownCommand
        {
            set { _MouseDownCommand = value; }
            get
            {
                // This is the only command built with the parameter overload; OnMouseDownCommand
                // receives the parameter but does not use it.
                return _MouseDownCommand ??
                       (_MouseDownCommand = new RelayCommand((parameter) => this.OnMouseDownCommand(parameter)));
            }
        }


        


        private void OnOpenCommand()
        {
            // Selection is updated before the visual change, so the previously selected tile is
            // cleared as this one opens.
            SetSelected();
            OpenVisibility = "Hidden";
            CloseVisibility = "Visible";
            BallTableBk = "#D5EAFF";

        }

        /// <summary>
        /// Buy changes only the selection; no visibility or colour string is touched.
        /// </summary>
        private void OnBuyCommand()
        {
            SetSelected();
        }

        private void OnCloseComand()
        {
            // Reverses OnOpenCommand: the open frame is shown, the close frame hidden, and the
            // background is set to "White".
            SetSelected();
            OpenVisibility = "Visible";
            CloseVisibility = "Hidden";
            BallTableBk = "White";
        }

        private void OnMouseDownCommand(object parameter)
        {
            SetSelected();
        }
        

        #region Style定义

        /// <summary>
        /// 球台背景颜色
        /// </summary>
        public string BallTableBk
        {
            set
            {
                _BallTableBk = value;
                OnPropertyChanged("BallTableBk");

            }
            get
            {
                return _BallTableBk;
            }
        }
        /// <summary>
        /// 开台（按下）背景颜色
        /// </summary>
        public string OpenBtnPressed
        {
            set
            {
                _OpenBtnPressed = value;
                OnPropertyChanged("OpenBtnPressed");
            }
            get
            {
                return _OpenBtnPressed;
            }
        }
        /// <summary>
        /// 开台（抬起）背景颜色
        /// </summary>
        public string OpenBtnBk
        {
            set
            {
                _OpenBtnBk = value;
                OnPropertyChanged("OpenBtnBk");
            }
            get
            {
                return _OpenBtnBk;
            }
        }
        /// <summary>
        /// 开台/关闭按钮文字
        /// </summary>
        public string BtnContent
        {
            set
            {
                _BtnContent = value;
                OnPropertyChanged("BtnContent");
            }
            get
            {
                return _BtnContent;
            }
        }
        /// <summary>
        /// 显示打开框
        /// </summary>
        public string OpenVisibility
        {
            set
            {
                _OpenVisibility = value;
                OnPropertyChanged("OpenVisibility");
            }
            get
            {
                return _OpenVisibility;
            }
        }
        /// <summary>
        /// 显示关闭框
        /// </summary>
        public string CloseVisibility
        {
            set
            {
                _CloseVisibility = value;
                OnPropertyChanged("CloseVisibility");
            }
            get
            {
                return _CloseVisibility;
            }
        }
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
            get
            {
                return isSelected;
            }
        }
        /// <summary>
        /// Example: with CurTable null, tile A becomes CurTable, the second check is skipped, and
        /// A.IsSelected is true. If tile B is then clicked, A.IsSelected becomes false,
        /// B.IsSelected true, and CurTable is B. If B is clicked again, no tile is cleared and B
        /// stays selected.
        /// </summary>
        private void SetSelected()
        {
            if (BallTablesManager.CurTable==null)
            {
                BallTablesManager.CurTable = this;
            }
            // At this point CurTable is never null, because the first branch filled it, so reading
            // IsSelected through it is guarded.
            if (BallTablesManager.CurTable!=this)
            {
                BallTablesManager.CurTable.IsSelected = false;
            }
            IsSelected = true;
            // Needed because the first branch assigns this only when CurTable was null. Without
            // this line, a newly clicked tile would never replace the previous one.
            BallTablesManager.CurTable = this;
        }

        #endregion

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadData()
        {
        }
    }
    /// <summary>
    /// CurTable is static, so every BallTableItemVModel in the process shares one current table and
    /// at most one is left selected by SetSelected.
    /// </summary>
    public class BallTablesManager
    {
        /// <summary>
        /// 当前选择的台子（目前在窗口视图中仅仅通过最后一次的点击来确定的）
        /// </summary>
        public static BallTableItemVModel CurTable { set; get; }
    }  
}
