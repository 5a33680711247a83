/*
 * Creates, validates and deletes project labels and their values, keeping the shared in-memory
 * models and views in step with storage. The creation methods validate the name first. They then
 * look for an existing match and, only if none is found, persist a new entry and add it to the
 * project's label list or the label's value list. Deletion records the affected captures before
 * removing the label from storage. Once the removal succeeds, it clears the bindings, filters,
 * lists and columns that referred to that label. State is read and written through static models
 * on MainWindowSupport, LabelExplorerSupport and the fields here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Models.ProjectProperties;
using DataStudio.Properties;
using Xceed.Wpf.Toolkit;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;

namespace DataStudio.Support
{
    public class ProjectPropertiesSupport
    {
        /// <summary>
        /// Set by ReloadLabelGroups to the sole segment label when segment groups are hidden,
        /// otherwise cleared to null.
        /// </summary>
        public static EditLabelValueModel ModelSegmentLabelValue = new EditLabelValueModel();

        public static EditLabelValueModel ModelEditLabelValue = new EditLabelValueModel();

        public static AddLabelModel ModelAddLabel = new AddLabelModel();

        public static EditLabelTypeModel ModelEditLabelType = new EditLabelTypeModel();

        public static AddLabelValueModel ModelAddLabelValue = new AddLabelValueModel();

        /// <summary>
        /// Returns an existing label whose name matches case-insensitively, or creates a dropdown
        /// label. Returns null for an invalid name, a failed add, or an existing label of the other
        /// kind, with the reason logged. For example, "speech" returns the existing "Speech" label
        /// if both are segment labels.
        /// </summary>
        public static Label CreateLabel(string labelName, bool isMetadata)
        {
            var labelValidation = LabelNameValidation(labelName);
            if (!string.IsNullOrEmpty(labelValidation))
            {
                LogManager.Error(Resources.LogTagAutoCreate + " " + labelValidation);
                return null;
            }

            var label = MainWindowSupport.Model.ProjectPropertiesModel.Labels.FirstOrDefault(l => l.Name.Equals(labelName, StringComparison.OrdinalIgnoreCase));
            if (label == null)
            {
                label = new Label
                {
                    Name = labelName,
                    IsDropdown = true,
                    IsMetadata = isMetadata
                };

                // The label is persisted before it is added to any model list, so a failed add
                // leaves the lists unchanged.
                var result = label.Add();
                if (!result.Success)
                {
                    result.PrintError(Resources.LogTagAutoCreate + " Could not create label " + labelName);
                    return null;
                }

                LogManager.Info(Resources.LogTagAutoCreate + " Label '" + labelName + "' created");

                MainWindowSupport.Model.ProjectPropertiesModel.Labels.Add(label);
                CaptureDataSupport.AddCaptureLabel(label);

                // Only metadata labels get a project explorer column. That step is wrapped in
                // ThreadInvoke.
                if (isMetadata)
                {
                    DataStudio.Common.Utilities.ObjectHelper.ThreadInvoke(() =>
                    {
                        ProjectExplorerSupport.NewLabelColumn(label);
                    });
                }
            }
            else if (label.IsMetadata != isMetadata)
            {
                if (label.IsMetadata)
                {
                    LogManager.Error(Resources.LogTagAutoCreate + " Label '" + labelName + "' is already a metadata label and cannot be added to segment labels");
                }
                else
                {
                    LogManager.Error(Resources.LogTagAutoCreate + " Label '" + labelName + "' is already a segment label and cannot be added to metadata labels");
                }

                return null;
            }

            return label;
        }

        /// <summary>
        /// Works like CreateLabel but for values within one label. It returns a case-insensitive
        /// match if one exists, or a newly persisted value; it returns null on a validation or
        /// storage failure.
        /// </summary>
        public static LabelValue CreateLabelValue(Label label, string labelValue)
        {
            var labelValueValidation = LabelValueValidation(labelValue);
            if (!string.IsNullOrEmpty(labelValueValidation))
            {
                LogManager.Error(Resources.LogTagAutoCreate + " " + labelValueValidation);
                return null;
            }

            var foundLabelValue = label.LabelValues.FirstOrDefault(v => v.Value.Equals(labelValue, StringComparison.OrdinalIgnoreCase));
            if (foundLabelValue == null)
            {
                foundLabelValue = new LabelValue(label)
                {
                    Value = labelValue
                };

                // Only segment label values receive an annotation colour; metadata values are left
                // without one.
                if (!foundLabelValue.Label.IsMetadata)
                {
                    foundLabelValue.AnnotationColor = EditLabelValueColorSupport.FindAnnotationColor();
                }

                var result = foundLabelValue.Add();
                if (!result.Success)
                {
                    result.PrintError(Resources.LogTagAutoCreate + " Could not create label " + labelValue);
                    return null;
                }

                LogManager.Info(Resources.LogTagAutoCreate + " Label value '" + labelValue + "' created");

                // The value is added to the label's list only after it has been stored
                // successfully.
                DataStudio.Common.Utilities.ObjectHelper.ThreadInvoke(() =>
                {
                    label.LabelValues.Add(foundLabelValue);
                });
            }

            return foundLabelValue;
        }

        /// <summary>
        /// Captures holding this label are collected before Remove, and that pre-removal list is
        /// later passed to CheckChangedCaptureLabelValues. If Remove fails, nothing in memory is
        /// touched and an error toast is shown.
        /// </summary>
        public static void DeleteSegmentLabel(Label segmentLabel)
        {
            var allLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(segmentLabel);
            var captureLabelValuesForDeletion = ProjectSelectSupport.GetChangedCaptureList(allLabelValueEntities.Select(c => c.Capture).ToList());

            var result = segmentLabel.Remove();
            if (result.Success)
            {
                ProjectSelectSupport.CheckChangedCaptureLabelValues(captureLabelValuesForDeletion);

                // Every capture binding for the label is removed, not only the first. The
                // null-conditional skips bindings that have no label.
                var captureLabelValueList = LabelExplorerSupport.Model.CaptureLabelValueList.Where(c => c.Label?.LocalId == segmentLabel.LocalId).ToList();
                LabelExplorerSupport.Model.RemoveCaptureLabelValueBindings(captureLabelValueList);
                LabelExplorerSupport.RemoveSegmentFilter(segmentLabel);

                // Only the first auto-add entry matching the label's LocalId is removed.
                var autoAddSegmentLabel = LabelExplorerSupport.Model.AutoAddSegmentLabels.FirstOrDefault(l => l.Label.LocalId.Equals(segmentLabel.LocalId));
                if (autoAddSegmentLabel != null)
                {
                    LabelExplorerSupport.Model.AutoAddSegmentLabels.Remove(autoAddSegmentLabel);
                }

                MainWindowSupport.Model.ProjectPropertiesModel.Labels.Remove(segmentLabel);
                MainWindowSupport.Model.ProjectPropertiesModel.RefreshLabelBindings();
                CaptureDataSupport.LoadFileTemplateItems();
                CaptureDataSupport.RefreshLabelValueBindings();

                // Segment totals are refreshed last, after the label list and bindings have been
                // updated.
                ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals();
                SessionSupport.RefreshSessionSegmentTotals(SessionSupport.Model.ProjectSessions.ToList());
            }
            else
            {
                result.PrintErrorToast("Could not delete event group " + segmentLabel.Name);
            }
        }

        /// <summary>
        /// Mirrors DeleteSegmentLabel for metadata labels. Only the first matching metadata binding
        /// and remembered entry are removed, and the label's explorer column is dropped.
        /// </summary>
        public static void DeleteMetadataLabel(Label metadataLabel)
        {
            var allMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(metadataLabel);
            var captureLabelValuesForDeletion = ProjectSelectSupport.GetChangedCaptureList(allMetadataValueEntities.Select(c => c.Capture).ToList());

            var result = metadataLabel.Remove();
            if (result.Success)
            {
                ProjectSelectSupport.CheckChangedCaptureLabelValues(captureLabelValuesForDeletion);

                var captureMetadataValue = LabelExplorerSupport.Model.CaptureMetadataValueList.FirstOrDefault(l => l.Label.LocalId.Equals(metadataLabel.LocalId));
                if (captureMetadataValue != null)
                {
                    LabelExplorerSupport.Model.RemoveCaptureMetadataValueBindings(captureMetadataValue);
                }

                var rememberedFileMetadata = LabelExplorerSupport.Model.RememberedFileMetadataList.FirstOrDefault(l => l.Label.LocalId.Equals(metadataLabel.LocalId));
                if (rememberedFileMetadata != null)
                {
                    LabelExplorerSupport.Model.RememberedFileMetadataList.Remove(rememberedFileMetadata);
                }

                MainWindowSupport.Model.ProjectPropertiesModel.Labels.Remove(metadataLabel);
                MainWindowSupport.Model.ProjectPropertiesModel.RefreshLabelBindings();
                CaptureDataSupport.LoadFileTemplateItems();
                ProjectExplorerSupport.DeleteLabelColumn(metadataLabel);
            }
            else
            {
                result.PrintErrorToast("Could not delete metadata " + metadataLabel.Name);
            }
        }

        /// <summary>
        /// With groups hidden and exactly one segment label, that label is preselected. With two
        /// labels, or with groups shown, the selection is cleared to null.
        /// </summary>
        public static void ReloadLabelGroups()
        {
            if (!MainWindowSupport.Model.ProjectPropertiesModel.ShowSegmentGroups && MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels.Count == 1)
            {
                ModelSegmentLabelValue.Label = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels.First();
            }
            else
            {
                ModelSegmentLabelValue.Label = null;
            }
        }

        /// <summary>
        /// The label's own LocalId is excluded from the duplicate check, so renaming "Noise" to
        /// "noise" passes while a name used by another label fails.
        /// </summary>
        public static string LabelValidation(string newValue, Label label)
        {
            var validationName = LabelNameValidation(newValue);
            if (!string.IsNullOrEmpty(validationName))
            {
                return validationName;
            }

            var exists = MainWindowSupport.Model.ProjectPropertiesModel.Labels.Any(l => l.Name.Equals(newValue, StringComparison.OrdinalIgnoreCase) && l.LocalId != label.LocalId);
            if (exists)
            {
                return "'" + newValue + "' already exists";
            }

            return null;
        }

        /// <summary>
        /// Returns null when the name is valid, otherwise the first failing rule's message. Rules
        /// are checked in order: empty, invalid characters, then the reserved segment ID name
        /// compared case-insensitively.
        /// </summary>
        public static string LabelNameValidation(string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                return "Name cannot be empty";
            }

            if (ProjectExplorerSupport.InvalidLabelRegex.IsMatch(newValue))
            {
                return newValue + " contains invalid characters";
            }

            if (newValue.Equals(Resources.SegmentIDLabelName, StringComparison.OrdinalIgnoreCase))
            {
                return Resources.SegmentIDLabelName + " is a reserved label name";
            }

            return null;
        }

        /// <summary>
        /// Duplicates are checked only within the given label, ignoring case and skipping
        /// labelValue itself by LocalId.
        /// </summary>
        public static string LabelValueNameValidation(string newValue, Label label, LabelValue labelValue)
        {
            var validationName = LabelValueValidation(newValue);
            if (!string.IsNullOrEmpty(validationName))
            {
                return validationName;
            }

            var exists = label.LabelValues.Any(lv => lv.Value.Equals(newValue, StringComparison.OrdinalIgnoreCase) && lv.LocalId != labelValue.LocalId);
            if (exists)
            {
                return "'" + newValue + "' already exists";
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string rather than null on success, so callers test the result with
        /// IsNullOrEmpty. Without an active subscription, every value fails here, including values
        /// that are otherwise well formed.
        /// </summary>
        public static string LabelValueValidation(string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                return "Value cannot be empty";
            }

            if (ProjectExplorerSupport.InvalidValueRegex.IsMatch(newValue))
            {
                return newValue + " contains invalid characters";
            }

            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                return "Must have an active subscription to change labels";
            }

            return "";
        }

        /// <summary>
        /// The input is trimmed first, so " Dog " becomes "Dog". The lookup for an existing value
        /// is case-sensitive, unlike CreateLabelValue. An exact existing match is returned before
        /// validation runs, so an unsubscribed account can still reuse existing values.
        /// </summary>
        public static LabelValue CreateCustomLabelValue(Label label, string valueToSet)
        {
            var newValue = valueToSet?.Trim();
            if (string.IsNullOrEmpty(newValue))
            {
                return null;
            }

            var matchingLabelValue = label.LabelValues.FirstOrDefault(v => v.Value.Equals(newValue));
            if (matchingLabelValue != null)
            {
                return matchingLabelValue;
            }

            var validationValue = LabelValueValidation(newValue);
            if (!string.IsNullOrEmpty(validationValue))
            {
                LogManager.ErrorToast(validationValue);
                return null;
            }

            var newLabelValue = new LabelValue(label)
            {
                Value = newValue
            };

            var newLabelValueResult = newLabelValue.Add();
            if (!newLabelValueResult.Success)
            {
                newLabelValueResult.PrintErrorToast("Could not add " + newValue);
                return null;
            }

            label.LabelValues.Add(newLabelValue);
            // The list is replaced with a new BindingList sorted by value. Code holding the old
            // list object will not see later additions.
            label.LabelValues = new BindingList<LabelValue>(label.LabelValues.OrderBy(s => s.Value).ToList());

            return newLabelValue;
        }

        /// <summary>
        /// Picks a name derived from LabelDefaultSegmentName that no current label uses. It then
        /// creates the label through ProjectSelectSupport, adds it to the project and capture data,
        /// and returns null with a toast if creation fails.
        /// </summary>
        public static Label AutoAddlabel()
        {
            var existingLabels = MainWindowSupport.Model.ProjectPropertiesModel.Labels.Select(c => c.Name).ToList();
            var newLabelName = DataStudio.Common.Utilities.ObjectHelper.FindUniqueName(Resources.LabelDefaultSegmentName, existingLabels, UniqueNameType.Underscore, "", true);
            var label = ProjectSelectSupport.AutoCreateLabel(newLabelName);
            if (label == null)
            {
                LogManager.ErrorToast("Could not create label. See event log for details.");
                return null;
            }

            MainWindowSupport.Model.ProjectPropertiesModel.Labels.Add(label);
            MainWindowSupport.Model.ProjectPropertiesModel.RefreshLabelBindings();
            CaptureDataSupport.AddCaptureLabel(label);

            return label;
        }
    }
}
