/*
 * Edits the parameters of either a transform or a knowledge pack, chosen by the constructor used.
 * isNewFile marks an item that was just created. Save and the Enter key both call MakeUpdates,
 * which saves and closes only on success. A confirmed Cancel deletes a new item first and stays
 * open if that delete fails. The remaining handlers edit input contract value lists, forward
 * mouse-wheel scrolling, and open input stream column selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MahApps.Metro.SimpleChildWindow;

using DataStudio.BusinessAccess;
using DataStudio.Support;
using DataStudio.Common.Utilities;
using DataStudio.Properties;
using DataStudio.Views.Session;
using DataStudio.Models.Session;
using DataStudio.Views.LabelExplorer;

namespace DataStudio.Views.ProjectExplorer
{
    public partial class EditParametersWindow : ChildWindowBase
    {
        private bool isNewFile;
        /// <summary>
        /// Each constructor sets only one of these two fields, so the other stays null. The null
        /// checks below rely on that to tell which kind of item is being edited.
        /// </summary>
        Transform transform;
        KnowledgePack knowledgePack;

        public EditParametersWindow(Transform transform, bool isNewFile)
        {
            this.isNewFile = isNewFile;
            this.transform = transform;

            InitializeComponent();
        }


        public EditParametersWindow(KnowledgePack knowledgePack, bool isNewFile)
        {
            this.isNewFile = isNewFile;
            this.knowledgePack = knowledgePack;
            InitializeComponent();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            MakeUpdates();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            var messageBoxText = Properties.Resources.MessageConfirmCancel;
            MessageBoxResult result = MessageBox.Show(messageBoxText, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            if (isNewFile)
            {
                if (transform != null)
                {
                    // The item is looked up again in the shared list by Uuid, and that instance is
                    // what gets deleted. If no match is found, null is passed on.
                    Transform curT = TransformSupport.Model.TransformList.FirstOrDefault(t => t.Uuid == transform.Uuid);

                    bool deleteOk = TransformSupport.DeleteTransform(curT);
                    // A failed delete returns early, so the window stays open.
                    if (!deleteOk) { return; }

                }

                if (knowledgePack != null)
                {
                    KnowledgePack subject = KnowledgePackSupport.ModelGraph.KnowledgePackList.FirstOrDefault(t => t.Uuid == knowledgePack.Uuid);

                    bool deleteOk = KnowledgePackSupport.DeleteKnowledgePack(subject);
                    if (!deleteOk) { return; }
                }
            }


            this.Close();
        }

        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel scrolling over the list is sent to the outer scroll viewer. Delta is
            // subtracted, so a wheel-up Delta of 120 moves the offset 120 units toward the top.
            this.InputContractScrollView.ScrollToVerticalOffset(this.InputContractScrollView.ContentVerticalOffset - e.Delta);
        }

        private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;

            switch (key)
            {
                case Key.Return:
                    // Enter saves from anywhere in the window, the same as the Save button. All
                    // other keys are ignored here.
                    MakeUpdates();
                    break;
            }
        }

        public void MakeUpdates()
        {
            bool updatedOK = false;
            if (transform != null)
            {
                updatedOK = EditParametersSupport.SaveParameters(transform);
            }
            else
            {
                // The knowledge pack path uses the parameterless overload. The knowledgePack field
                // itself is never passed in.
                updatedOK = EditParametersSupport.SaveParameters();
            }
            if (updatedOK)
            {
                this.Close();
            }
        }

        private async void ButtonAdd_InputContractValueList(object sender, RoutedEventArgs e)
        {
            Button source = sender as Button;
            // The button's DataContext is the parameter row it belongs to, and that model is
            // handed to the add-value window.
            var contractParm = source.DataContext as InputContractParameterModel;
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddInputContractValueListWindow(contractParm), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MenuItem_DeleteInputContractValueClick(object sender, RoutedEventArgs e)
        {
            MenuItem source = sender as MenuItem;
            // This walks from the menu item up to its context menu, then to the list item it was
            // opened on, then to the owning ListView, whose DataContext is the parameter model.
            ContextMenu parentContextMenu = source.Parent as ContextMenu;
            ListViewItem parentListViewItem = parentContextMenu.PlacementTarget as ListViewItem;
            ListView p = ItemsControl.ItemsControlFromItemContainer(parentListViewItem) as ListView;
            var contractParm = p.DataContext as InputContractParameterModel;

            // The selected strings are copied, and a filtered copy of the list is assigned back.
            // RemoveAll drops every match, so removing "a" from ["a","b","a"] leaves ["b"].
            var itemsToRemove = p.SelectedItems.Cast<string>().ToList();
            var list = contractParm.InputContractValueList.ToList();
            list.RemoveAll(c => itemsToRemove.Contains(c));
            contractParm.InputContractValueList = list;

        }

        private async void InputStreamsButton_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ColumnSelectInputStreamsWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }
    }
}
