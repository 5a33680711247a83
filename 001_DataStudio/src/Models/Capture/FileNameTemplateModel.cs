/*
 * Holds the state of a file-name template editor: an ordered list of FileTemplateItemDto entries
 * (custom text, date, segment labels, metadata), the chosen date format and the separator, and
 * renders them as a bracketed Template string and a sample Example name. LoadFileTemplateItems or
 * LoadDefaultFileTemplateOptions fill the model from stored items, setting the UseDate and
 * UseCustomText backing fields directly so no items are added or removed while loading. After
 * that, the Use toggles, SelectedDateFormat and the separator properties edit the list through
 * AddFileTemplateItem and RemoveFileTemplateItem. Each of these paths ends in
 * TemplateItemsChanged, which raises Template and Example so bound previews recompute.
 */
using System.Collections.Generic;
using System.Linq;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System;
using System.Text.RegularExpressions;
using System.Windows.Documents;

namespace DataStudio.Models.Capture
{
    public class FileNameTemplateModel : ObservableContent
    {
        /// <summary>
        /// Choices offered for the date item. Example turns the selected one into a sample date by
        /// passing its position in this list to FileNameTemplateSupport.GetDate, so the order of
        /// entries matters.
        /// </summary>
        public List<string> DateFormats { get; set; } = new List<string> { "(YYYY)", "(YYYYMMDD)", "(YYYYMMDDhhmmss)", "(YYYY-MM-DD)", "(YYYY-MM-DD hh_mm_ss)", "(YYYY_MM_DD_hh_mm_ss)" };

        /// <summary>
        /// Names of each FileTemplateSeparator value, in the form SelectedSeparatorName accepts.
        /// </summary>
        public List<string> SeparatorList => Enum.GetNames(typeof(Enumerations.FileTemplateSeparator)).ToList();

        /// <summary>
        /// This is also an entry of DateFormats, so Example can find it by index.
        /// </summary>
        const string DEFAULT_DATE_FORMAT = "(YYYY-MM-DD)";

        /// <summary>
        /// Parses the name with Enum.Parse, which is case-sensitive here and throws on a null or
        /// unknown name. It then forwards to SelectedSeparator, which rewrites the stored name from
        /// the enum value and raises the notifications.
        /// </summary>
        public string SelectedSeparatorName
        {
            get => selectedSeparatorName;
            set
            {
                selectedSeparatorName = value;
                var separator = (Enumerations.FileTemplateSeparator)Enum.Parse(typeof(Enumerations.FileTemplateSeparator), selectedSeparatorName);
                SelectedSeparator = separator;
            }
        }
        private string selectedSeparatorName;
        /// <summary>
        /// Single point where the separator changes. It stores the enum and resolves its text into
        /// Separator. It notifies the name and the three IsSeparator flags so the exclusive toggles
        /// stay in step, and then refreshes the previews.
        /// </summary>
        public Enumerations.FileTemplateSeparator SelectedSeparator
        {
            get => selectedSeparator;
            set
            {
                selectedSeparator = value;
                selectedSeparatorName = selectedSeparator.ToString();
                Separator = FileNameTemplateSupport.GetSeparator(selectedSeparator);
                OnPropertyChanged(nameof(SelectedSeparator));
                OnPropertyChanged(nameof(SelectedSeparatorName));
                OnPropertyChanged(nameof(IsSeparatorDash));
                OnPropertyChanged(nameof(IsSeparatorSpace));
                OnPropertyChanged(nameof(IsSeparatorUnderscore));
                TemplateItemsChanged();
            }
        }

        private Enumerations.FileTemplateSeparator selectedSeparator;

        /// <summary>
        /// Per-label choices built by LoadLabelSettings from the project's segment labels against
        /// the current template items. Replacing the list raises a change; editing it in place does
        /// not.
        /// </summary>
        public List<FileTemplateLabelSetting> LabelSettings
        {
            get => labelSettings;
            set
            {
                labelSettings = value;
                OnPropertyChanged(nameof(LabelSettings));
            }
        }
        List<FileTemplateLabelSetting> labelSettings = new List<FileTemplateLabelSetting>();


