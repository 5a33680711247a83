/*
 * Adds a selection flag to a SensorColumn that keeps EditParametersSupport.Model's input streams
 * in step with it. Selecting the column adds its Text to that model, and clearing it removes the
 * Text.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer
{
    public class InputStream : SensorColumn
    {
        #region Fields

        private bool isSelected;

        #endregion Fields

        #region Properties

        public bool IsSelected

        {
            get => isSelected;
            // The model is updated on every assignment, including one that repeats the current
            // value, and before the change notification is raised.
            set
            {
                isSelected = value;
                if (isSelected)
                {
                    EditParametersSupport.Model.AddInputStream(Text);
                }
                else
                {
                    EditParametersSupport.Model.RemoveInputStream(Text);
                }
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        #endregion Properties
    }
}
