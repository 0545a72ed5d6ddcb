/*
 * Holds the paging state that a pager control binds to and passes page changes to a callback given
 * at construction or set later. PageSize and PageDataCount only store their value and raise
 * PropertyChanged. The callback receives the PageSize current when PageIndex is set, so a new size
 * is used only from the next index set.
 */
using System;
using System.Collections.Generic;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 分页控件的视图模型
    /// Every set of PageIndex, even to the same value, calls AcPageIndex with a dictionary holding
    /// "PageSize" and "PageIndex"; a set made while that call runs only stores the value.
    /// </summary>
    public class BaseMultiPagerVModel : BaseVModel
    {
        private int _pageIndex;
        private int _pageSize = 10;
        private int _pageDataCount;
        /// <summary>
        /// Cleared in a finally block, so an exception from the callback does not block the
        /// callback on later sets.
        /// </summary>
        private bool _isPaging;

        public BaseMultiPagerVModel()
        {
        }

        public BaseMultiPagerVModel(Action<object> acPageIndex)
        {
            this.AcPageIndex = acPageIndex;
        }

        public Action<object> AcPageIndex { get; set; }

        /// <summary>
        /// Not created here: it stays null unless assigned, and a PagerControl bound to it then
        /// runs no command.
        /// </summary>
        public RelayCommand PageIndexChangedCommand { get; set; }

        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                // The value is stored and announced before the callback runs, so a callback that
                // reads PageIndex already sees the new value.
                _pageIndex = value;
                OnPropertyChanged("PageIndex");
                if (AcPageIndex == null || _isPaging)
                {
                    return;
                }
                _isPaging = true;
                try
                {
                    // The dictionary arrives typed as object, and the callback must cast it back;
                    // index 2 with size 10 gives PageSize 10 and PageIndex 2.
                    AcPageIndex(new Dictionary<string, int>() { { "PageSize", PageSize }, { "PageIndex", value } });
                }
                finally
                {
                    _isPaging = false;
                }
            }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                _pageSize = value;
                OnPropertyChanged("PageSize");
            }
        }

        public int PageDataCount
        {
            get { return _pageDataCount; }
            set
            {
                _pageDataCount = value;
                OnPropertyChanged("PageDataCount");
            }
        }

        /// <summary>
        /// Does nothing, so calling LoadData on this model loads no rows.
        /// </summary>
        public override void LoadData()
        {
        }
    }
}
