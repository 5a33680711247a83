using System.Collections.ObjectModel;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.Transform
{
    /// <summary>
    /// The transforms of the open project, as listed in the Project Explorer and run on every
    /// capture load.
    /// </summary>
    public class TransformModel : ObservableContent
    {
        public ObservableCollection<BusinessAccess.Transform> TransformList { get; } = new ObservableCollection<BusinessAccess.Transform>();

        public void AddTransform(BusinessAccess.Transform transform)
        {
            TransformList.Add(transform);
        }

        public void RemoveTransform(BusinessAccess.Transform transform)
        {
            TransformList.Remove(transform);
        }
    }
}