        /// <summary>
        /// Same as LabelSettings, but built from the project's metadata labels.
        /// </summary>
        public List<FileTemplateLabelSetting> MetadataSettings
        {
            get => metadataSettings;
            set
            {
                metadataSettings = value;
                OnPropertyChanged(nameof(MetadataSettings));
            }
        }

        List<FileTemplateLabelSetting> metadataSettings = new List<FileTemplateLabelSetting>();

        /// <summary>
        /// Loads FileNameTemplateSupport's default items, then forces the default date format and
        /// the underscore separator. The separator assignment runs TemplateItemsChanged in any
        /// case, so the previews end up current.
        /// </summary>
        public void LoadDefaultFileTemplateOptions()
        {
            var defaultTemplateItems = FileNameTemplateSupport.GetDefaultTemplateItems();
            LoadFileTemplateItems(defaultTemplateItems);
            SelectedDateFormat = DEFAULT_DATE_FORMAT;
            SelectedSeparator = Enumerations.FileTemplateSeparator.Underscore; 
        }

        /// <summary>
        /// Replacing the list refreshes the previews. Add and Remove below edit it in place, so
        /// they call TemplateItemsChanged themselves.
        /// </summary>
        public List<FileTemplateItemDto> FileTemplateItems
        {
            get => fileTemplateItems;
            set
            {
                fileTemplateItems = value;
                TemplateItemsChanged();
            }
        }

        List<FileTemplateItemDto> fileTemplateItems = new List<FileTemplateItemDto>();

        /// <summary>
        /// Label and metadata settings are built from SegmentLabels and MetadataLabels on
        /// MainWindowSupport's project properties model. Only the first item of each type decides
        /// the Date and CustomText flags.
        /// </summary>
        public void LoadFileTemplateItems(List<FileTemplateItemDto> fileTemplateItems)
        {
            // Date
            var dateFormatType = fileTemplateItems.FirstOrDefault(f => f.ItemType == Enumerations.FileTemplateItemType.Date);
            // Uses the backing field rather than UseDate, because the property setter would add or
            // remove a Date item.
            useDate = dateFormatType != null;
            OnPropertyChanged(nameof(UseDate));

            // Restores the stored format so the date picker shows it.
            if (useDate)
                SelectedDateFormat = dateFormatType.ItemValue;

            // Custom Text
            var customTextType = fileTemplateItems.FirstOrDefault(f => f.ItemType == Enumerations.FileTemplateItemType.CustomText);
            // Set without the UseCustomText setter, for the same reason as useDate.
            useCustomText = customTextType != null;
            OnPropertyChanged(nameof(UseCustomText));

            // Labels
            var segmentLabels = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels;
            LabelSettings = FileNameTemplateSupport.LoadLabelSettings(segmentLabels, fileTemplateItems, Enumerations.FileTemplateItemType.Label);

            // Metadata
            var metadataLabels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels;
            MetadataSettings = FileNameTemplateSupport.LoadLabelSettings(metadataLabels, fileTemplateItems, Enumerations.FileTemplateItemType.Metadata);

            // Assigned last, so the previews refresh once the flags and settings are in place.
            FileTemplateItems = fileTemplateItems;
        }

        #region methods

        /// <summary>
        /// The new item's order number is the item count before adding. For example, it is 3 when
        /// three items exist, which places it after items numbered 0 to 2. The value and display
        /// name may be null, as they are for custom text.
        /// </summary>
        public void AddFileTemplateItem(Enumerations.FileTemplateItemType itemType, string itemValue, string displayName)
        {
            FileTemplateItemDto fileTemplateItem = new FileTemplateItemDto(FileTemplateItems.Count, itemType, itemValue, displayName);
            FileTemplateItems.Add(fileTemplateItem);
            TemplateItemsChanged();
        }

        /// <summary>
        /// Removes only the first item of the given type. It then renumbers the rest through
        /// ReorderTemplateItems, which runs even when nothing matched.
        /// </summary>
        public void RemoveFileTemplateItem(Enumerations.FileTemplateItemType nameFormatType)
        {
            var templateItem = FileTemplateItems.FirstOrDefault(n => n.ItemType == nameFormatType);
            if (templateItem != null)
                FileTemplateItems.Remove(templateItem);
            FileNameTemplateSupport.ReorderTemplateItems(FileTemplateItems);
            TemplateItemsChanged();
        }

