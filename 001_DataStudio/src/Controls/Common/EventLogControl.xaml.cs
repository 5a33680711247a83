/*
 * Code-behind for a user control whose bindings all resolve against the shared LogManager.Model,
 * with three click handlers that pass straight through to that model's save, clear and close
 * methods.
 */
using DataStudio.Support;
using System.Windows.Controls;

namespace DataStudio.Controls.Common
{
    /// <summary>
    /// Interaction logic for EventLogControl.xaml
    /// </summary>
    public partial class EventLogControl : UserControl
    {
        public EventLogControl()
        {
            InitializeComponent();

            // Setup binding for the log control
            DataContext = LogManager.Model;
        }

        /// <summary>
        /// Despite its generic name, this handler saves the log through the shared model.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LogManager.Model.SaveLog();
        }

        private void ClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LogManager.Model.Clear();
        }

        private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LogManager.Model.CloseEventLogWindow();
        }
    }
}
