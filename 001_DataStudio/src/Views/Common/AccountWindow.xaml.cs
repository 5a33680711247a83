using System.Windows;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for AccountWindow.xaml
    /// </summary>
    public partial class AccountWindow : ChildWindowBase
    {
        /// <summary>
        /// The team details are requested again each time the window opens; the bindings follow
        /// the model while the request runs in the background.
        /// </summary>
        public AccountWindow()
        {
            AccountSupport.Initialize();
            this.DataContext = AccountSupport.Model;
            InitializeComponent();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
