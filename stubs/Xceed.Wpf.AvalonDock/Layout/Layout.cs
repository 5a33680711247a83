// Stand-in for Xceed AvalonDock, which no registry serves: the layout a DockingManager lays out,
// a panel of panes holding anchorable contents.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// The top of a docking layout.
    /// </summary>
    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot
    {
        public LayoutPanel RootPanel { get; set; }
    }

    /// <summary>
    /// Panes side by side, or one above another.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class LayoutPanel
    {
        public Orientation Orientation { get; set; }

        public Collection<LayoutAnchorablePane> Children { get; } = new Collection<LayoutAnchorablePane>();
    }

    /// <summary>
    /// A pane that shows its anchorables as tabs.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class LayoutAnchorablePane
    {
        public Collection<LayoutAnchorable> Children { get; } = new Collection<LayoutAnchorable>();
    }

    /// <summary>
    /// A titled content, docked in its pane or floating in a window of its own.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class LayoutAnchorable
    {
        private Window floatingWindow;

        public string Title { get; set; }

        public object Content { get; set; }

        /// <summary>
        /// Whether the content is in a window of its own.
        /// </summary>
        public bool IsFloating => floatingWindow != null;

        /// <summary>
        /// The tab that shows the content while it is docked.
        /// </summary>
        internal TabItem Tab { get; set; }

        /// <summary>
        /// Moves the content into a window of its own, over the docking manager's window;
        /// closing that window docks the content again.
        /// </summary>
        public void Float()
        {
            if (IsFloating)
                return;
            Tab.Content = null;
            floatingWindow = new Window
            {
                Title = Title,
                Width = 500,
                Height = 350,
                Owner = Window.GetWindow(Tab),
                DataContext = Tab.DataContext,
                Content = Content
            };
            floatingWindow.Closed += (s, e) =>
            {
                floatingWindow.Content = null;
                floatingWindow = null;
                Tab.Content = Content;
            };
            floatingWindow.Show();
        }

        /// <summary>
        /// Moves a floating content back into its pane, by closing its window.
        /// </summary>
        public void Dock()
        {
            if (IsFloating)
                floatingWindow.Close();
        }
    }
}
