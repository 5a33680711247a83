/*
 * Renames one project after checking the new name. For a project stored locally, it also checks
 * that no other project folder already uses that name. The text box starts with the cloud name
 * when the ProjectDao has one, and otherwise with the local project file's name without its
 * extension. OK and the Return key both go through MakeUpdates to RenameProject, which closes the
 * window only when ProjectSummary.Rename reports success.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataStudio.Views.Project
{
	/// <summary>
	/// Interaction logic for RenameProjectWindow.xaml
	/// </summary>
	public partial class RenameProjectWindow : ChildWindowBase
	{
		private ProjectSummary projectSummary;

		public RenameProjectWindow(ProjectSummary projectSummary)
		{
			this.projectSummary = projectSummary;

			InitializeComponent();

			if (!string.IsNullOrEmpty(projectSummary.ProjectDao?.Name))
			{
				ProjectNameTextBox.Text = projectSummary.ProjectDao.Name;
			}
			else
			{
				ProjectNameTextBox.Text = Path.GetFileNameWithoutExtension(projectSummary.LocalProjectPath);
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		public async void RenameProject()
		{
			// Validate and Trim Project Name
			string projectName = ProjectNameTextBox.Text.Trim();
			var errorMessage = ProjectSelectSupport.RunProjectNameValidationRules(projectName, projectSummary.Uuid);

			if (!string.IsNullOrEmpty(errorMessage))
			{
				LogManager.ErrorToast(errorMessage);

				return;
			}

			// Check if project exists in local directory
			var localPath = "";
			// localPath is the folder holding the project file. It stays empty for a project with
			// no local path, which skips the folder check below.
			if (projectSummary.LocalProjectPath != null)
			{
				localPath = Path.GetDirectoryName(projectSummary.LocalProjectPath);
			}

			var directoryPath = Path.Combine(ProjectSelectSupport.Model.Directory, projectName);

			// The clash is ignored when the target is the project's own folder, compared without
			// case: renaming a project in Dir\Alpha to alpha gives Dir\alpha, which equals
			// Dir\Alpha, so no error is shown.
			if (!string.IsNullOrEmpty(localPath) && Directory.Exists(directoryPath) && !directoryPath.Equals(localPath, System.StringComparison.OrdinalIgnoreCase))
			{
				LogManager.Error("Project exists at '" + directoryPath + "'");
				LogManager.ErrorToast(
					"A project already exists with the name " + projectName + " in your local directory. " +
					"Update or move the existing project to continue");
				return;
			}

			// Update Project Name
			var result = await projectSummary.Rename(projectName);

			// On failure the window stays open.
			if (!result)
			{
				return;
			}

			Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			MakeUpdates();
		}

		private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Return:
					MakeUpdates();
					break;
				default:
					break;
			}
		}

		private void MakeUpdates()
		{
			Cursor = System.Windows.Input.Cursors.Wait;

			RenameProject();
			Cursor = null;
		}
	}
}
