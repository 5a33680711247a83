using DataStudio.Models.KnowledgePack;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataStudio.Controls.LabelExplorer
{
    public partial class KnowledgePackControl : UserControl
    {
        /// <summary>
        /// Lists the knowledge packs of the select window's model and keeps the model's selection in
        /// step with the list.
        /// </summary>
        public KnowledgePackControl()
        {
            InitializeComponent();
        }

        private void ListViewKnowledgePacks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var model = DataContext as KnowledgePackModel;
            model.SelectedKnowledgePacks = ListViewKnowledgePacks.SelectedItems.Cast<BusinessAccess.KnowledgePack>().ToList();
        }

        /// <summary>
        /// A double-click confirms the pack the same way the window's Done button does.
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var model = DataContext as KnowledgePackModel;
            model.SelectKnowledgePackAction?.Invoke();
        }
    }
}
