/*
 * Lets the user pick which project segment label values filter a SegmentExplorerModel. The
 * checkbox flags live on the shared SegmentLabelValues of the project properties model, not on the
 * window. So the constructor marks the values already in the model's filter, and Closing resets
 * every flag to false for the next opening. Done copies the flagged values into the model. The
 * hyperlink closes this window and opens the project properties on the segment labels tab, with an
 * action that shows a new filter window for the same model.
 */
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DataStudio.Views.LabelExplorer
{
    public partial class FilterSegmentsWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        private SegmentExplorerModel model;

        public FilterSegmentsWindow(SegmentExplorerModel model)
        {
            InitializeComponent();

            this.model = model;

            foreach (var labelvalue in MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues)
            {
                // Only sets flags to true. Values outside the filter rely on the previous Closing
                // having reset them.
                if (model.FilteredLabelValues.Contains(labelvalue))
                {
                    labelvalue.IsLabelValueFiltered = true;
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves FilteredLabelValues unchanged, and the Closing handler discards the checkbox
            // changes.
            this.Close();
        }

        private void CheckBoxLabel_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var labelvalue in MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues)
            {
                    labelvalue.IsLabelValueFiltered = true;
            }
        }

        private void CheckBoxLabel_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var labelvalue in MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues)
            {
                    labelvalue.IsLabelValueFiltered = false;
            }
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // Must run before Close, because the Closing handler clears every flag and reading
            // after it would give an empty list.
            model.FilteredLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues.Where(c => c.IsLabelValueFiltered).ToList();

            Close();
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            foreach (var labelvalue in MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues)
            {
                    labelvalue.IsLabelValueFiltered = false;
            }
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Passed to OpenProjectPropertiesWindow for that method to invoke, reopening a fresh
            // filter window bound to the same model.
            Action OpenNewWindow = new Action(async () =>
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new FilterSegmentsWindow(model), ChildWindowManager.OverlayFillBehavior.FullWindow);
            });
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(Models.ProjectProperties.ProjectPropertiesViewModel.Tab.SegmentLabels, OpenNewWindow);
        }
    }
}
