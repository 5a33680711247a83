/*
 * Shows the projects chosen for deletion in a sortable list with resizable columns. The user can
 * delete them from both the cloud and local disk, from the cloud only, or from local disk only.
 * The list lives on the shared ProjectDeleteSupport.Model: the constructor fills it and each
 * delete handler reads it back. Each delete button runs ProjectDeleteSupport.BusinessRules, then a
 * Yes/No warning from ConfirmationDialog, then awaits ProjectDeleteSupport.DeleteProjects and
 * closes the window. A failed check or a No answer returns early and leaves the window open.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DataStudio.Views.Project
{
	/// <summary>
	/// Interaction logic for DeleteProjectWindow.xaml
	/// </summary>
	public partial class DeleteProjectWindow : ChildWindowBase
	{
		private const int MAX_WIDTH = 800;
		private const int MIN_WIDTH = 35;

		/// <summary>
		/// The header and sort adorner of the last sorted column are kept between clicks, and
		/// ListViewSortColumnHandler updates them through ref.
		/// </summary>
		private GridViewColumnHeader lastSortColumn;
		private SortAdorner lastSortAdorner;

		public DeleteProjectWindow(List<ProjectSummary> projectsToDelete)
		{
			// Initialize
			ProjectDeleteSupport.Model.ProjectList.Clear();

			// The model list is shared, so it is cleared just above before being refilled;
			// otherwise projects from an earlier opening of this window would remain in it.
			foreach (ProjectSummary projectSummary in projectsToDelete)
			{
				ProjectDeleteSupport.Model.ProjectList.Add(projectSummary);
			}

			InitializeComponent();

			// Passing true for handledEventsToo makes the resize handler run even when the column
			// header thumb has already marked DragDelta as handled.
			ListViewProjects.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HeaderListViewVideoLinks_DragDelta), true);

			// Initial Sort Direction
			var currentSortDescriptions = ListViewProjects.Items.SortDescriptions.ToList();
			// Name ascending is applied only when no sort description is already set, so an
			// existing sort is kept.
			if (currentSortDescriptions.Count == 0)
			{
				ListViewProjects.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
			}
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ListViewProjects.ListViewSortColumnHandler(sender as GridViewColumnHeader, ref this.lastSortColumn, ref this.lastSortAdorner);
		}

		private void HeaderListViewVideoLinks_DragDelta(object sender, DragDeltaEventArgs e)
		{
			(e.OriginalSource as Thumb).ListViewWidthHandler(MAX_WIDTH, MIN_WIDTH);
		}

		private async void Button_DeleteFromAll_Click(object sender, RoutedEventArgs e)
		{
			// Business Rules - Check selected projects are all the same type
			bool validate = ProjectDeleteSupport.BusinessRules();
			if (!validate)
			{
				return;
			}

			// Both flags true select the cloud-and-local warning text.
			bool isCloud = true;
			bool isLocal = true;

			// Confirmation
			bool result = ConfirmationDialog(isCloud, isLocal);
			if (!result)
			{
				return;
			}

			// Delete Projects
			List<ProjectSummary> projects = ProjectDeleteSupport.Model.ProjectList.ToList();
			// ToList copies the shared list before the await, so the deletion works on a fixed
			// snapshot of the model.
			await ProjectDeleteSupport.DeleteProjects(projects, true, true);

			// Close The Delete Window
			Close();
		}

		private async void Button_DeleteCloudOnly_Click(object sender, RoutedEventArgs e)
		{
			List<ProjectSummary> projects = ProjectDeleteSupport.Model.ProjectList.ToList();

			// A project counts as a cloud project when its ProjectDao is set; if none is, only the
			// toast is shown and nothing is deleted.
			bool hasProjects = projects.Any(q => q.ProjectDao != null);
			if (!hasProjects)
			{
				LogManager.InfoToast("No cloud projects selected");
				return;
			}

			// Business Rules - Check selected projects are all the same type
			bool isLocal = false;
			{
				bool validate = ProjectDeleteSupport.BusinessRules();
				if (!validate)
				{
					return;
				}
			}

			bool isCloud = true;

			// Confirmation
			bool result = ConfirmationDialog(isCloud, isLocal);
			if (!result)
			{
				return;
			}

			// Delete Projects
			await ProjectDeleteSupport.DeleteProjects(projects, true, false);

			// Close The Delete Window
			Close();
		}

		private async void Button_DeleteLocalOnly_Click(object sender, RoutedEventArgs e)
		{
			List<ProjectSummary> projects = ProjectDeleteSupport.Model.ProjectList.ToList();

			// Here a project counts as local when HasLocalProject is true.
			bool hasProjects = projects.Any(q => q.HasLocalProject);
			if (!hasProjects)
			{
				LogManager.InfoToast("No local projects selected");
				return;
			}

			// Business Rules - Check selected projects are all the same type
			{
				bool validate = ProjectDeleteSupport.BusinessRules();
				if (!validate)
				{
					return;
				}
			}

			bool isCloud = false;
			bool isLocal = true;

			// Confirmation
			bool result = ConfirmationDialog(isCloud, isLocal);
			if (!result)
			{
				return;
			}

			// Delete Projects
			await ProjectDeleteSupport.DeleteProjects(projects, isCloud, isLocal);

			// Close The Delete Window
			Close();
		}

		/// <summary>
		/// Picks the warning text from the two flags and returns true only when the user answers
		/// Yes; with both flags false the message stays empty, though no handler here passes that.
		/// </summary>
		private bool ConfirmationDialog(bool isCloud, bool isLocal)
		{
			string message = "";

			if (isCloud && isLocal)
			{
				message = "This will delete the selected projects from the cloud and your local disk. " +
					"This action cannot be reversed.\n\n" +
					" Are you sure you want to continue?";
			}
			else if (isLocal)
			{
				message = "This will delete the selected projects from your local disk. " +
					"Any projects that were uploaded to the cloud will remain on the cloud. " +
					"This action cannot be reversed.\n\n" +
					" Are you sure you want to continue?";
			}
			else if (isCloud)
			{
				message = "This will delete the selected projects from the cloud. " +
					"Any projects that were downloaded to your local disk will remain on your local disk. Any sensor data files that were not downloaded to your local disk will be lost. " +
					"This action cannot be reversed.\n\n" +
					" Are you sure you want to continue?";
			}

			MessageBoxResult result = MessageBox.Show(message, "Delete Projects", MessageBoxButton.YesNo, MessageBoxImage.Warning);

			if (result == MessageBoxResult.Yes)
			{
				// User chose yes
				return true;
			}

			// user choose no
			return false;
		}
	}
}
