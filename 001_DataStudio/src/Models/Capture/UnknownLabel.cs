/*
 * Pairs a classification name that has no known label with an annotation color chosen at creation,
 * from the colors EditLabelValueColorSupport reports as available for unknown labels.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Windows.Media;

namespace DataStudio.Models.Capture
{
    public class UnknownLabel : ObservableContent
    {
        public UnknownLabel(string classificationName)
        {
            ClassificationName = classificationName;
            var availableColors = EditLabelValueColorSupport.GetAvailableUnknownColors();
            AnnotationColor = EditLabelValueColorSupport.FindAnnotationColor(availableColors);
        }

        public string ClassificationName { get; set; }

        public SolidColorBrush AnnotationColor { get; set; }
       
    }
}
