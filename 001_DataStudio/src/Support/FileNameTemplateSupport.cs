/*
 * Builds the parts of a file-name template. It maps a separator choice to its text, formats the
 * current local time in one of six patterns, and builds a default item list. It also matches
 * stored label items against the project's labels and renumbers items. The static Model holds the
 * items and separator being edited, and SetFileNameTemplateSettings copies them into the current
 * project's settings.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.Capture;
using DataStudio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Support
{
    public static class FileNameTemplateSupport
    {
        /// <summary>
        /// Shared editing state, one instance for the whole application; the methods below read
        /// from and write into it rather than taking it as a parameter.
        /// </summary>
        public static readonly FileNameTemplateModel Model = new FileNameTemplateModel();

        /// <summary>
        /// Any value without a case, including values added to the enum later, yields an empty
        /// string, so template parts are joined with nothing between them.
        /// </summary>
        public static string GetSeparator(FileTemplateSeparator fileTemplateSeparator)
        {
            switch (fileTemplateSeparator)
            {
                case FileTemplateSeparator.Underscore:
                    {
                        return "_";
                    }

                case FileTemplateSeparator.Dash:
                    {
                        return "-";
                    }

                case FileTemplateSeparator.Space:
                    {
                        return " ";
                    }

                default:
                    {
                        return "";
                    }
            }
        }

        public static string GetDate(int index)
        {
            // DateTime.Now is read once, so every field of one result comes from the same instant
            // in local time.
            var now = DateTime.Now;
            // Index 0 to 5 picks a pattern; any other index, negative included, returns an empty
            // string. Patterns 4 and 5 write the time with underscores instead of colons.
            switch (index)
            {
                case 0:
                    {
                        return now.ToString("yyyy");
                    }

                case 1:
                    {
                        return now.ToString("yyyyMMdd");
                    }

                case 2:
                    {
                        return now.ToString("yyyyMMddHHmmss");
                    }

                case 3:
                    {
                        return now.ToString("yyyy-MM-dd");
                    }

                case 4:
                    {
                        return now.ToString("yyyy-MM-dd HH_mm_ss");
                    }

                case 5:
                    {
                        return now.ToString("yyyy_MM_dd_HH_mm_ss");
                    }

                default:
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Assigns the Model's list itself, not a copy, so later edits to Model.FileTemplateItems
        /// also show in the project settings. CurrentProject must be set before this is called.
        /// </summary>
        public static void SetFileNameTemplateSettings()
        {
            var settings = ProjectExplorerSupport.Model.CurrentProject.Settings;
            settings.FileTemplateItems = Model.FileTemplateItems;
            settings.FileTemplateSeparator = Model.SelectedSeparator;
        }

        public static List<FileTemplateItemDto> GetDefaultTemplateItems()
        {
            var fileTemplateItems = new List<FileTemplateItemDto>();
            // Each item's order number is the list count before it is added, so the custom text
            // item gets 0 and the labels get 1, 2, and so on in label order. The custom text item
            // has no value or display name.
            var item = new FileTemplateItemDto(fileTemplateItems.Count, FileTemplateItemType.CustomText, null, null);
            fileTemplateItems.Add(item);

            var segmentLabels = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels;
            foreach (var label in segmentLabels)
            {
                // A label item stores the label's LocalId as text, which is the key
                // LoadLabelSettings matches on later.
                var labelItem = new FileTemplateItemDto(fileTemplateItems.Count, FileTemplateItemType.Label, label.LocalId.ToString(), label.Name);
                fileTemplateItems.Add(labelItem);
            }

            return fileTemplateItems;
        }

        /// <summary>
        /// Returns one setting per label, in label order. A label is selected only when an item of
        /// itemType has an ItemValue equal to its LocalId text. Items whose label no longer exists
        /// get no setting and are left untouched.
        /// </summary>
        public static List<FileTemplateLabelSetting> LoadLabelSettings(List<Label> labels, List<FileTemplateItemDto> fileTemplateItems, FileTemplateItemType itemType)
        {
            var labelItems = fileTemplateItems
                .Where(f => f.ItemType == itemType)
                .ToList();

            var labelSettings = new List<FileTemplateLabelSetting>();
            foreach (var label in labels)
            {
                var isSelected = false;
                // If two items carry the same label id, only the first is matched and renamed.
                var labelItem = labelItems.FirstOrDefault(f => f.ItemValue == label.LocalId.ToString());
                if (labelItem is not null)
                {
                    // Changes the caller's item in place, so a label renamed since the template
                    // was saved shows its current name.
                    labelItem.DisplayName = label.Name;
                    isSelected = true;
                }

                var labelSetting = new FileTemplateLabelSetting(label, isSelected);
                labelSettings.Add(labelSetting);
            }

            return labelSettings;
        }

        /// <summary>
        /// Closes gaps in the numbering without changing the list's order. For example, order
        /// numbers 0, 3 and 7 become 0, 1 and 2. OrderBy is stable, so equal numbers keep their
        /// list order.
        /// </summary>
        public static void ReorderTemplateItems(List<FileTemplateItemDto> fileTemplateItems)
        {
            var index = 0;
            foreach (var itemDto in fileTemplateItems.OrderBy(f => f.ItemOrderNumber))
            {
                itemDto.ItemOrderNumber = index;
                index++;
            }
        }
    }
}
