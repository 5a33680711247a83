using System.Windows;
using MahApps.Metro.Controls;
using DataStudio.Models.Common;
using DataStudio.Support;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : MetroWindow
    {
        /// <summary>
        /// Shown modally; OK and Yes give a dialog result of true, No gives false.
        /// </summary>
        public DialogWindow(DialogModel dialogModel)
        {
            this.DataContext = dialogModel;
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void HyperlinkViewEventLog_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Model.OpenEventLogWindow();
        }
    }
}
