/*
 * Builds the invite-code dialog in code, with no XAML. OK is the default button and Cancel the
 * cancel button, so Enter and Escape trigger them. Cancel closes the dialog and stores nothing; OK
 * trims the text, keeps the dialog open on an empty code, and otherwise stores the code in the
 * cache and through ConfigHelper before closing.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.Register
{
    /// <summary>
    /// Modal window in which the user types the merchant's invite code; OK stores it in CacheData.InvitedCode.
    /// </summary>
    public class InvitedCodeView : Window
    {
        private readonly TextBox _codeBox = new TextBox { Margin = new Thickness(0, 8, 0, 12) };

        public InvitedCodeView()
        {
            this.Title = "邀请码";
            this.Width = 320;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Button okButton = new Button { Content = "确定", Width = 80, IsDefault = true, Margin = new Thickness(0, 0, 8, 0) };
            okButton.Click += OkButton_Click;
            Button cancelButton = new Button { Content = "取消", Width = 80, IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = "请输入邀请码：" });
            panel.Children.Add(_codeBox);
            panel.Children.Add(buttons);
            this.Content = panel;
            // Focus is set on Loaded because an element cannot take keyboard focus before its
            // window is shown.
            this.Loaded += (s, e) => _codeBox.Focus();
        }

        public bool IsInvitedCode { get; set; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Trimming makes a code of spaces only count as empty.
            string code = _codeBox.Text.Trim();
            if (code.Length == 0)
            {
                _codeBox.Focus();
                return;
            }
            // The cache is written before the config call, so if SetCongfig throws, the cached
            // code has already changed while DialogResult stays unset and the dialog stays open.
            CacheData.InvitedCode = code;
            ConfigHelper.SetCongfig("InvitedCode", code);
            // On a window shown with ShowDialog, this closes it and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
