/*
 * Holds the colour picker state for one label value: a fixed palette of seventeen named standard
 * colours, a recent-colours collection, and the selected colour. Assigning LabelValue gives the
 * value an annotation colour when it has none, taken from
 * EditLabelValueColorSupport.FindAnnotationColor. It then copies that colour into SelectedColor.
 * The add-value dialog reads SelectedColor through EditLabelValueColorSupport.Model when it saves
 * a segment label.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using Xceed.Wpf.Toolkit;
using DataStudio.Support;

namespace DataStudio.Models.ProjectProperties
{
    public class EditLabelValueColorModel : ObservableContent
    {
        private LabelValue labelValue;
        private Color? selectedColor;

        /// <summary>
        /// Starts empty, and nothing in this class adds to it.
        /// </summary>
        public ObservableCollection<ColorItem> RecentColors { get; set; } = new ObservableCollection<ColorItem>();
        /// <summary>
        /// Each entry is parsed from its hex string by WPF's ColorConverter when the model is
        /// constructed; the second argument is the name shown for the colour.
        /// </summary>
        public ObservableCollection<ColorItem> StandardColors { get; set; } = new ObservableCollection<ColorItem>
        {
            new ColorItem((Color)ColorConverter.ConvertFromString("#1D7DC4"), "Blue"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#58D963"), "Green"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#F49534"), "Orange"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#7754AB"), "Purple"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#D14D49"), "Red"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#C8CF4E"), "Yellow"),

            new ColorItem((Color)ColorConverter.ConvertFromString("#70A0B5"), "Sky Blue"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#13631a"), "Forest Green"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#319476"), "Teal"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#B570AC"), "Pink"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#707070"), "Gray"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#421609"), "Brown"),

            new ColorItem((Color)ColorConverter.ConvertFromString("#132ad4"), "Dark Blue"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#c7ad1c"), "Dark Yellow"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#d47400"), "Dark Orange"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#330c4a"), "Dark Purple"),
            new ColorItem((Color)ColorConverter.ConvertFromString("#00a2ff"), "Light Blue"),
        };
        /// <summary>
        /// The assigned label value is itself changed when it has no colour, so it keeps the picked
        /// default even if the dialog is later cancelled.
        /// </summary>
        public LabelValue LabelValue
        {
            get => labelValue;
            set
            {
                labelValue = value;
                if (labelValue.AnnotationColor == null)
                    labelValue.AnnotationColor = EditLabelValueColorSupport.FindAnnotationColor();

                // SelectedColor only starts from the value's colour. Later picks are not written
                // back by this class; AddLabelValueModel applies them when it saves.
                SelectedColor = labelValue.AnnotationColor.Color;
                OnPropertyChanged("LabelValue");
            }
        }
        public Color? SelectedColor
        {
            get => selectedColor;
            set
            {
                selectedColor = value;
                OnPropertyChanged("SelectedColor");
            }
        }
    }
}