        /// <summary>
        /// Same as above, but matches on type and value together, so one of several Label or
        /// Metadata items can be removed by its value.
        /// </summary>
        public void RemoveFileTemplateItem(Enumerations.FileTemplateItemType nameFormatType, string itemValue)
        {
            var templateItem = FileTemplateItems.FirstOrDefault(n => n.ItemType == nameFormatType && n.ItemValue == itemValue);
            if (templateItem != null)
                FileTemplateItems.Remove(templateItem);

            FileNameTemplateSupport.ReorderTemplateItems(FileTemplateItems);
            TemplateItemsChanged();
        }

        /// <summary>
        /// Template and Example are computed on every read, so raising their names is enough to
        /// refresh them.
        /// </summary>
        private void TemplateItemsChanged()
        {
            OnPropertyChanged(nameof(Template));
            OnPropertyChanged(nameof(Example));
        }

        #endregion methods

        #region properties

        /// <summary>
        /// Text placed between items; SelectedSeparator sets it from
        /// FileNameTemplateSupport.GetSeparator.
        /// </summary>
        public string Separator { get; set; }

        /// <summary>
        /// Joins the items in ItemOrderNumber order as placeholders, each followed by Separator,
        /// then drops the trailing separator. With Separator "_", a Label named Room at order 0 and
        /// a Date item of (YYYY) at order 1 give "&lt;Room&gt;_&lt;Date (YYYY)&gt;_", which is
        /// trimmed to "&lt;Room&gt;_&lt;Date (YYYY)&gt;". An item type without a case adds nothing.
        /// </summary>
        public string Template
        {
            get
            {
                var fileTemplateText = "";

                var orderedTemplateItems = FileTemplateItems.OrderBy(n => n.ItemOrderNumber);
                foreach (var templateItem in orderedTemplateItems)
                {
                    switch (templateItem.ItemType)
                    {
                        case Enumerations.FileTemplateItemType.CustomText:
                            fileTemplateText += "<Custom Text>" + Separator;
                            break;

                        case Enumerations.FileTemplateItemType.Label:
                            fileTemplateText += "<" + templateItem.DisplayName + ">" + Separator;
                            break;

                        case Enumerations.FileTemplateItemType.Metadata:
                            fileTemplateText += "<" + templateItem.DisplayName + ">" + Separator;
                            break;

                        case Enumerations.FileTemplateItemType.Date:
                            fileTemplateText += "<Date " + templateItem.ItemValue + ">" + Separator;
                            break;
                    }
                }

                // remove last separator in string
                if (!string.IsNullOrEmpty(fileTemplateText))
                {
                    // Removes one character at the last occurrence of Separator, which is the
                    // trailing one. An empty item list returns an empty string.
                    fileTemplateText = fileTemplateText.Remove(fileTemplateText.LastIndexOf(Separator, System.StringComparison.Ordinal), 1);
                }

                return fileTemplateText;
            }
        }

        /// <summary>
        /// Builds a sample name the same way as Template, but with label display names as they are,
        /// the literal Custom Text and a sample date.
        /// </summary>
        public string Example
        {
            get
            {
                var exampleText = "";

                var orderedTemplateItems = FileTemplateItems.OrderBy(n => n.ItemOrderNumber);
                foreach (var templateItem in orderedTemplateItems)
                {
                    switch (templateItem.ItemType)
                    {
                        case Enumerations.FileTemplateItemType.CustomText:
                            exampleText += "Custom Text" + Separator;
                            break;

                        case Enumerations.FileTemplateItemType.Label:
                            exampleText += templateItem.DisplayName + Separator;
                            break;

                        case Enumerations.FileTemplateItemType.Metadata:
                            exampleText += templateItem.DisplayName + Separator;
                            break;

                        case Enumerations.FileTemplateItemType.Date:
                            // Uses the model-wide selectedDateFormat, not this item's ItemValue.
                            // It passes the format's position in DateFormats, for example 3 for
                            // (YYYY-MM-DD).
                            string dateFormat = FileNameTemplateSupport.GetDate(DateFormats.IndexOf(selectedDateFormat));
                            exampleText += dateFormat + Separator;
                            break;
                    }
                }

                // remove last separator in string
                if (!string.IsNullOrEmpty(exampleText))
                {
                    exampleText = exampleText.Remove(exampleText.LastIndexOf(Separator, System.StringComparison.Ordinal), 1);
                }

                return exampleText;
            }
        }

