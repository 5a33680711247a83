/*
 * Lets the user settle a difference between a project's local and cloud names before it is opened.
 * The constructor stores the project and both names on the shared ProjectNameSyncSupport.Model,
 * which the buttons read back. Skip opens the project unchanged. The two rename buttons call
 * ProjectSummary.Rename with the cloud or the local name and, only if it succeeds, open the
 * project with the second argument true instead of false.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Windows;

namespace DataStudio.Views.Project
{
	/// <summary>
	/// Interaction logic for SyncProjectNameWindow.xaml
	/// </summary>
	public partial class SyncProjectNameWindow : ChildWindowBase
	{
		public SyncProjectNameWindow(ProjectSummary projectSummary, string localName, string cloudName)
		{
			var model = ProjectNameSyncSupport.Model;
			model.ProjectSummary = projectSummary;
			model.LocalName = localName;
			model.CloudName = cloudName;

			InitializeComponent();
		}

		private async void ButtonSkip_Click(object sender, RoutedEventArgs e)
		{
			await ProjectSelectSupport.OpenProject(ProjectNameSyncSupport.Model.ProjectSummary, false, false);
			Close();
		}

		private async void ButtonRenameLocal_Click(object sender, RoutedEventArgs e)
		{
			// Update Local Project With Cloud Name
			bool result = await ProjectNameSyncSupport.Model.ProjectSummary.Rename(ProjectNameSyncSupport.Model.CloudName);
			// A failed rename closes the window without opening the project.
			if (!result)
			{
				Close();
				return;
			}

			// Open Project
			await ProjectSelectSupport.OpenProject(ProjectNameSyncSupport.Model.ProjectSummary, true, false);

			Close();
		}

		private async void ButtonRenameCloud_Click(object sender, RoutedEventArgs e)
		{
			// Update Cloud With Local Name
			bool result = await ProjectNameSyncSupport.Model.ProjectSummary.Rename(ProjectNameSyncSupport.Model.LocalName);
			if (!result)
			{
				Close();
				return;
			}

			// Open Project
			await ProjectSelectSupport.OpenProject(ProjectNameSyncSupport.Model.ProjectSummary, true, false);

			Close();
		}
	}
}
