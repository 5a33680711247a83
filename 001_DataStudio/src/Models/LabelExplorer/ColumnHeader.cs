using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// One column a list can show: its header text, the bound property and how the cell is drawn.
    /// Metadata columns carry their label, session columns their session.
    /// </summary>
    public class ColumnHeader : ObservableContent
    {
        private string header;
        private bool isHeaderVisible;

        public string Header
        {
            get => header;
            set
            {
                header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string PropertyName { get; set; }

        public ColumnType ColumnType { get; set; }

        /// <summary>
        /// Width in pixels; 0 leaves the column at its automatic width.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Key of the application resource DataTemplate that draws the cells, if any.
        /// </summary>
        public string CellTemplate { get; set; }

        public string CustomHeaderToolTip { get; set; }

        public bool IsHeaderVisible
        {
            get => isHeaderVisible;
            set
            {
                isHeaderVisible = value;
                OnPropertyChanged(nameof(IsHeaderVisible));
            }
        }

        /// <summary>
        /// False for the columns that are always shown and cannot be switched off.
        /// </summary>
        public bool IsHeaderEnabled { get; set; }

        public Label MetadataLabel { get; set; }

        public BusinessAccess.Session Session { get; set; }
    }
}
