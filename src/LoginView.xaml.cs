/*
 * Code-behind for a borderless login window whose two faces are swapped by animating the angle of
 * the 3D rotation flipRotation. Turning to 180 degrees reveals the password-recovery side, and
 * turning back to 0 returns to login. The hyperlink handler, the button handler and BackLogin each
 * start a half-second DoubleAnimation on that same angle. A new call therefore replaces any flip
 * still running. A single left press drags the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;
using System.Media;

namespace TelteTix.Billards.PC
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();

        }

        public void CloseWindow()
        {
            this.Close();
        }

        /// <summary>
        /// 返回登陆
        /// </summary>
        public void BackLogin()
        {
            // No From is set, so the flip starts from whatever angle is current, even partway
            // through an earlier flip.
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            doubleAnimation.To = 0;
            flipRotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, doubleAnimation);
        }

        #region 找回密码
        /// <summary>
        /// 找回密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            Hyperlink link = e.OriginalSource as Hyperlink;
            if (link != null)
            {
                // The link's Tag, not its text, selects the action, so a hyperlink without a Tag
                // throws here.
                string linkTag = link.Tag.ToString();
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                if (linkTag == "找回密码")
                {
                    doubleAnimation.To = 180;
                }
                // For any other tag To stays unset, and the animation is still begun with only its
                // duration.
                flipRotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, doubleAnimation);
            }
        }

        #endregion

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single click starts DragMove, which needs the left button held down; double
            // clicks are ignored.
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }

        }

        /// <summary>
        /// 自定义按钮点击事件返回
        /// </summary>
        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is used, so only a click raised by a Button itself is handled here.
            // Its Content text decides the direction.
            System.Windows.Controls.Button btn = e.OriginalSource as System.Windows.Controls.Button;
            if (btn != null)
            {
                string content = btn.Content.ToString();
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                if (content == "返回")
                {
                    doubleAnimation.To = 0;
                }
                flipRotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, doubleAnimation);
            }
        }

    }
}
