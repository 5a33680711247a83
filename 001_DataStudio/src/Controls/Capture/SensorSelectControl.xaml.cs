/*
 * Code-behind for a sensor selection control that loads its XAML and clears the list box selection
 * on request.
 */
using System.Windows.Controls;

namespace DataStudio.Controls.Capture
{
    /// <summary>
    /// Interaction logic for SensorSelectControl.xaml
    /// </summary>
    public partial class SensorSelectControl : UserControl
    {
        public SensorSelectControl()
        {
            InitializeComponent();
        }

        private void ClearSensorSelection(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting the index to -1 deselects every item.
            SensorListBox.SelectedIndex = -1;
        }
    }
}
