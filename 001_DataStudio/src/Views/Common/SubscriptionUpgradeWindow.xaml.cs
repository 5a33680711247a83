using System.Windows;
using MahApps.Metro.Controls;
using DataStudio.Models.Common;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for SubscriptionUpgradeWindow.xaml
    /// </summary>
    public partial class SubscriptionUpgradeWindow : MetroWindow
    {
        /// <summary>
        /// Tells the user which subscription limit stopped the action; it only informs and changes
        /// nothing.
        /// </summary>
        public SubscriptionUpgradeWindow(SubscriptionUpgradeModel model)
        {
            this.DataContext = model;
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
