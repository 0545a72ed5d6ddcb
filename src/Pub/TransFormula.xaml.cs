/*
 * The TransFormula user control only loads its XAML. Alongside it, TyComboboxData is a plain
 * record of a title, an image, a page id and a page method name, with no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Threading;

namespace TelteTix.Billards.PC.Pub
{
    /// <summary>
    /// TransFormula.xaml 的交互逻辑
    /// </summary>
    public partial class TransFormula : UserControl
    {
        public TransFormula()
        {
            InitializeComponent();
            
        }

    }
    /// <summary>
    /// Every property is a public auto-property, so each value stays null until a caller assigns
    /// it.
    /// </summary>
    public class TyComboboxData
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// 图片地址
        /// </summary>
        public ImageSource ImagePath
        {
            get;
            set;
        }

        /// <summary>
        /// 页面id
        /// </summary>
        public string NavId
        {
            get;
            set;
        }
        /// <summary>
        /// 页面方法id
        /// </summary>
        public string NavMethodName
        {
            get;
            set;
        }
    }
 

}
