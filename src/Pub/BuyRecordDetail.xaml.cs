/*
 * Code-behind for the buy-record detail page; it only builds its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Pub
{
    /// <summary>
    /// BuyRecordDetail.xaml 的交互逻辑
    /// </summary>
    public partial class BuyRecordDetail : Page
    {
        #region 构造函数
        public BuyRecordDetail()
        {
            InitializeComponent();          
        }
        #endregion
    }
}