        /// <summary>
        /// Turning this on adds a CustomText item at the end of the order; turning it off removes
        /// the first one. Both paths refresh the previews.
        /// </summary>
        public bool UseCustomText
        {
            get => useCustomText;
            set
            {
                useCustomText = value;
                if (useCustomText)
                {
                    AddFileTemplateItem(Enumerations.FileTemplateItemType.CustomText, null, null);
                }
                else
                {
                    RemoveFileTemplateItem(Enumerations.FileTemplateItemType.CustomText);
                }
                OnPropertyChanged(nameof(UseCustomText));
            }
        }
        private bool useCustomText;
        /// <summary>
        /// Turning this on adds a Date item carrying the current SelectedDateFormat; turning it off
        /// removes the first Date item.
        /// </summary>
        public bool UseDate
        {
            get => useDate;
            set
            {
                useDate = value;
                if (useDate)
                {
                    AddFileTemplateItem(Enumerations.FileTemplateItemType.Date, SelectedDateFormat, null);
                }
                else
                {
                    RemoveFileTemplateItem(Enumerations.FileTemplateItemType.Date);
                }
                OnPropertyChanged(nameof(UseDate));
            }
        }
        private bool useDate;

        /// <summary>
        /// While the date is in use, this writes the format onto the existing Date item, or adds
        /// one if none is found. ItemValue is edited in place without a notification, which is why
        /// the refresh is explicit. While the date is off, the value is only kept for a later
        /// UseDate.
        /// </summary>
        public string SelectedDateFormat
        {
            get => selectedDateFormat;
            set
            {
                selectedDateFormat = value;
                OnPropertyChanged(nameof(SelectedDateFormat));

                if (useDate)
                {
                    FileTemplateItemDto dateFormatType = FileTemplateItems.FirstOrDefault(n => n.ItemType == Enumerations.FileTemplateItemType.Date);
                    if (dateFormatType != null)
                        dateFormatType.ItemValue = selectedDateFormat;
                    else
                        AddFileTemplateItem(Enumerations.FileTemplateItemType.Date, selectedDateFormat, null);

                    TemplateItemsChanged();
                }
            }
        }
        private string selectedDateFormat = DEFAULT_DATE_FORMAT;

        /// <summary>
        /// Setting false does nothing beyond the notification. The choice changes only when another
        /// flag or SelectedSeparator is set, and the same holds for the Dash and Space flags below.
        /// </summary>
        public bool IsSeparatorUnderscore
        {
            get => SelectedSeparator == Enumerations.FileTemplateSeparator.Underscore;
            set
            {
                if (value) SelectedSeparator = Enumerations.FileTemplateSeparator.Underscore;
                OnPropertyChanged(nameof(IsSeparatorUnderscore));
            }
        }

        public bool IsSeparatorDash
        {
            get => SelectedSeparator == Enumerations.FileTemplateSeparator.Dash;
            set
            {
                if (value) SelectedSeparator = Enumerations.FileTemplateSeparator.Dash;
                OnPropertyChanged(nameof(IsSeparatorDash));
            }
        }

        public bool IsSeparatorSpace
        {
            get => SelectedSeparator == Enumerations.FileTemplateSeparator.Space;
            set
            {
                if (value) SelectedSeparator = Enumerations.FileTemplateSeparator.Space;
                OnPropertyChanged(nameof(IsSeparatorSpace));
            }
        }

        /// <summary>
        /// Fails with an error toast when the template has no items; any non-empty list passes.
        /// </summary>
        public bool RunValidationRules()
        {
            if (FileTemplateItems.Count == 0)
            {
                LogManager.ErrorToast("Select at least one template item");
                return false;
            }
            return true;
        }

        #endregion properties
    }
}
