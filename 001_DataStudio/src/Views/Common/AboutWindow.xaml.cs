/*
 * Shows an about dialog bound to a new AboutModel, which is set as DataContext before the XAML
 * loads; the close button dismisses it.
 */
using System.Windows.Controls;
using DataStudio.Common.Utilities;
using DataStudio.Models.Common;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : ChildWindowBase
    {
        public AboutWindow()
        {
            this.DataContext = new AboutModel();
            InitializeComponent();
        }

        private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
