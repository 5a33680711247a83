// Stand-in for Xceed AvalonDock, which no registry serves: lays out its layout's panes side by side
// (or one above another) with splitters between them, each pane's contents as tabs.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Shows a <see cref="LayoutRoot"/>.
    /// </summary>
    [ContentProperty(nameof(Layout))]
    public class DockingManager : Control
    {
        private readonly Grid root = new Grid();
        private LayoutRoot layout;

        public DockingManager()
        {
            AddVisualChild(root);
        }

        /// <summary>
        /// The layout shown; setting it lays out its panes.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                // In this stub only setting Layout builds the grid, so panes or anchorables added
                // to the layout afterwards are not shown; AvalonDock follows changes to its layout
                // model.
                Build();
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => root;

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void Build()
        {
            root.Children.Clear();
            root.RowDefinitions.Clear();
            root.ColumnDefinitions.Clear();
            var panel = layout?.RootPanel;
            if (panel == null)
                return;

            var horizontal = panel.Orientation == Orientation.Horizontal;
            foreach (var pane in panel.Children)
            {
                if (root.Children.Count > 0)
                {
                    var splitter = new GridSplitter { ResizeBehavior = GridResizeBehavior.PreviousAndNext, Width = horizontal ? 5 : double.NaN, Height = horizontal ? double.NaN : 5, HorizontalAlignment = HorizontalAlignment.Stretch };
                    Add(splitter, horizontal, GridLength.Auto);
                }
                var tabs = new TabControl();
                foreach (var anchorable in pane.Children)
                {
                    anchorable.Tab = new TabItem { Header = anchorable.Title, Content = anchorable.Content };
                    tabs.Items.Add(anchorable.Tab);
                }
                Add(tabs, horizontal, new GridLength(1, GridUnitType.Star));
            }
        }

        private void Add(UIElement element, bool horizontal, GridLength size)
        {
            if (horizontal)
            {
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(element, root.ColumnDefinitions.Count - 1);
            }
            else
            {
                root.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(element, root.RowDefinitions.Count - 1);
            }
            root.Children.Add(element);
        }
    }
}
