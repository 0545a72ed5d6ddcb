/*
 * Code-behind for the home page; its constructor only builds the XAML-defined content and holds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Bll;
using TelteTix.Billards.PC.ViewModels;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC
{
    /// <summary>
    /// 首页
    /// </summary>
    public partial class HomePage : Page
    {
        #region 构造函数
        public HomePage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
