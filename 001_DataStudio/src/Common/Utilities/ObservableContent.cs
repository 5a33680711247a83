using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// Base of the view models and business objects that bindings watch for property changes.
    /// </summary>
    public class ObservableContent : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells bindings that a property changed; without a name, the calling property is meant.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
