/*
 * Applies a preprocess transform to a stream, using the columns the user selected. Done collects
 * the text of every selected entry in the shared ColumnSelectSupport.Model. It refuses an empty
 * selection, then passes the column names and the stream to SessionSupport.AddTransform and
 * closes. Cancel clears the stream's SelectedColumnOfInterest before closing.
 */
using DataStudio.Common.Utilities;
using DataStudio.Models.Session;
using DataStudio.Support;
using System.Linq;
using System.Windows;

namespace DataStudio.Views.Session
{
    /// <summary>
    /// Interaction logic for AddPreprocessTransformWindow.xaml
    /// </summary>
    public partial class AddPreprocessTransformWindow : ChildWindowBase
    {
        StreamModel streamModel;

        public AddPreprocessTransformWindow(StreamModel streamModel)
        {
            InitializeComponent();
            this.streamModel = streamModel;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // SelectedColumnOfInterest is cleared only on cancel; the Done path leaves it as it
            // is.
            streamModel.SelectedColumnOfInterest = null;
            this.Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // Only checked entries are kept, and each is reduced to its Text; two checked columns
            // give a two-item list of names.
            var columns = ColumnSelectSupport.Model.AvailableColumns
                .Where(c => c.IsSelected)
                .Select(s => s.Text)
                .ToList();

            // With nothing selected, an error is shown and the window stays open, so AddTransform
            // is never called with an empty list.
            if (columns.Count() == 0)
            {
                LogManager.ErrorToast("No columns selected");
                return;
            }
            SessionSupport.AddTransform(columns, streamModel);
            this.Close();
        }
    }
}
