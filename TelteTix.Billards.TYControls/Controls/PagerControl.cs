/*
 * Builds its buttons and page text in code. A change of index, size or row count only redraws the
 * text and the button states. The command runs only after a button click (through GoToPage) or on
 * Loaded, so a PageIndex pushed in by a binding does not run it. GoToPage sets the index with
 * SetCurrentValue, so the two-way binding passes it to the view model before the command runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelteTix.Billards.TYControls.Controls
{
    /// <summary>
    /// Page navigation bar (first, previous, next, last) bound to a pager view model.
    /// PageIndex is zero-based and binds two-way; PageDataCount is the total row count.
    /// A page change sets PageIndex and then runs PageIndexChangedCommand with the new index;
    /// the command also runs once each time the control is loaded.
    /// </summary>
    public class PagerControl : UserControl
    {
        /// <summary>
        /// Two-way by default, so a page chosen here flows back to the bound source without
        /// Mode=TwoWay in XAML.
        /// </summary>
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(
            "PageIndex", typeof(int), typeof(PagerControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPagingChanged));

        /// <summary>
        /// A page size of zero or below makes PageCount 0, which disables the next and last
        /// buttons.
        /// </summary>
        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(
            "PageSize", typeof(int), typeof(PagerControl), new PropertyMetadata(10, OnPagingChanged));

        public static readonly DependencyProperty PageDataCountProperty = DependencyProperty.Register(
            "PageDataCount", typeof(int), typeof(PagerControl), new PropertyMetadata(0, OnPagingChanged));

        /// <summary>
        /// Has no change callback: assigning a new command does not run it.
        /// </summary>
        public static readonly DependencyProperty PageIndexChangedCommandProperty = DependencyProperty.Register(
            "PageIndexChangedCommand", typeof(ICommand), typeof(PagerControl), new PropertyMetadata(null));

        private readonly Button _firstButton = new Button { Content = "首页", Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
        private readonly Button _prevButton = new Button { Content = "上一页", Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
        private readonly Button _nextButton = new Button { Content = "下一页", Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
        private readonly Button _lastButton = new Button { Content = "尾页", Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
        private readonly TextBlock _info = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };

        public PagerControl()
        {
            // Every click goes through GoToPage, which ignores an index that is out of range or
            // equal to the current one.
            _firstButton.Click += (s, e) => GoToPage(0);
            _prevButton.Click += (s, e) => GoToPage(PageIndex - 1);
            _nextButton.Click += (s, e) => GoToPage(PageIndex + 1);
            // With 25 rows and PageSize 10, PageCount is 3, so this goes to index 2.
            _lastButton.Click += (s, e) => GoToPage(PageCount - 1);
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(_firstButton);
            panel.Children.Add(_prevButton);
            panel.Children.Add(_info);
            panel.Children.Add(_nextButton);
            panel.Children.Add(_lastButton);
            this.Content = panel;
            this.Loaded += (s, e) => ExecuteCommand();
            // Called once here because property callbacks fire only on changes; while all three
            // keep their defaults, the text would otherwise stay empty.
            UpdateView();
        }

        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public int PageDataCount
        {
            get { return (int)GetValue(PageDataCountProperty); }
            set { SetValue(PageDataCountProperty, value); }
        }

        public ICommand PageIndexChangedCommand
        {
            get { return (ICommand)GetValue(PageIndexChangedCommandProperty); }
            set { SetValue(PageIndexChangedCommandProperty, value); }
        }

        private int PageCount
        {
            // Ceiling division: 25 rows with PageSize 10 gives (25 + 9) / 10 = 3 pages, and 0 rows
            // gives 0 pages. A PageSize of zero or below gives 0 instead of dividing by zero.
            get { return PageSize > 0 ? (PageDataCount + PageSize - 1) / PageSize : 0; }
        }

        /// <summary>
        /// Shared by all three paging properties; it only refreshes the display and never runs the
        /// command.
        /// </summary>
        private static void OnPagingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PagerControl)d).UpdateView();
        }

        private void GoToPage(int index)
        {
            // When PageCount is 0, no index passes this test, so every click is ignored.
            if (index < 0 || index >= PageCount || index == PageIndex)
            {
                return;
            }
            // SetCurrentValue changes the value without replacing any binding on PageIndex. The
            // two-way binding then updates its source.
            SetCurrentValue(PageIndexProperty, index);
            // Runs after the index is set, so the command receives the new index as its parameter.
            ExecuteCommand();
        }

        private void ExecuteCommand()
        {
            ICommand command = PageIndexChangedCommand;
            // CanExecute is asked with the same index; a null command or a false answer skips the
            // call without notice.
            if (command != null && command.CanExecute(PageIndex))
            {
                command.Execute(PageIndex);
            }
        }

        private void UpdateView()
        {
            // Kept at least 1, so an empty list shows page 1/1 rather than 1/0.
            int count = Math.Max(PageCount, 1);
            _info.Text = string.Format("第 {0}/{1} 页  共 {2} 条", PageIndex + 1, count, PageDataCount);
            // At index 0, first and previous are disabled. With 3 pages, next and last are enabled
            // only at indices 0 and 1.
            _firstButton.IsEnabled = _prevButton.IsEnabled = PageIndex > 0;
            _nextButton.IsEnabled = _lastButton.IsEnabled = PageIndex < PageCount - 1;
        }
    }
}
