// Stands in for Syncfusion's SfDataPager (Syncfusion.UI.Xaml.Controls.DataPager, assembly Syncfusion.SfGrid.WPF), which
// no registry serves. A plain WPF control with the members the approvals overview uses: it cuts its Source into pages
// of PageSize items, hands the current page out as PagedSource and moves between the pages with its buttons.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Controls.DataPager")]

namespace Syncfusion.UI.Xaml.Controls.DataPager
{
    public class PageIndexChangedEventArgs : EventArgs
    {
        public PageIndexChangedEventArgs(int oldPageIndex, int newPageIndex)
        {
            OldPageIndex = oldPageIndex;
            NewPageIndex = newPageIndex;
        }

        public int OldPageIndex { get; }

        public int NewPageIndex { get; }
    }

    public class SfDataPager : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(IEnumerable), typeof(SfDataPager),
            new PropertyMetadata(null, (d, e) => ((SfDataPager)d).MoveToPage(((SfDataPager)d).PageIndex)));

        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(nameof(PageSize), typeof(int), typeof(SfDataPager),
            new PropertyMetadata(10, (d, e) => ((SfDataPager)d).MoveToPage(((SfDataPager)d).PageIndex), (d, value) => Math.Max(1, (int)value)));

        private static readonly DependencyPropertyKey PagedSourcePropertyKey = DependencyProperty.RegisterReadOnly(nameof(PagedSource), typeof(IEnumerable), typeof(SfDataPager),
            new PropertyMetadata(null));

        public static readonly DependencyProperty PagedSourceProperty = PagedSourcePropertyKey.DependencyProperty;

        private readonly TextBlock _pageText = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };

        public SfDataPager()
        {
            // Four arrow buttons and an "n / m" text stand in for the numbered page buttons that
            // Syncfusion's pager shows.
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(NewButton("«", () => MoveToFirstPage()));
            panel.Children.Add(NewButton("‹", () => MoveToPage(PageIndex - 1)));
            panel.Children.Add(_pageText);
            panel.Children.Add(NewButton("›", () => MoveToPage(PageIndex + 1)));
            panel.Children.Add(NewButton("»", () => MoveToPage(PageCount - 1)));
            Content = panel;
            MoveToPage(0);
        }

        public event EventHandler<PageIndexChangedEventArgs> PageIndexChanged;

        public IEnumerable Source
        {
            get => (IEnumerable)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public int PageSize
        {
            get => (int)GetValue(PageSizeProperty);
            set => SetValue(PageSizeProperty, value);
        }

        /// <summary>The items of the current page.</summary>
        public IEnumerable PagedSource => (IEnumerable)GetValue(PagedSourceProperty);

        public int PageIndex { get; private set; }

        /// <summary>At least one page, also for an empty source.</summary>
        public int PageCount => Math.Max(1, ((Source?.Cast<object>().Count() ?? 0) + PageSize - 1) / PageSize);

        public void MoveToFirstPage() => MoveToPage(0);

        /// <summary>Shows the page (kept within the pages there are) and tells PageIndexChanged when the index moved.</summary>
        public void MoveToPage(int pageIndex)
        {
            int oldPageIndex = PageIndex;
            PageIndex = Math.Max(0, Math.Min(pageIndex, PageCount - 1));
            SetValue(PagedSourcePropertyKey, Source?.Cast<object>().Skip(PageIndex * PageSize).Take(PageSize).ToList());
            _pageText.Text = (PageIndex + 1) + " / " + PageCount;

            if (oldPageIndex != PageIndex)
                PageIndexChanged?.Invoke(this, new PageIndexChangedEventArgs(oldPageIndex, PageIndex));
        }

        private static Button NewButton(string text, Action click)
        {
            var button = new Button { Content = text, MinWidth = 28, Margin = new Thickness(2, 0, 2, 0) };
            button.Click += (s, e) => click();
            return button;
        }
    }
}
